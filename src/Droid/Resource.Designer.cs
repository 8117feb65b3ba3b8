#pragma warning disable 1591

namespace PelteTo.Droid {
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.0.99")]
        public partial class Resource {
            static Resource() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }

            public partial class Drawable {
                // aapt resource value: 0x7f080000
                public const int icon = 2131230720;
            }

            public partial class Id {
                // aapt resource value: 0x7f090000
                public const int contentid = 2131296256;
                // aapt resource value: 0x7f090001
                public const int imageBanner = 2131296257;
                // aapt resource value: 0x7f090002
                public const int ratingBar = 2131296258;
                // aapt resource value: 0x7f090003
                public const int title = 2131296259;
                // aapt resource value: 0x7f090004
                public const int titleid = 2131296260;
            }

            public partial class Layout {
                // aapt resource value: 0x7f0b0000
                public const int RatingBoarder = 2131427328;
                // aapt resource value: 0x7f0b0001
                public const int Tabbar = 2131427329;
                // aapt resource value: 0x7f0b0002
                public const int Toolbar = 2131427330;
                // aapt resource value: 0x7f0b0003
                public const int custom_notification_layout = 2131427331;
            }

            public partial class Style {
                // aapt resource value: 0x7f0f0000
                public const int custom = 2131689472;
            }
        }
}
