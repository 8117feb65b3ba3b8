/*
 * Maps app data onto the local SQLite store in App.DAUtil and keeps App's login state in step with
 * it. The menu is kept as one row holding JSON text.
 */
using System.Collections.Generic;
using PelteTo.DAL.Tables;
using PelteTo.Models;
using Newtonsoft.Json;


namespace PelteTo.DAL
{
    public class Repository
    {
        public void StoreMenuDetails(List<CategoryItem> menuItems)
        {
            var jsonString = JsonConvert.SerializeObject(menuItems);
            var menuList = new MenuList { MenuItems = jsonString };
            App.DAUtil.SaveMenu(menuList);
        }

        /// <summary>
        /// Reads only the first row, and returns null rather than an empty list when nothing is
        /// stored.
        /// </summary>
        public List<CategoryItem> FetchMenuDetails()
        {
            var menuList = App.DAUtil.GetAllMenus();
            string jsonString = string.Empty;
            if (menuList != null && menuList.Count > 0)
            {
                jsonString = menuList[0].MenuItems;
                return JsonConvert.DeserializeObject<List<CategoryItem>>(jsonString);
            }
            return null;
        }

        public void StoreUserDetails(UserData user)
        {
            App.LoggedInUser = user;
            App.DAUtil.SaveUserDetails(user);
        }

        /// <summary>
        /// Sets App.IsAuth to true when a stored user exists but never sets it to false.
        /// App.LoggedInUser becomes null when no row is found.
        /// </summary>
        public UserData FetchUserDetails()
        {
            var user = default(UserData);
            var users = App.DAUtil.RetrieveUserDetails();
            if(users != null && users.Count > 0)
            {
                user = users[0];
                App.IsAuth = true;
                App.LoggedInUser = user;
            }
            App.LoggedInUser = user;
            return user;
        }

        /// <summary>
        /// Removes the stored row only; App.LoggedInUser and App.IsAuth are left as they are.
        /// </summary>
        public void ClearUserDetails()
        {
            App.DAUtil.DeleteUserDetails();
        }
    }
}
