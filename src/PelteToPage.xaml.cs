/*
 * Code-behind page whose layout is loaded from XAML by InitializeComponent.
 */
using Xamarin.Forms;

namespace PelteTo
{
    public partial class PelteToPage : ContentPage
    {
        public PelteToPage()
        {
            InitializeComponent();
        }
    }
}
