/*
 * Code-behind for a Xamarin.Forms view whose content is defined in XAML.
 */
using Xamarin.Forms;

namespace PelteTo.CustomControls
{
    public partial class ProgressIndicatorUserControl : ContentView
    {
        public ProgressIndicatorUserControl()
        {
            InitializeComponent();
        }
    }
}
