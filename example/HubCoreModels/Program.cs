// Example of Hub.Core.Models: platform ids of notification registrations, the Apple and Google
// push bodies, and the hash of a cached profile; prints what the models computed.
using System;
using Hub.Core.Models;
using static Hub.Core.Models.NotificationRegistrationModel;

// Prints GetPlatformId for every declared NotificationPlatform value, each with the same device
// handle.
foreach (NotificationPlatform platform in Enum.GetValues(typeof(NotificationPlatform)))
    Console.WriteLine($"GetPlatformId {platform} -> {new NotificationRegistrationModel { Platform = platform, DeviceHandle = "device-1" }.GetPlatformId()}");
// GetPlatformId on platform 7 is expected to throw ArgumentOutOfRangeException, which is caught
// and named; other exception types escape and end the program.
try
{
    new NotificationRegistrationModel { Platform = (NotificationPlatform)7 }.GetPlatformId();
}
catch (ArgumentOutOfRangeException e)
{
    Console.WriteLine($"GetPlatformId 7 -> {e.GetType().Name}");
}

// The same GuidContent becomes the Data of both push bodies, so the two serialized outputs can be
// compared.
var content = new GuidContent(Guid.Parse("5f0c6a52-1b1e-4d53-9a43-3d2a4f7b8c11"));
var apple = new ApplePushNotification
{
    Aps = new ApplePushNotificationBody { Alert = new AppleAlertPushNotification { Title = "Site 1234", Body = "Batteries installed" }, Badge = 1 },
    Data = content
};
Console.WriteLine("Apple push  -> " + apple.Serialize());
var google = new GooglePushNotification
{
    Data = new GoogleNotificationPayload { Title = "Site 1234", Body = "Batteries installed", Icon = "ic_battery", Data = content }
};
Console.WriteLine("Google push -> " + google.Serialize());

var profile = new ProfileModel { Item = new Profile() };
profile.CalculateHash();
// Prints the first hash, the hash after calling CalculateHash again on the same model, and the
// hash of a fresh ProfileModel with an empty Profile.
Console.WriteLine($"CalculateHash -> {profile.Hash} (same item again: {Recalculate(profile)}, new item: {Recalculate(new ProfileModel { Item = new Profile() })})");

static string Recalculate(CacheModel model)
{
    model.CalculateHash();
    return model.Hash;
}
