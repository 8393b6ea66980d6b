/*
 * Wraps LocalNotifications in one scene instance with an on/off switch that gates scheduling. The
 * switch starts on, is not stored here, and turning it off also cancels everything already
 * scheduled.
 */
using System;
using Framework.Utils.Patterns;

namespace Framework.Utils
{
    /// <summary>
    /// The game's front to the device's local notifications. Scheduling does nothing while the
    /// player has turned notifications off.
    /// </summary>
    public class PushNotificationsProxy : Singleton<PushNotificationsProxy>
    {
        private bool _notificationsEnabled = true;

        public void Initialize()
        {
            LocalNotifications.Register();
        }

        public void CancellNotifications()
        {
            LocalNotifications.CancelAll();
        }

        /// <summary>
        /// Turning notifications back on does not restore the ones cancelled earlier; they must be
        /// scheduled again.
        /// </summary>
        public void SetNotifications(bool enabled)
        {
            _notificationsEnabled = enabled;
            if (!enabled)
            {
                CancellNotifications();
            }
        }

        public bool NotificationsEnabled()
        {
            return _notificationsEnabled;
        }

        public void ScheduleNotification(string title, string text, DateTime date, int id)
        {
            if (_notificationsEnabled)
            {
                LocalNotifications.Schedule(id, title, text, date);
            }
        }
    }
}
