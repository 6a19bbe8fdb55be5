// Stand-in for the agent's utility contracts (Torritix.DordeTor.Client.Utilities.Contracts), which this machine does not have.
using System;

namespace Torritix.DordeTor.Client.Utilities.Contracts
{
    /// <summary>
    /// Whether the user can be shown a notification.
    /// </summary>
    public enum UserNotificationState
    {
        NotPresent,
        AcceptsNotifications
    }

    /// <summary>
    /// User presence queries.
    /// </summary>
    public interface IDllImports
    {
        TimeSpan GetIdleTime();
        UserNotificationState GetNotificationState();
    }

    /// <summary>
    /// Rights of the current user.
    /// </summary>
    public interface IServiceWindowLauncher
    {
        bool CheckAdminPrivilegesForCurrentUser();
    }

    /// <summary>
    /// Running applications.
    /// </summary>
    public interface IApplicationUtility
    {
        bool IsApplicationRunning(string applicationName);
    }

    /// <summary>
    /// Certificate helper.
    /// </summary>
    public interface ICertificateUtility
    {
    }

    /// <summary>
    /// Registry helper.
    /// </summary>
    public interface IRegistryUtility
    {
    }
}
