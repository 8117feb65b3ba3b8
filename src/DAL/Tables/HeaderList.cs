/*
 * A SQLite row holding header items as one text column, with an auto-incremented key.
 */
using SQLite;


namespace PelteTo.DAL.Tables
{
    public class HeaderList
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string HeaderItems { get; set; }
    }
}
