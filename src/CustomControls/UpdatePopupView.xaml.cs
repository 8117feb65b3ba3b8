/*
 * Shows an update prompt in which tapping either of two elements logs an update-click event with
 * the app version and broadcasts a navigation message.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PelteTo.Utilities;

namespace PelteTo.CustomControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdatePopupView : ContentView
	{
        TapGestureRecognizer buttonTapped;
        public UpdatePopupView ()
		{
            InitializeComponent();

            // One recognizer serves both elements, so either tap runs the same handler.
            buttonTapped = new TapGestureRecognizer();
            buttonTapped.Tapped += OnUpdateButtonTapped;
            update.GestureRecognizers.Add(buttonTapped);
            updateLbl.GestureRecognizers.Add(buttonTapped);
        }
        void OnUpdateButtonTapped(object sender, EventArgs e)
        {
            Utility.LogEvent("AppVersion_Update_Click", App.AppVersion);
            // Nothing navigates here; this relies on a MessagingCenter subscriber for
            // "NavigateToPlayStore" that expects a string sender.
            MessagingCenter.Send<string>("Y", "NavigateToPlayStore");
           
        }
     }
}
