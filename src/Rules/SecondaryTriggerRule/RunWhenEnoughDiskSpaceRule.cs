/*
 * Passes only when free space on the system drive, converted to GB, is strictly greater than the
 * trigger's DiskSpace threshold; errors are logged and give false.
 */
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.Plugin.Scheduler.DataStore;
using Torritix.DordeTor.Client.Utilities;
using System;
using System.IO;

namespace Torritix.DordeTor.Client.Plugin.Scheduler.Rules.SecondaryTriggerRule
{
    public class RunWhenEnoughDiskSpaceRule : ISecondaryTrigger
    {
        /// <summary>
        /// Logger object
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(RunWhenEnoughDiskSpaceRule));

        public bool Execute(SecondaryTrigger trigger)
        {
            Logger.Debug("Executing RunWhenEnoughDiskSpaceRule.");

            try
            {
                // Takes the drive letter of the system directory: for C:\Windows\system32,
                // GetPathRoot gives C:\ and Substring(0, 1) gives C, which DriveInfo accepts.
                DriveInfo drive = new DriveInfo(Path.GetPathRoot(Environment.SystemDirectory).Substring(0, 1));
                double availableDiskSpaceBytesToGB = ExtensionUtility.BytesToSize(Convert.ToDouble(drive.AvailableFreeSpace), ExtensionUtility.SizeUnits.Byte, ExtensionUtility.SizeUnits.GB);

                // The comparison is strict: with 10 GB free and DiskSpace 10, the rule returns
                // false.
                if (availableDiskSpaceBytesToGB > trigger.DiskSpace)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while executing RunWhenEnoughDiskSpace : " + ex.Message);
            }
            return false;
        }
    }
}
