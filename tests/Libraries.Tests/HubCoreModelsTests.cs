/*
 * Tests the Hub.Core models: the short id for each notification platform, the JSON written for
 * Apple and Google push messages, and the hash of a profile model. The push payloads are compared
 * as exact strings, so property order, name casing and which null fields appear all count.
 */
using System;
using Hub.Core.Models;
using Xunit;
using static Hub.Core.Models.NotificationRegistrationModel;

namespace Libraries.Tests
{
    public class HubCoreModelsTests
    {
        [Theory]
        [InlineData(NotificationPlatform.MicrosoftPushNotificationService, "mpns")]
        [InlineData(NotificationPlatform.WindowsPushNotifcationService, "wpns")]
        [InlineData(NotificationPlatform.ApplePushNoticationService, "apns")]
        [InlineData(NotificationPlatform.GoogleCloudMessaging, "gcm")]
        public void GetPlatformId_NamesThePlatform(NotificationPlatform platform, string id)
        {
            Assert.Equal(id, new NotificationRegistrationModel { Platform = platform }.GetPlatformId());
        }

        [Fact]
        public void GetPlatformId_RefusesAnUnknownPlatform()
        {
            // Casting 9 gives a value with none of the four mappings above, and GetPlatformId
            // throws ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => new NotificationRegistrationModel { Platform = (NotificationPlatform)9 }.GetPlatformId());
        }

        [Fact]
        public void ApplePush_Serialize_LeavesOutEmptyFields()
        {
            var push = new ApplePushNotification { Aps = new ApplePushNotificationBody { Alert = new AppleAlertPushNotification { Title = "Site", Body = "Installed" }, Badge = 2 } };
            // Fields left unset, such as the sound, do not appear, and the names are written in
            // lower case.
            Assert.Equal("{\"aps\":{\"alert\":{\"title\":\"Site\",\"body\":\"Installed\"},\"badge\":2}}", push.Serialize());
        }

        [Fact]
        public void GooglePush_Serialize_AlwaysWritesTitleAndIcon()
        {
            var push = new GooglePushNotification { Data = new GoogleNotificationPayload { Title = "Site", Data = new GuidContent(Guid.Empty) } };
            // Inside data, title and icon are written even when null. A message with no Data
            // serializes to an empty object.
            Assert.Equal("{\"data\":{\"title\":\"Site\",\"icon\":null,\"data\":{\"Id\":\"00000000-0000-0000-0000-000000000000\"}}}", push.Serialize());
            Assert.Equal("{}", new GooglePushNotification().Serialize());
        }

        [Fact]
        public void CalculateHash_TakesTheItemsHash_AndNeedsAnItem()
        {
            var model = new ProfileModel<Profile> { Item = new Profile() };
            model.CalculateHash();
            // The hash is the item's GetHashCode written as a string.
            Assert.Equal(model.Item.GetHashCode().ToString(), model.Hash);
            // With no Item, CalculateHash dereferences null and throws NullReferenceException.
            Assert.Throws<NullReferenceException>(() => new ProfileModel().CalculateHash());
        }
    }
}
