/*
 * INotification pairs a code and typed content with title and body, while INotificationPayload
 * carries content as a string.
 */
namespace Hub.Core.Models
{
    public interface INotification
    {
        string Title { get; set; }
        string Body { get; set; }

        string NotificationCode { get; set; }
        INotificationContent Content { get; set; }
    }
    public interface INotificationPayload
    {
        string NotificationCode { get; set; }
        string Content { get; set; }
    }
    public interface INotificationContent
    {
    }
}
