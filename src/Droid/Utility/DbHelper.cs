/*
 * Opens a SQLite database file with a fixed name in the personal documents folder, creating an
 * empty file first if it is missing. Each call returns a new connection that the caller owns.
 */
using System;
using System.IO;
using PelteTo.DAL.SQLlite;
using SQLite;
using Xamarin.Forms;

[assembly: Dependency(typeof(PelteTo.Droid.Utility.DbHelper))]

namespace PelteTo.Droid.Utility
{
    public class DbHelper : IDbHelper
    {
        public SQLiteConnection GetConnection()
        {
            string databaseName = "SQLiteEx.db3";
            string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            string path = Path.Combine(documentsPath, databaseName);

            if (!File.Exists(path))
            {
                File.Create(path).Dispose();
            }

            // The second argument true makes sqlite-net store DateTime values as ticks.
            var conn = new SQLiteConnection(path, true);

            // Return the database connection
            return conn;
        }
    }
}
