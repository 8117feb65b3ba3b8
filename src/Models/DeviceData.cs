/*
 * Device details, plus the body that pairs a device id with a Firebase registration id.
 */
namespace PelteTo.Models
{
    public class DeviceData
    {
        public string DeviceId { get; set; }

        public string DeviceType { get; set; }

        public string CurrentTimeStamp { get; set; }

        public string AppVersion { get; set; }
    }

    public class AuthTokenPostRequest
    {
        /// <summary>
        /// With default Json.NET settings these lowercase names become the JSON keys as written.
        /// </summary>
        public string mobileDeviceId { get; set; }

        public string firebaseRegistrationId { get; set; }
    }
}
