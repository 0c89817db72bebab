/*
 * Holds a device handle and its push platform, and maps that platform to a short identifier
 * string.
 */
using System;

namespace Hub.Core.Models
{
    public class NotificationRegistrationModel
    {
        public enum NotificationPlatform
        {
            /// <summary>
            /// Values are set explicitly, so reordering members leaves their numbers unchanged.
            /// </summary>
            MicrosoftPushNotificationService = 0,
            WindowsPushNotifcationService = 1,
            ApplePushNoticationService = 2,
            GoogleCloudMessaging = 3,
        }

        public NotificationPlatform Platform { get; set; }

        public string DeviceHandle { get; set; }

        /// <summary>
        /// Maps each defined member to its id, e.g. Platform 3 gives "gcm"; an undefined value such
        /// as (NotificationPlatform)9 throws ArgumentOutOfRangeException.
        /// </summary>
        public string GetPlatformId()
        {
            switch (Platform)
            {
                case NotificationPlatform.MicrosoftPushNotificationService:
                    return "mpns";
                case NotificationPlatform.WindowsPushNotifcationService:
                    return "wpns";
                case NotificationPlatform.ApplePushNoticationService:
                    return "apns";
                case NotificationPlatform.GoogleCloudMessaging:
                    return "gcm";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
