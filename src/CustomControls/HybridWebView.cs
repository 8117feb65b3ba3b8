/*
 * A Xamarin.Forms view with a bindable Uri string and two ways to pass data out. RegisterAction
 * stores one string callback and InvokeAction fires it. CallNativeMethod raises
 * WebViewRendererEvent. Cleanup drops the callback and Dispose drops every event subscriber.
 */
using System;
using Xamarin.Forms;

namespace PelteTo.CustomControls
{
    public class HybridWebView : View
    {
        /// <summary>
        /// Holds a single callback, so a later RegisterAction replaces the earlier one.
        /// </summary>
        Action<string> action;

        public static readonly BindableProperty UriProperty = BindableProperty.Create(
            propertyName: "Uri",
            returnType: typeof(string),
            declaringType: typeof(HybridWebView),
            defaultValue: default(string));

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        public void RegisterAction(Action<string> callback)
        {
            action = callback;
        }

        public void Cleanup()
        {
            action = null;
        }

        public void InvokeAction(string data)
        {
            // A call made before any callback is registered, or with a null payload, is ignored.
            if (action == null || data == null)
            {
                return;
            }
            action.Invoke(data);
        }

        public delegate void WebViewRendererDelegate(object eventType);
        public event WebViewRendererDelegate WebViewRendererEvent;

        public void CallNativeMethod(object eventType)
        {
            WebViewRendererEvent?.Invoke(eventType);
        }

        public void Dispose()
        {
            WebViewRendererEvent = null;
        }
    }
}
