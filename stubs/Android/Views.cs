// Stand-in for Android's views, widgets, dialogs, bitmaps and notifications (Android.Views,
// Android.Widget, Android.Graphics, Android.App notifications, AndroidX.Core): called members only.
// Layouts are read from the app's layout files; the tray is kept in the app's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Xml.Linq;
using PhoneHost;

namespace Android.Views
{
    [Flags] public enum WindowManagerFlags { TranslucentStatus = 0x4000000, DrawsSystemBarBackgrounds = unchecked((int)0x80000000) }
    public enum LayerType { Software = 1, Hardware = 2 }
    public enum ScrollbarStyles { InsideOverlay = 0 }
    public enum OverScrollMode { Never = 2 }

    public class View : Java.Lang.Object
    {
        public View() { }
        public View(Android.Content.Context context) { }
        public int Id { get; set; }
        public string IdName { get; set; }
        public List<View> Children { get; } = new List<View>();
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public ScrollbarStyles ScrollBarStyle { get; set; }
        public OverScrollMode OverScrollMode { get; set; }
        public LayerType LayerType { get; private set; }

        public void SetLayerType(LayerType layerType, Android.Graphics.Paint paint) => LayerType = layerType;

        public T FindViewById<T>(int id) where T : View =>
            Id == id ? this as T : Children.Select(c => c.FindViewById<T>(id)).FirstOrDefault(v => v != null);

        public IEnumerable<View> All() => new[] { this }.Concat(Children.SelectMany(c => c.All()));

        public virtual string Describe() => GetType().Name + (IdName != null ? " " + IdName : string.Empty);
    }

    public class ViewGroup : View
    {
        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; }
            public int Height { get; }
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        public static LayoutInflater From(Android.Content.Context context) => new LayoutInflater();

        /// <summary>Builds the views of the layout file that the app's Resource.Layout id names.</summary>
        public View Inflate(int layoutId, ViewGroup root)
        {
            // The root argument is ignored and the built view is never attached to it, while
            // Android attaches the inflated layout to a non-null root and returns that root.
            var name = ResourceNames.Of("Layout", layoutId);
            var file = Path.Combine(AppContext.BaseDirectory, "Droid", "Resources", "layout", name + ".xml");
            return Build(XDocument.Load(file).Root);
        }

        static View Build(XElement element)
        {
            View view;
            switch (element.Name.LocalName)
            {
                case "RatingBar": view = new Android.Widget.RatingBar(); break;
                case "TextView": view = new Android.Widget.TextView(); break;
                case "ImageView": view = new Android.Widget.ImageView(); break;
                // Any tag other than these three becomes a plain ViewGroup, while Android creates
                // the class that the tag names.
                default: view = new ViewGroup(); break;
            }
            var id = (string)element.Attribute(android + "id");
            if (id != null)
            {
                view.IdName = id.Substring(id.IndexOf('/') + 1);
                view.Id = ResourceNames.IdOf("Id", view.IdName);
            }
            foreach (var child in element.Elements()) view.Children.Add(Build(child));
            return view;
        }
    }

    /// <summary>Looks up the app's own Resource designer class, as aapt's R table would.</summary>
    public static class ResourceNames
    {
        static Type Nested(string kind) => Phone.LoadedTypes
            .Where(t => t.Name == "Resource" && t.DeclaringType == null)
            .Select(t => t.GetNestedType(kind)).FirstOrDefault(t => t != null);

        public static string Of(string kind, int id) =>
            Nested(kind).GetFields().First(f => f.IsLiteral && (int)f.GetRawConstantValue() == id).Name;

        public static int IdOf(string kind, string name) => (int)Nested(kind).GetField(name).GetRawConstantValue();
    }
}

namespace Android.Graphics
{
    public class Paint : Java.Lang.Object { }
    public class Rect : Java.Lang.Object { }

    public class Bitmap : Java.Lang.Object
    {
        public Bitmap(int byteCount) { ByteCount = byteCount; }
        public int ByteCount { get; }
        public override string ToString() => "image of " + ByteCount + " bytes";
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
        }

        /// <summary>A bitmap when the stream holds a PNG, JPEG or GIF image; null otherwise, as Android answers.</summary>
        public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options options)
        {
            var data = new MemoryStream();
            stream.CopyTo(data);
            var b = data.ToArray();
            bool png = b.Length > 8 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G';
            bool jpeg = b.Length > 3 && b[0] == 0xFF && b[1] == 0xD8;
            bool gif = b.Length > 6 && b[0] == 'G' && b[1] == 'I' && b[2] == 'F';
            return png || jpeg || gif ? new Bitmap(b.Length) : null;
        }
    }
}

