// Stand-in for the agent's Windows system helpers (Torritix.DordeTor.Client.Utilities): answers from this machine's terminals, processes and rights.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Torritix.DordeTor.Client.Utilities.Contracts;

namespace Torritix.DordeTor.Client.Utilities
{
    /// <summary>
    /// User presence from the terminals under /dev/pts.
    /// </summary>
    public class DllImports : IDllImports
    {
        private const string TerminalFolder = "/dev/pts";

        /// <summary>
        /// Time since the newest access of a terminal, else since start-up.
        /// </summary>
        public TimeSpan GetIdleTime()
        {
            var terminals = Terminals();
            return terminals.Length > 0
                ? DateTime.UtcNow - terminals.Max(File.GetLastAccessTimeUtc)
                : TimeSpan.FromMilliseconds(Environment.TickCount64);
        }

        /// <summary>
        /// NotPresent with no terminal open, else AcceptsNotifications.
        /// </summary>
        public UserNotificationState GetNotificationState() =>
            Terminals().Length > 0 ? UserNotificationState.AcceptsNotifications : UserNotificationState.NotPresent;

        private static string[] Terminals() => Directory.Exists(TerminalFolder)
            ? Directory.GetFiles(TerminalFolder).Where(x => int.TryParse(Path.GetFileName(x), out _)).ToArray()
            : [];
    }

    /// <summary>
    /// Rights of the current user.
    /// </summary>
    public class ServiceWindowLauncher : IServiceWindowLauncher
    {
        public bool CheckAdminPrivilegesForCurrentUser() => Environment.IsPrivilegedProcess;
    }

    /// <summary>
    /// Running applications.
    /// </summary>
    public class ApplicationUtility : IApplicationUtility
    {
        public bool IsApplicationRunning(string applicationName) => Process.GetProcessesByName(applicationName).Length > 0;
    }

    /// <summary>
    /// Certificate helper; registered by the plug-in, no member is called.
    /// </summary>
    public class CertificateUtility : ICertificateUtility
    {
    }

    /// <summary>
    /// Registry helper; registered by the plug-in, no member is called.
    /// </summary>
    public class RegistryUtility : IRegistryUtility
    {
    }
}
