/*
 * Receives Firebase Cloud Messaging events. New registration tokens are passed to the menu manager
 * on a background task, and each data message is copied into a fresh App.NotificationData and
 * shown as a system notification. SendNotification downloads the optional images and builds a
 * pending intent to MainActivity carrying the push type, return URL and multicast id as extras. It
 * uses a custom banner layout when the large image decoded and plain big-text style otherwise. On
 * Android 8 and later the notification is tied to a channel created just before posting.
 */
using Android.App;
using AndroidX.Core.App;
using Firebase.Messaging;
using System;
using Android.Media;
using Android.Graphics;
using Java.Net;
using Android.Graphics.Drawables;
using Android.Content;
using System.Threading.Tasks;
using Android.Widget;
using AndroidX.Core.Content;
using Android;

namespace PelteTo.Droid
{
    /// <summary>
    /// Exported with the messaging event filter so the Firebase library can deliver tokens and
    /// messages to this service; Android 12 and later require exported to be stated for components
    /// with intent filters.
    /// </summary>
    [Service(Exported = true), IntentFilter(new[]{"com.google.firebase.MESSAGING_EVENT"})]
    public class FirebaseMessagingTokenReceiver : FirebaseMessagingService
    {
        const string TAG = "FirebaseMsgService";

        private string imgUrl;

        private string largeImgUrl;

        private string url;
        private NotificationCompat.Builder notificationBuilder;

        public override void OnNewToken(string token)
        {
            // The upload runs on a thread-pool task so the callback returns at once; its outcome
            // and any exception are not observed here.
            Task.Run(async () =>
            {
                await SendRegistrationToServer(token);
            });
        }


        async Task SendRegistrationToServer(string token)
        {
            await Utilities.DependencyProvider.Instance.GetMenuManager.SendTokenDataToService(token);
        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            try
            {
                // Each message replaces the shared App.NotificationData, so fields missing from
                // this message stay null instead of carrying over from the last one.
                App.NotificationData = new Models.NotificationData();
                // Image fields are cleared so URLs from an earlier message are not kept.
                imgUrl = largeImgUrl = null;
                // Only keys present in the data payload are copied; a message without Data still
                // yields an empty notification object that is posted.
                if (message != null && message.Data != null && message.Data.ContainsKey(Constants.Title))
                {
                    App.NotificationData.Title = message.Data[Constants.Title];
                }

                if (message != null && message.Data != null && message.Data.ContainsKey(Constants.Body))
                {
                    App.NotificationData.MessageBody = message.Data[Constants.Body];
                }

                if (message != null && message.Data != null && message.Data.ContainsKey(Constants.PnType))
                {
                    App.NotificationData.Type = message.Data[Constants.PnType];
                }

                if (message != null && message.Data != null && message.Data.ContainsKey(Constants.ReturnUrl))
                {
                    App.NotificationData.ReturnUrl = message.Data[Constants.ReturnUrl];
                }
                if (message != null && message.Data != null && message.Data.ContainsKey(Constants.MulticastId))
                {
                    App.NotificationData.MulticastId = message.Data[Constants.MulticastId];
                }

                if (message != null && message.Data != null && message.Data.ContainsKey(Constants.ImageURL))
                {
                    imgUrl = message.Data[Constants.ImageURL];
                    App.NotificationData.ImageUrl = imgUrl;
                }
                if (message != null && message.Data != null && message.Data.ContainsKey(Constants.LargeImageURL))
                {
                    largeImgUrl = message.Data[Constants.LargeImageURL];
                    App.NotificationData.LargeImageUrl = largeImgUrl;
                }
                SendNotification();
            }
            catch (Exception e)
            {
                Utilities.Utility.LogErrorDetails(e);
            }
        }
        
