using SQLite;

namespace PelteTo.Models
{
    /// <summary>
    /// Row stored with sqlite-net; Id is assigned automatically on insert.
    /// </summary>
    public class UserData
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string Name { get; set; }

        public string AuthToken { get; set; }
    }
}
