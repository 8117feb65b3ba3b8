/*
 * A timer slides the progressIndicator element 100 units right on each tick and returns it to the
 * start once the next step would reach the screen width. Reading StartAnimation controls the
 * timer: a true value starts it, and a false value stops it and moves the marker back to zero.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Timers;
namespace PelteTo.CustomControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomProgressView : ContentView
    {
        System.Timers.Timer aTimer;
        public CustomProgressView()
        {
            InitializeComponent();
            SetTimer();
        }
        private void OnTimedEvent(Object sender, ElapsedEventArgs e)
        {
            // For example, with a screen width of 400 and TranslationX at 300, 300 + 100 reaches
            // 400, so the marker slides back to 0.
            if ((progressIndicator.TranslationX + 100) >= App.ScreenWidth)
            {
                progressIndicator.TranslateTo(0, 0, 250);
            }
            else
            {
                progressIndicator.TranslateTo(progressIndicator.TranslationX + 100, 0, 250);
            }
        }
        public static readonly BindableProperty StartAnimationProperty = BindableProperty.Create("StartAnimation", typeof(bool), typeof(CustomProgressView), false,BindingMode.OneWay);
        public bool StartAnimation
        {
            get
            {
                var isVisible = (bool)GetValue(StartAnimationProperty);
                if (isVisible)
                {
                    aTimer.Start();
                }
                else
                {
                    // Only a running timer is stopped, so a false value on an idle control leaves
                    // the marker where it is.
                    if (aTimer != null && aTimer.Enabled)
                    {
                        progressIndicator.TranslateTo(0, 0, 250);
                        aTimer.Stop();
                    }
                }
                return isVisible;
            }
            set { SetValue(StartAnimationProperty, value); }
        }
        private void SetTimer()
        {
            aTimer = new System.Timers.Timer();
            // The timer ticks on a pool thread; the marker is moved on the main thread.
            aTimer.Elapsed += (sender, e) => Device.BeginInvokeOnMainThread(() => OnTimedEvent(sender, e));
            // Each move takes 250 ms, so it ends before the next 400 ms tick.
            aTimer.Interval = 400;
        }
    }
}
