/*
 * Defines a ping notification code constant, a content type that carries a single Guid, and a
 * payload that pairs a notification code with string content.
 */
using System;

namespace Hub.Core.Models
{
    public class NotificationTypes
    {
        public const string Ping = "NotificationType.Ping";
    }

    public class GuidContent : INotificationContent
    {
        public GuidContent(Guid id)
        {
            Id = id;
        }
        public Guid Id { get; set; }
    }
    public class NotificationPayload : INotificationPayload
    {
        public string NotificationCode { get; set; }
        public string Content { get; set; }
    }
}
