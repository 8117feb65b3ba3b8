/*
 * Runs a slide-out menu panel. The constructor binds a MenuViewModel and attaches tap handlers to
 * the background image, the sign-in text, the Delivery and Dine-In tabs and the logo. CreateMenu
 * builds the category grid through MenuCreator, and the tab handlers then use that creator to
 * switch menus, so a tab tap before CreateMenu finds creator null. Links go through
 * CallWebViewNativeMethod to the web view of the SharingPage shown in the NavigationPage. Closing
 * slides the panel left by the screen width over 250 ms.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PelteTo.ViewModels;
using PelteTo.Models;
using PelteTo.Utilities;
using PelteTo.CustomControls;


namespace PelteTo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MenuPage : ContentView
	{
		MenuViewModel vm;
		TapGestureRecognizer tapGesture;
		TapGestureRecognizer signInTapGesture;
		TapGestureRecognizer tabTappedGesture;
		TapGestureRecognizer tapGestureForLogo;

		MenuCreator creator;

		public MenuPage()
		{
			InitializeComponent();
			vm = new MenuViewModel();
			BindingContext = vm;

			tapGesture = new TapGestureRecognizer();
			tapGesture.Tapped += OnBlackImageTapped;

			signInTapGesture = new TapGestureRecognizer();
			signInTapGesture.Tapped += OnSignInTapped;

			BlackImage.GestureRecognizers.Add(tapGesture);
			SignInText.GestureRecognizers.Add(signInTapGesture);

			tabTappedGesture = new TapGestureRecognizer();
			tabTappedGesture.Tapped += OnDeliveryTabTapped;
			DeliveryTab.GestureRecognizers.Add(tabTappedGesture);
            #pragma warning disable CS0618 // Type or member is obsolete
            ((DeliveryTab.Children[0] as Grid).Children[1] as Label).TextColor = Color.FromHex("#C41230");
			#pragma warning restore CS0618 // Type or member is obsolete

			// The field is reused for the Dine-In recognizer, but the Delivery recognizer stays
			// attached to its tab, so both taps keep working.
			tabTappedGesture = new TapGestureRecognizer();
			tabTappedGesture.Tapped += OnDineInTabTapped;
			DineInTab.GestureRecognizers.Add(tabTappedGesture);

			//Tap for logo click
			tapGestureForLogo = new TapGestureRecognizer();
			tapGestureForLogo.Tapped += OnLogoTapped;
			Logo.GestureRecognizers.Add(tapGestureForLogo);
		}

		void OnDeliveryTabTapped(object sender, EventArgs e)
		{
			// Marks Delivery active by background image and label color and clears Dine-In's,
			// mirroring OnDineInTabTapped.
			DeliveryTab.ImageSource = "navbgmobileactive";
			#pragma warning disable CS0618 // Type or member is obsolete
			((DeliveryTab.Children[0] as Grid).Children[1] as Label).TextColor = Color.FromHex("#C41230");
			((DineInTab.Children[0] as Grid).Children[1] as Label).TextColor = Color.FromHex("#2d2926");
			#pragma warning restore CS0618 // Type or member is obsolete
			DineInTab.ImageSource = "";

			creator.ShowDeliveryMenu();
		}

		void OnDineInTabTapped(object sender, EventArgs e)
		{
			DineInTab.ImageSource = "navbgmobileactive";
			DeliveryTab.ImageSource = "";
			#pragma warning disable CS0618 // Type or member is obsolete
			((DineInTab.Children[0] as Grid).Children[1] as Label).TextColor = Color.FromHex("#C41230");
			((DeliveryTab.Children[0] as Grid).Children[1] as Label).TextColor = Color.FromHex("#2d2926");
			#pragma warning restore CS0618 // Type or member is obsolete

			creator.ShowDineInMenu();
		}

		void OnSignInTapped(object sender, EventArgs e)
		{
			if (App.IsAuth)
			{
				CallWebViewNativeMethod(Constants.MyAccountUrl);
			}
			else
			{
				CallWebViewNativeMethod(Constants.LoginUrl);
			}
			// After navigating, slides the panel off-screen to the left, the same close used by
			// the logo and background taps.
			this.TranslateTo(-App.ScreenWidth, this.TranslationY, 250);
		}

		void OnLogoTapped(object sender, EventArgs e)
		{
			SharingPage mainPage = (Application.Current.MainPage as NavigationPage).CurrentPage as SharingPage;
			mainPage.NavigateToLandingPage();
			this.TranslateTo(-App.ScreenWidth, this.TranslationY, 250);
		}

		public void CreateMenu(List<CategoryItem> categories)
		{
			creator = new MenuCreator(categories, this);

			// A fourth child is treated as the menu grid added by an earlier call and removed, so
			// repeated calls replace the menu rather than stack it.
			if (RootGrid.Children.Count == 4)
			RootGrid.Children.RemoveAt(3);
			
			Grid menuGrid = creator.CreateMenu();
			RootGrid.Children.Add(menuGrid);

			Grid.SetRow(menuGrid, 2);
			Grid.SetColumn(menuGrid, 0);

			App.HasMenuCreated = true;
			// A pending deep link is opened only once the menu exists, then cleared so it is not
			// opened again.
			if(App.DeepLinkFromiOS != null && !App.DeepLinkFromiOS.Equals(""))
            {
                CallWebViewNativeMethod(App.DeepLinkFromiOS);
                App.DeepLinkFromiOS = "";
            }
		}

		//Goto the selected link in webpage
		//Convert URL to byte[] for Signout
		public void CallWebViewNativeMethod(string url)
		{
			// A URL containing "http" in any case is passed through unchanged; anything else is
			// treated as a path and appended to LandingPageUrl.
			SharingPage mainPage = (Application.Current.MainPage as NavigationPage).CurrentPage as SharingPage;

			/////Checking the URL to load in web view
			if (url.ToLower().Contains("http"))
				mainPage.webVw.CallNativeMethod(url);
			else
			{
				// For a sign-out path X, the result is "X/?appurl=" followed by
				// Utility.GetAppUrlValue(), and the landing URL is then put in front.
				if (url.Contains(Constants.SignOutUrl))
				{
					url = string.Format("{0}/{1}{2}", url, "?appurl=", Utility.GetAppUrlValue());
				}

				mainPage.webVw.CallNativeMethod(string.Format("{0}{1}", Constants.LandingPageUrl, url));

				// The sign-out text is still in url after the query is appended, so this check
				// matches again and clears user data and the web view cache after the request is
				// sent.
				if (url.Contains(Constants.SignOutUrl))
				{
					mainPage.ClearUserData();
					mainPage.webVw.CallNativeMethod("ClearCache");
				}
			}
		}

		/// <summary>
		/// Tapping the background image only closes the panel, without navigating.
		/// </summary>
		void OnBlackImageTapped(object sender, EventArgs e)
		{
			this.TranslateTo(-App.ScreenWidth, this.TranslationY, 250);
		}
	}
}