namespace Android.Graphics.Drawables
{
    /// <summary>Declared so the namespace exists; the app calls nothing of it.</summary>
    public class Drawable : Java.Lang.Object { }
}

namespace Android.Widget
{
    using Android.Views;

    public enum ToastLength { Short }

    public class Toast : Java.Lang.Object
    {
        readonly string text;
        Toast(string text) { this.text = text; }
        public static Toast MakeText(Android.Content.Context context, string text, ToastLength duration) => new Toast(text);
        /// <summary>
        /// The text is recorded in Phone.Toasts and nothing is shown on screen.
        /// </summary>
        public void Show() { lock (Phone.Toasts) Phone.Toasts.Add(text); }
    }

    public class TextView : View
    {
        public string Text { get; set; }
        public override string Describe() => base.Describe() + ": " + Text;
    }

    public class ImageView : View
    {
        public Android.Graphics.Bitmap Bitmap { get; set; }
        public override string Describe() => base.Describe() + ": " + Bitmap;
    }

    public class LinearLayout : ViewGroup
    {
        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class RatingBar : View
    {
        public class RatingBarChangeEventArgs : EventArgs { }

        float rating;
        public bool IsIndicator { get; set; }
        public int Max { get; set; }
        public int NumStars { get; set; }
        public float StepSize { get; set; }
        public event EventHandler<RatingBarChangeEventArgs> RatingBarChange;

        /// <summary>Set by the user; an indicator-only bar does not take it.</summary>
        public float Rating
        {
            get => rating;
            set
            {
                // Android still takes a rating set from code on an indicator bar, because
                // isIndicator only blocks touch input. This stub ignores the value instead.
                if (IsIndicator) return;
                // Only the upper bound is applied here: negative values are kept and StepSize is
                // not used for rounding.
                rating = Math.Min(value, NumStars);
                RatingBarChange?.Invoke(this, new RatingBarChangeEventArgs());
            }
        }

        public override string Describe() => base.Describe() + ": " + rating + " of " + NumStars + " stars";
    }

    /// <summary>A layout inflated for a notification; texts and images are set on its views.</summary>
    public class RemoteViews : Java.Lang.Object
    {
        public RemoteViews(string packageName, int layoutId) { Root = LayoutInflater.From(null).Inflate(layoutId, null); }
        public View Root { get; }
        public void SetTextViewText(int viewId, string text) => Root.FindViewById<TextView>(viewId).Text = text;
        public void SetImageViewBitmap(int viewId, Android.Graphics.Bitmap bitmap) => Root.FindViewById<ImageView>(viewId).Bitmap = bitmap;
        public string Describe() => string.Join("; ", Root.All().Where(v => v is TextView || v is ImageView).Select(v => v.Describe()));
    }
}

namespace Android.App
{
    using Android.Content;

    public enum NotificationImportance { High = 4 }
    public enum NotificationVisibility { Public = 1 }
    [Flags] public enum PendingIntentFlags { OneShot = 0x40000000, Immutable = 0x4000000 }

    public class DialogClickEventArgs : EventArgs { }

    public class Dialog : Java.Lang.Object
    {
        /// <summary>
        /// The body is empty, so the flag has no effect on the dialog.
        /// </summary>
        public void SetCancelable(bool cancelable) { }
        public virtual void Show() => Phone.ShownDialog = this;
        public void Dismiss() { if (Phone.ShownDialog == this) Phone.ShownDialog = null; }
    }

    public class AlertDialog : Dialog
    {
        public class Builder : Java.Lang.Object
        {
            public Builder(Context context) { }
            public AlertDialog Create() => new AlertDialog();
        }

        public Android.Views.View View { get; private set; }
        public Dictionary<string, EventHandler<DialogClickEventArgs>> Buttons { get; } = new Dictionary<string, EventHandler<DialogClickEventArgs>>();

        public void SetView(Android.Views.View view) => View = view;
        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => Buttons[text] = handler;

        /// <summary>A button press runs its handler and closes the dialog, as Android does.</summary>
        public void Press(string text)
        {
            Buttons[text]?.Invoke(this, new DialogClickEventArgs());
            Dismiss();
        }

        public string Describe() => "dialog: " + string.Join("; ", (View?.All() ?? Enumerable.Empty<Android.Views.View>()).Select(v => v.Describe()))
            + " [" + string.Join("] [", Buttons.Keys) + "]";
    }

