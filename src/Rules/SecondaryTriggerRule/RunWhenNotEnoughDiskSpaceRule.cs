/*
 * Mirrors the enough-space rule. It passes only when free space on the system drive, in GB, is
 * strictly below the trigger's DiskSpace threshold; errors are logged and give false.
 */
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.Plugin.Scheduler.DataStore;
using Torritix.DordeTor.Client.Utilities;
using System;
using System.IO;

namespace Torritix.DordeTor.Client.Plugin.Scheduler.Rules.SecondaryTriggerRule
{
    public class RunWhenNotEnoughDiskSpaceRule : ISecondaryTrigger
    {
        /// <summary>
        /// Logger object
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(RunWhenNotEnoughDiskSpaceRule));
        public bool Execute(SecondaryTrigger trigger)
        {
            Logger.Debug("Executing RunWhenNotEnoughDiskSpaceRule.");

            try
            {
                // Uses the same drive selection as the enough-space rule: the first character of
                // the system directory's root, such as C.
                DriveInfo drive = new DriveInfo(Path.GetPathRoot(Environment.SystemDirectory).Substring(0, 1));
                double availableDiskSpaceBytesToGB = ExtensionUtility.BytesToSize(Convert.ToDouble(drive.AvailableFreeSpace), ExtensionUtility.SizeUnits.Byte, ExtensionUtility.SizeUnits.GB);

                // The comparison is strict, so free space exactly equal to DiskSpace fails both
                // this rule and the enough-space rule.
                if (availableDiskSpaceBytesToGB < trigger.DiskSpace)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while executing RunWhenNotEnoughDiskSpace : " + ex.Message);
            }
            return false;
        }
    }
}
