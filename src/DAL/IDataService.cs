using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using PelteTo.Models;

namespace PelteTo.DAL
{
    /// <summary>
    /// Interface to manage the services
    /// </summary>
    public interface IDataService
    {
        /// <summary>
        /// Interface for the HTTP calls; implementations choose the transport and client.
        /// </summary>
        Task<string> GetAsync(Uri uriValue);
        /// <summary>
        /// Reports only success or failure, not the response body.
        /// </summary>
        Task<bool> PostAsync(Uri uriValue, HttpContent content);
    }
}
