/*
 * A SQLite row holding the menu list that Repository serialized to JSON text.
 */
using SQLite;


namespace PelteTo.DAL.Tables
{
    public class MenuList
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string MenuItems { get; set; }
    }
}