        void SendNotification()
        {
            var intent = new Intent(this, typeof(MainActivity));
            Bitmap bitmap = null, largeBitmap = null;
            try
            {
                // Images are fetched only when ImageUrl is set, and then the large image is
                // fetched too. If that second fetch fails after the first decoded, the exception
                // is swallowed, leaving bitmap set and largeBitmap null.
                if (!string.IsNullOrEmpty(App.NotificationData.ImageUrl))
                {
                    Android.Graphics.BitmapFactory.Options options = new Android.Graphics.BitmapFactory.Options();
                    options.InJustDecodeBounds = false;
                    using (var imageStream = new Java.Net.URL(App.NotificationData.ImageUrl).OpenStream())
                        bitmap = BitmapFactory.DecodeStream(imageStream, null, options);
                    using (var largeImageStream = new Java.Net.URL(App.NotificationData.LargeImageUrl).OpenStream())
                        largeBitmap = BitmapFactory.DecodeStream(largeImageStream, null, options);
                }
                else
                {
                    bitmap = null;
                    largeBitmap = null;
                }
            }
            catch (Exception e)
            {
            }

            // Extras carried to MainActivity when the notification is tapped: the push flag, type,
            // return URL and multicast id.
            intent.PutExtra(Constants.PushNotification, true);
            intent.PutExtra(Constants.PnType, App.NotificationData.Type);
            intent.PutExtra(Constants.ReturnUrl, App.NotificationData.ReturnUrl);
            intent.PutExtra(Constants.MulticastId, App.NotificationData.MulticastId);
            // SingleTop reuses MainActivity when it is already on top, delivering this intent to
            // it rather than starting a new instance.
            intent.SetFlags(ActivityFlags.SingleTop);


            PendingIntent pendingIntent;
            // Immutable exists only from API 23; earlier versions use OneShot, so the intent fires
            // once. A random request code gives each notification its own PendingIntent, so a
            // later one does not reuse an earlier one's extras.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
            {
                pendingIntent = PendingIntent.GetActivity(this, new Random().Next(), intent, PendingIntentFlags.Immutable);
            }
            else
            {
                pendingIntent = PendingIntent.GetActivity(this, new Random().Next(), intent, PendingIntentFlags.OneShot);
            }
            var defaultSoundUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);

            // From Android 8 a notification must name a channel; this id must match the one in
            // createNotificationChannel.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
            {
                notificationBuilder = new NotificationCompat.Builder(this)
                                           .SetSmallIcon(Resource.Drawable.icon)
                                            .SetContentTitle(App.NotificationData.Title)
                                            .SetContentText(App.NotificationData.MessageBody)
                                            .SetAutoCancel(true)
                                            .SetSound(defaultSoundUri)
                                            .SetContentIntent(pendingIntent)
                                            .SetChannelId("com.RenvanixOrderServ.KFCSGPDroid");
            }
            else
            {
                notificationBuilder = new NotificationCompat.Builder(this)
                                           .SetSmallIcon(Resource.Drawable.icon)
                                            .SetContentTitle(App.NotificationData.Title)
                                            .SetContentText(App.NotificationData.MessageBody)
                                            .SetAutoCancel(true)
                                            .SetSound(defaultSoundUri)
                                            .SetContentIntent(pendingIntent);
            }
            if (bitmap != null)
            {
                notificationBuilder.SetLargeIcon(bitmap);
            }

            RemoteViews remoteViews = new RemoteViews("com.fennonex.tormenex", Resource.Layout.custom_notification_layout);

            // The custom layout is used only for the expanded view and only when the banner image
            // decoded; otherwise the message body is shown in big-text style.
            if (largeBitmap != null)
            {
                remoteViews.SetImageViewBitmap(Resource.Id.imageBanner, largeBitmap);
                remoteViews.SetTextViewText(Resource.Id.title, App.NotificationData.Title);
                remoteViews.SetTextViewText(Resource.Id.titleid, App.NotificationData.Title);
                remoteViews.SetTextViewText(Resource.Id.contentid, App.NotificationData.MessageBody);

                notificationBuilder.SetCustomBigContentView(remoteViews);
            }
            else
            {
                var bigTextStyle = new NotificationCompat.BigTextStyle();

                bigTextStyle.BigText(App.NotificationData.MessageBody);

                notificationBuilder.SetStyle(bigTextStyle);
            }

           

            var notificationManager = NotificationManager.FromContext(this);
            // The channel is created before posting; creating one whose id already exists keeps
            // that channel's current settings.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
            {
                notificationManager.CreateNotificationChannel(createNotificationChannel());
            }
            // A random id per post makes each message its own notification instead of replacing
            // the previous one.
            notificationManager.Notify(new Random().Next(), notificationBuilder.Build());
        }

        // High importance, vibration and public lock-screen visibility take effect when the
        // channel is first created.
        private NotificationChannel createNotificationChannel()
        {
            NotificationChannel channel = new NotificationChannel("com.RenvanixOrderServ.KFCSGPDroid", "ChannelName", NotificationImportance.High);
            channel.EnableVibration(true);
            channel.LockscreenVisibility = NotificationVisibility.Public;
            return channel;
        }

        // Returns screen density divided by 3: density 3.0 gives 1.0, and density 2.0 gives about
        // 0.667.
        public static float getImageFactor(Android.Content.Res.Resources r)
        {
            Android.Util.DisplayMetrics metrics = r.DisplayMetrics;

            float multiplier = metrics.Density / 3f;

            return multiplier;
        }
    }
}
