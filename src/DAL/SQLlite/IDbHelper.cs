/*
 * Platform contract that supplies an open connection to the local SQLite database.
 */
using SQLite;

namespace PelteTo.DAL.SQLlite
{
    public interface IDbHelper
    {
        SQLiteConnection GetConnection();
    }
}
