/*
 * A Xamarin.Forms content view that exposes a tab name, an image source and a label foreground
 * color as bindable string properties, so markup or a view model can set or bind each one; the
 * constructor builds the view before any of them are used.
 */
#pragma warning disable 1591

using Xamarin.Forms;

namespace PelteTo.CustomControls {
    
    
    public partial class TabControl : global::Xamarin.Forms.ContentView {
        
        public TabControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// No default value is given, so TabName reads null until set; each property wrapper only
        /// forwards to GetValue and SetValue, keeping bindings in sync.
        /// </summary>
        public static readonly BindableProperty TabNameProperty = BindableProperty.Create(nameof(TabName), typeof(string),typeof(TabControl));
        
        public string TabName
        {
            get { return (string)GetValue(TabNameProperty); }
            set { SetValue(TabNameProperty, value); }
        }

        public static readonly BindableProperty ImageSourceProperty =
                          BindableProperty.Create(nameof(ImageSource), typeof(string), typeof(TabControl));
        public string ImageSource
        {
            get { return (string)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }
        /// <summary>
        /// The color is held as a string rather than a Color, so whatever consumes it must convert
        /// the text.
        /// </summary>
        public static readonly BindableProperty LabelForeGroundColorProperty =
       BindableProperty.Create(nameof(LabelForeGroundColor), typeof(string), typeof(TabControl));
        public string LabelForeGroundColor
        {
            get { return (string)GetValue(LabelForeGroundColorProperty); }
            set { SetValue(LabelForeGroundColorProperty, value); }
        }
    }
}
#pragma warning restore 1591
