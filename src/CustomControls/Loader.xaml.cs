/*
 * A content view with no logic beyond loading its compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelteTo.CustomControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Loader : ContentView
    {
        public Loader()
        {
            InitializeComponent();
        }
    }
}
