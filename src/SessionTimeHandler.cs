using PelteTo.DAL.Tables;
using PelteTo.Utilities;
using System;
using System.Linq;

namespace PelteTo
{
    /// <summary>
    /// Decides expiry from the time stored at the last sleep.
    /// </summary>
    public class SessionTimeHandler
    {
        public void StoreTimeStamp()
        {
            // Stored through the same conversion used when checking, so both sides compare alike.
            var timeStamp = Utility.ConvertToLocaleDateTime(DateTime.Now);
            var tableData = new TimeDetails() { TimeStamp = timeStamp };
            App.DAUtil.SaveTimeStamp(tableData);
        }

        public bool CheckForSessionTimeOut()
        {
            try
            {
                // To get the timer data
                var data = App.DAUtil.GetTime().ToList();
                // If data is available
                if (data.Count() > 0)
                {
                    // Getting the recently entered timer data
                    var timestamp = data[data.Count() - 1].TimeStamp;

                    // Creating the Timespan with the current time
                    var timeData = Utility.ConvertToLocaleDateTime(DateTime.Now);

                    // Getting the total minutes difference
                    var timeDifference = timeData - timestamp;

                    // If the total minutes difference more than expected time
                    if (timeDifference.TotalMinutes > Constants.TimeOut)
                    {
                        return true;
                    }
                }

                // if no values found
                return false;
            }
            catch
            {
                // Any error counts as not expired, so a broken store never forces sign-out.
                return false;
            }
        }
    }
}
