/*
 * Two SQLite row types, a saved timestamp and the notification-permission flag, each kept as one
 * row by DataAccess.
 */
using System;
using SQLite;


namespace PelteTo.DAL.Tables
{
    public class TimeDetails
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public DateTime TimeStamp { get; set; }
    }

    public class NotificationPermission
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public bool HasAllowedNotification { get; set; }
    }
}
