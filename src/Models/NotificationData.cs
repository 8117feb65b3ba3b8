namespace PelteTo.Models
{
    /// <summary>
    /// Fields read from a push notification payload.
    /// </summary>
    public class NotificationData
    {
        // Notification Message
        public string MessageBody { get; set; }

        // Image Url
        public string ImageUrl { get; set; }

        // Large Image Url
        public string LargeImageUrl { get; set; }

        // Return Url
        public string ReturnUrl { get; set; }

        // Type 
        public string Type { get; set; }

        // Title
        public string Title { get; set; }

        // Multicast Id
        public string MulticastId { get; set; }
    }
}