    public class PendingIntent : Java.Lang.Object
    {
        PendingIntent(Intent intent) { Intent = intent; }
        public Intent Intent { get; }
        /// <summary>
        /// The request code and flags are ignored, and each call wraps the intent in a new object.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent);
    }

    public class Notification : Java.Lang.Object
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public int SmallIcon { get; set; }
        public string ChannelId { get; set; }
        public string Style { get; set; }
        public string LargeIcon { get; set; }
        public string Banner { get; set; }
        public bool AutoCancel { get; set; }
        public string Intent { get; set; }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; }
        public string Id { get; }
        public string Name { get; }
        public NotificationVisibility LockscreenVisibility { get; set; }
        /// <summary>
        /// The body is empty, and the importance passed to the constructor is not stored.
        /// </summary>
        public void EnableVibration(bool vibration) { }
    }

    /// <summary>The device's tray, kept in the app's data folder so it outlives a run.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        public static NotificationManager FromContext(Context context) => new NotificationManager();

        static string TrayFile => Phone.DataFile("tray.json");

        public static List<Notification> Tray() => File.Exists(TrayFile)
            ? JsonSerializer.Deserialize<List<Notification>>(File.ReadAllText(TrayFile))
            : new List<Notification>();

        public static void SaveTray(List<Notification> tray) => File.WriteAllText(TrayFile, JsonSerializer.Serialize(tray));

        public void CreateNotificationChannel(NotificationChannel channel) => Phone.Print("notification channel: " + channel.Id + " (" + channel.Name + ")");

        /// <summary>
        /// The id is ignored, so every call appends a new entry, while Android replaces a
        /// notification that was posted with the same id.
        /// </summary>
        public void Notify(int id, Notification notification)
        {
            if (!Phone.NotificationsOn)
            {
                Phone.Print("notification not shown: notifications are off");
                return;
            }
            var tray = Tray();
            tray.Add(notification);
            SaveTray(tray);
            Phone.Print("notification: " + notification.Title);
        }

        public static string Describe(Notification n) =>
            n.Title + " | " + n.Text + " | style " + n.Style + " | icon " + ResourceNamesOrId(n.SmallIcon) + " | channel " + n.ChannelId
            + (n.LargeIcon != null ? " | large icon " + n.LargeIcon : string.Empty)
            + (n.Banner != null ? " | banner " + n.Banner : string.Empty);

        static string ResourceNamesOrId(int id)
        {
            try { return "@drawable/" + Android.Views.ResourceNames.Of("Drawable", id); }
            catch (InvalidOperationException) { return id.ToString(); }
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Android.Content.PM.Permission CheckSelfPermission(Android.Content.Context context, string permission) =>
            context.CheckSelfPermission(permission);
    }
}

namespace AndroidX.Core.App
{
    using Android.App;
    using Android.Content;

    public static class ActivityCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => activity.RequestPermissions(permissions, requestCode);
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();
        public bool AreNotificationsEnabled() => Phone.NotificationsOn;
    }

    public class NotificationCompat
    {
        public abstract class Style : Java.Lang.Object
        {
            public abstract string Describe();
        }

        public class BigTextStyle : Style
        {
            string text;
            public BigTextStyle BigText(string text) { this.text = text; return this; }
            public override string Describe() => "big text";
        }

        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();

            public Builder(Context context) { }
            public Builder SetSmallIcon(int icon) { notification.SmallIcon = icon; return this; }
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetAutoCancel(bool autoCancel) { notification.AutoCancel = autoCancel; return this; }
            /// <summary>
            /// The sound is ignored.
            /// </summary>
            public Builder SetSound(Android.Net.Uri sound) => this;
            public Builder SetContentIntent(PendingIntent intent) { notification.Intent = intent.Intent.Save(); return this; }
            public Builder SetChannelId(string channelId) { notification.ChannelId = channelId; return this; }
            public Builder SetLargeIcon(Android.Graphics.Bitmap icon) { notification.LargeIcon = icon.ToString(); return this; }
            public Builder SetStyle(Style style) { notification.Style = style.Describe(); return this; }

            public Builder SetCustomBigContentView(Android.Widget.RemoteViews views)
            {
                notification.Style = "custom";
                notification.Banner = views.Describe();
                return this;
            }

            /// <summary>
            /// Every call returns the same Notification object, so changes made through the builder
            /// afterwards show up in notifications that were already built.
            /// </summary>
            public Notification Build() => notification;
        }
    }
}
