/*
 * Turns the site's mobile-app JSON into navigation lists and sends device and sign-in data to the
 * web service. GetDataFromService fetches the raw menu text from Constants.ServiceBaseUrl; callers
 * then pass that same text to GetHeaders and GetMenuList, which read the "SiteNavigations" and
 * "Footers" arrays. Every network call goes through the injected IDataService. Failures are logged
 * and turned into null or false rather than thrown, except in GetHeaders.
 */
using PelteTo.DAL;
using PelteTo.Manager.Interfaces;
using PelteTo.Models;
using PelteTo.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace PelteTo.Manager
{
    public class GetMenuManager : IGetMenuManager
    {
        #region Data Members

        /// <summary>
        /// Supplied by the constructor; every GET and POST in this class goes through it.
        /// </summary>
        private readonly IDataService _dataService;

        #endregion

        #region Constructors

        public GetMenuManager(IDataService dataService)
        {
            _dataService = dataService;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns null when the "SiteNavigations" property is absent; JSON that cannot be parsed
        /// is not caught here, so the exception reaches the caller.
        /// </summary>
        public List<CategoryItem> GetHeaders(string content)
        {
            JObject jObject = JObject.Parse(content);
            JProperty navigationProperty = jObject.Property("SiteNavigations");

            if (navigationProperty != null)
            {
                string data = navigationProperty.Value.ToString();
                var navigationItems = JsonConvert.DeserializeObject<List<CategoryItem>>(data);

                return navigationItems;
            }

            return null;
        }

        /// <summary>
        /// Returns null both for unparsable content and for a missing "Footers" property, so
        /// callers cannot tell the two apart.
        /// </summary>
        public List<CategoryItem> GetMenuList(string content)
        {
            JObject jObject;
            try
            {
                jObject = JObject.Parse(content);
            }
            catch (Exception ex)
            {
                Utility.LogErrorDetails(ex);
                return null;

            }            
            JProperty footerProperty = jObject.Property("Footers");

            if (footerProperty != null)
            {
                string data = footerProperty.Value.ToString();
                var footerItems = JsonConvert.DeserializeObject<List<CategoryItem>>(data);

                return footerItems;
            }

            return null;
        }

        /// <summary>
        /// On any exception the error is logged and null is returned, so a caller must check for
        /// null before parsing.
        /// </summary>
        public async Task<string> GetDataFromService()
        {
            try
            {
                return await _dataService.GetAsync(new Uri(Constants.ServiceBaseUrl));
            }
            catch (Exception ex)
            {
                Utility.LogErrorDetails(ex);
                return null;
            }
        }

        public async Task SendTokenDataToService(string token)
        {
            try
            {
                var requestData = Utility.GetAuthtokenPostRequest(token);
                var jsonString = JsonConvert.SerializeObject(requestData);               
                var tokenAsByteArray = Encoding.UTF8.GetBytes(jsonString);
                // The request is encoded twice: the JSON text becomes Base64, and that Base64
                // string is serialized again as a JSON string literal, e.g. {"a":1} is sent as the
                // body "eyJhIjoxfQ==" with its quotes.
                var requestToken = Convert.ToBase64String(tokenAsByteArray);
                var bodyContent = JsonConvert.SerializeObject(requestToken);
                await _dataService.PostAsync(new Uri(Constants.AuthTokenPostUrl),
                    new StringContent(bodyContent, Encoding.UTF8, "application/json"));
            }
            catch (Exception ex)
            {
                // Errors are only logged, so the caller gets no sign that the token was not sent.
                Utility.LogErrorDetails(ex);                
            }
        }

        public async Task<bool> LoginWithFB(string data)
        {
            try
            {
                // Null or empty data makes no request and returns false; otherwise the result of
                // PostAsync is returned.
                if (!string.IsNullOrEmpty(data))
                {
                    var response = await _dataService.PostAsync(new Uri(Constants.FacebookLoginUrl),
                        new StringContent(data, Encoding.UTF8, "application/json"));
                    return response;
                }
            }
            catch (Exception ex)
            {
                Utility.LogErrorDetails(ex);
                return false;
            }
            return false;
        }
      
        #endregion
    }
}
