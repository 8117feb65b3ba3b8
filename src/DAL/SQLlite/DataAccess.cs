/*
 * Owns one SQLite connection, obtained from the platform IDbHelper through the DependencyService.
 * It gives typed reads and saves for the menu, timestamp, user and notification-permission tables.
 * The constructor creates the tables that the raw queries select from. Each save reads the table
 * first, then either updates the first row under its Id or inserts when the table is empty. Tables
 * written only through these methods therefore hold at most one row.
 */
using System.Collections.Generic;
using PelteTo.DAL.Tables;
using PelteTo.Models;
using SQLite;
using Xamarin.Forms;


namespace PelteTo.DAL.SQLlite
{
    public class DataAccess
    {
        private SQLiteConnection dbConn;

        public DataAccess()
        {
            // Creating an instance needs a registered IDbHelper. sqlite-net's CreateTable creates
            // a table only when it is absent, so stored data survives each construction.
            dbConn = DependencyService.Get<IDbHelper>().GetConnection();
            dbConn.CreateTable<MenuList>();
            dbConn.CreateTable<TimeDetails>();
            dbConn.CreateTable<UserData>();
            dbConn.CreateTable<HeaderList>();
            dbConn.CreateTable<NotificationPermission>();
        }

        /// <summary>
        /// Upsert for a single-row table: an existing row is updated under its own Id.
        /// </summary>
        public int SaveMenu(MenuList menus)
        {
            var existingRecord = GetAllMenus();

            if (existingRecord != null && existingRecord.Count > 0)
            {
                menus.Id = existingRecord[0].Id;
                // sqlite-net matches Update on the primary key, so copying the Id overwrites the
                // stored row. Both branches return the number of rows affected.
                return dbConn.Update(menus);
            }
            else
            {
                return dbConn.Insert(menus);
            }
        }

        /// <summary>
        /// Returns every row, but SaveMenu and Repository use only the first.
        /// </summary>
        public List<MenuList> GetAllMenus()
        {
            return dbConn.Query<MenuList>($"Select * From [MenuList]");
        }

        public List<UserData> RetrieveUserDetails()
        {
            return dbConn.Query<UserData>($"Select * From [UserData]");
        }

        public int SaveTimeStamp(TimeDetails timeStamp)
        {
            var existingRecord = GetTime();

            if (existingRecord != null && existingRecord.Count > 0)
            {
                timeStamp.Id = existingRecord[0].Id;
                return dbConn.Update(timeStamp);
            }
            else
            {
                return dbConn.Insert(timeStamp);
            }
        }

        public List<TimeDetails> GetTime()
        {
            return dbConn.Query<TimeDetails>($"Select * From [TimeDetails]");
        }

        /// <summary>
        /// Same single-row pattern: the stored user row is updated under its own Id.
        /// </summary>
        public void SaveUserDetails(UserData user)
        {
            var users = RetrieveUserDetails();
            if (users != null && users.Count > 0)
            {
                user.Id = users[0].Id;
                dbConn.Update(user);
            }
            else
            {
                dbConn.Insert(user);
            }
        }

        public void DeleteUserDetails()
        {
            // Deletes by primary key and removes only the first row. An empty table is left
            // untouched.
            var users = RetrieveUserDetails();
            if (users != null && users.Count > 0)
            {
                dbConn.Delete(users[0]);
            }
        }

        /// <summary>
        /// Same single-row pattern: the stored flag is updated under its own Id.
        /// </summary>
        public void SaveNotificationPermission(NotificationPermission permission)
        {
            var record = GetNotificationPermission();
            if (record != null && record.Count > 0)
            {
                permission.Id = record[0].Id;
                dbConn.Update(permission);
            }
            else
            {
                dbConn.Insert(permission);
            }
        }

        public List<NotificationPermission> GetNotificationPermission()
        {
            return dbConn.Query<NotificationPermission>("Select * From [NotificationPermission]");
        }
    }
}
