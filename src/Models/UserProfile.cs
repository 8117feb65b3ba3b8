namespace PelteTo.Models
{
    public class UserProfile
    {
        #region Properties

        public string Id { get; set; }

        #region AuthToken
        public string AuthToken { get; set;}
        #endregion

        #region FistName
        public string FirstName { get; set; } 
        #endregion

        #region LastName
        public string LastName { get; set; } 
        #endregion

        #region Email
        public string Email { get; set; }
        #endregion

        #region ReturnUrl
        public string ReturnUrl { get; set; }
        #endregion

        /// <summary>
        /// Joins the fields as key=value pairs separated by "&amp;", with values added as they are;
        /// null fields become empty, e.g. only FirstName "Ann" set gives
        /// "AuthToken=&amp;Id=&amp;FirstName=Ann&amp;LastName=&amp;Email=&amp;ReturnUrl=".
        /// </summary>
        public string GetDetails()
        {
            return "AuthToken="+AuthToken+"&Id="+Id+"&FirstName="+FirstName+"&LastName="+LastName+
                "&Email="+Email+"&ReturnUrl="+ReturnUrl;

        }
        #endregion
    }
}
