/*
 * Supplies the menu's sign-in label and lets callers force bindings to re-read it.
 */
using System;
using PelteTo.Utilities;

namespace PelteTo.ViewModels
{
    public class MenuViewModel : ViewModelBase
    {

        public String SignInText
        {
            get
            {
                // A single space stands in when nobody is logged in; unauthenticated users see
                // Constants.SignInText instead.
                string name = App.LoggedInUser != null ? App.LoggedInUser?.Name : " ";
                if (!App.IsAuth)
                {
                    return Constants.SignInText;
                }
                return name;
            }
        }

        public void UpdateText()
        {
            OnPropertyChanged("SignInText");
        }
    }
}
