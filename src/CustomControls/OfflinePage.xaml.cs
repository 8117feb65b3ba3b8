using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelteTo.CustomControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfflinePage : ContentView
    {
        /// <summary>
        /// Shown in place of the web view while the phone has no network.
        /// </summary>
        public OfflinePage()
        {
            InitializeComponent();
        }
    }
}
