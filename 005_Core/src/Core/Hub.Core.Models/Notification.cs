/*
 * Builds notification data and the JSON bodies for Apple and Google push messages. Notification
 * holds a title, body, code and typed content. ApplePushNotification nests an
 * ApplePushNotificationBody and its AppleAlertPushNotification under the "aps" key, while
 * GooglePushNotification nests a GoogleNotificationPayload under "data". Each root's Serialize
 * turns the whole tree into a JSON string with Newtonsoft.Json.
 */
using System;
using Newtonsoft.Json;

namespace Hub.Core.Models
{
    public class Notification : INotification
    {
        public string Title { get; set; }
        public string Body { get; set; }

        public string NotificationCode { get; set; }
        public INotificationContent Content { get; set; }

        /// <summary>
        /// Marked obsolete, so any code that reads or writes it gets a build warning.
        /// </summary>
        [Obsolete]
        public Object Data { get; set; }
        
    }

    public class ApplePushNotification
    {
        [JsonProperty("aps")]
        public ApplePushNotificationBody Aps { get; set; }

        [JsonProperty("data", NullValueHandling = NullValueHandling.Ignore)]
        public object Data { get; set; }

        /// <summary>
        /// Uses default serializer settings, so only properties whose attributes say Ignore are
        /// dropped when null; Alert has no such setting and is written as null.
        /// </summary>
        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    public class ApplePushNotificationBody
    {
        [JsonProperty("alert")]
        public AppleAlertPushNotification Alert { get; set; }

        /// <summary>
        /// A null badge leaves the key out: with Badge, Sound and Data null and a title-only alert,
        /// the output is {"aps":{"alert":{"title":"..."}}}.
        /// </summary>
        [JsonProperty("badge", NullValueHandling = NullValueHandling.Ignore)]
        public int? Badge { get; set; }

        [JsonProperty("sound", NullValueHandling = NullValueHandling.Ignore)]
        public string Sound { get; set; }
    }

    public class AppleAlertPushNotification
    {
        [JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
        public string Title { get; set; }

        [JsonProperty("body", NullValueHandling = NullValueHandling.Ignore)]
        public string Body { get; set; }
    }

    public class GooglePushNotification
    {
        [JsonProperty("data", NullValueHandling = NullValueHandling.Ignore)]
        public GoogleNotificationPayload Data { get; set; }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    public class GoogleNotificationPayload
    {
        /// <summary>
        /// Title and Icon have no null handling, so they are always written, as null when unset.
        /// </summary>
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("icon")]
        public string Icon { get; set; }

        [JsonProperty("data", NullValueHandling = NullValueHandling.Ignore)]
        public object Data { get; set; }

        [JsonProperty("body", NullValueHandling = NullValueHandling.Ignore)]
        public string Body { get; set; }

        [JsonProperty("sound", NullValueHandling = NullValueHandling.Ignore)]
        public string Sound { get; set; }

        [JsonProperty("tag", NullValueHandling = NullValueHandling.Ignore)]
        public string Tag { get; set; }

        [JsonProperty("color", NullValueHandling = NullValueHandling.Ignore)]
        public string Color { get; set; }
    }
}
