/*
 * Backs the main page by building the landing-page URL for the web view and tracking offline,
 * loading and launch flags that choose between header and web view. It also moves menu and user
 * data between a menu manager from DependencyProvider and a local Repository. Raw menu text comes
 * from GetDataFromService, is parsed and stored by GetMenu, and is read back by GetMenuFromDb.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PelteTo.DAL;
using PelteTo.Models;
using PelteTo.Utilities;

namespace PelteTo.ViewModels
{
    public class MainPageViewModel : ViewModelBase
    {
        private Repository repository;
        private bool isOffLine;
        /// <summary>
        /// ShowHeader and ShowWebView read these fields directly rather than through the
        /// properties.
        /// </summary>
        private bool isLoading = false;
        private bool isLaunching = true;

        public MainPageViewModel()
        {
            repository = new Repository();
            // Assigns the backing property, so no change notification is raised at construction.
            webUri = getUrl();
        }

        private string getUrl()
        {
            // App.LinkBaseUrl is overwritten as a side effect.
            App.LinkBaseUrl = $"{Constants.LandingPageUrl}/{Constants.NavigateToMobileApp}?appurl={Utility.GetAppUrlValue()}";

            return App.LinkBaseUrl;
        }

        private String webUri { get; set; }
        public String WebUri
        {
            get
            {
                return webUri;
            }
            set
            {
                webUri = value;
                OnPropertyChanged(nameof(WebUri));
            }
        }

        public bool ShowUpdatePopup => App.IsUpdateAvailable;

        private List<CategoryItem> categoryListItems { get; set; } = null;
        public List<CategoryItem> CategoryListItems
        {
            get
            {
                return categoryListItems;
            }
            set
            {
                categoryListItems = value;
                OnPropertyChanged(nameof(CategoryListItems));
            }
        }

        public string SignInText => !App.IsAuth ? Constants.SignInText
                    : App.LoggedInUser == null ? ""
                    : App.LoggedInUser.Name;

        public bool IsAuth => App.IsAuth;

        public bool IsOffline
        {
            get
            {
                return isOffLine;
            }
            set
            {
                isOffLine = value;
                OnPropertyChanged(nameof(IsOffline));
                // Both derived visibility flags depend on this value, so they are re-announced
                // with it; IsLoading does the same.
                OnPropertyChanged(nameof(ShowHeader));
                OnPropertyChanged(nameof(ShowWebView));
            }
        }

        public bool IsLoading
        {
            get
            {
                return isLoading;
            }
            set
            {
                isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
                OnPropertyChanged(nameof(ShowHeader));
                OnPropertyChanged(nameof(ShowWebView));
            }
        }

        /// <summary>
        /// ShowHeader and ShowWebView are always complements: offline or loading gives header true
        /// and web view false, and both flags false gives the reverse.
        /// </summary>
        public bool ShowHeader => isOffLine || isLoading;

        public bool ShowWebView => !isLoading && !isOffLine;

        public bool IsLaunching
        {
            get
            {
                return isLaunching;
            }
            set
            {
                isLaunching = value;
                OnPropertyChanged(nameof(IsLaunching));
            }
        }

        public async Task<string> GetDataFromService()
        {
            return await DependencyProvider.Instance.GetMenuManager.GetDataFromService();
        }

        public List<CategoryItem> GetMenu(string content)
        {
            // Assigning through the property notifies bindings; a null parse result is not written
            // to the repository, so it never overwrites the stored menu.
            CategoryListItems = DependencyProvider.Instance.GetMenuManager.GetMenuList(content);
            if (CategoryListItems != null)
            {
                repository.StoreMenuDetails(CategoryListItems);
            }
            return CategoryListItems;
        }

        public List<CategoryItem> GetMenuFromDb()
        {
            // Replaces the bound list with the copy GetMenu last stored.
            CategoryListItems = repository.FetchMenuDetails();
            return CategoryListItems;
        }

        public void SaveUserDetails(UserData user)
        {
            User = user;
            // Refreshes the sign-in label before the user is persisted.
            OnPropertyChanged("SignInText");
            repository.StoreUserDetails(user);
        }

        public UserData GetUserDetails()
        {
            return repository.FetchUserDetails();
        }

        public void ClearUserDetails()
        {
            repository.ClearUserDetails();
        }

        public string GetUserAuthToken()
        {
            // An empty string stands in when no user is stored; otherwise the repository is read a
            // second time for the token.
            var userToken = GetUserDetails() != null ? GetUserDetails().AuthToken : string.Empty;
            return userToken;
        }
    }
}
