using Android.Content;
using AndroidX.Core.App;

namespace PelteTo.Droid
{
    public static class NotificationsUtils
    {
        /// <summary>
        /// Whether the user allows this app's notifications in the system settings.
        /// </summary>
        public static bool IsNotificationEnabled(Context context)
        {
            return NotificationManagerCompat.From(context).AreNotificationsEnabled();
        }
    }
}
