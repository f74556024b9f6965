// Stand-in for the host program's core library STCM.Core.Resources: notifications go to the console.
using System;

namespace STCM.Core.Resources.Services
{
    /// <summary>
    /// Shows notifications to the user.
    /// </summary>
    public sealed class NotificationService
    {
        /// <summary>
        /// How serious a notification is.
        /// </summary>
        public enum AlertLevel
        {
            /// <summary>For information.</summary>
            Info,

            /// <summary>Something failed.</summary>
            Error,
        }

        /// <summary>
        /// Gets the host's notification service.
        /// </summary>
        public static NotificationService Notifications { get; } = new();

        /// <summary>
        /// Writes the notification to the console with its level and title.
        /// </summary>
        public void Raise(string message, AlertLevel level, string title, Action? onClick, bool isSticky, bool showToast)
        {
            Console.WriteLine($"[{level}] {title}: {message}");
        }
    }
}
