/*
 * Makes one-shot HTTP calls for the data layer. Each call creates its own HttpClient with a
 * three-minute timeout and disposes it when done. GetAsync returns the response body as text and
 * reports failures by throwing. PostAsync reports failures by returning false after logging them
 * to Crashlytics.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Firebase.Crashlytics;
using Newtonsoft.Json;

namespace PelteTo.DAL
{
    public class DataService : IDataService
    {
        public async Task<string> GetAsync(Uri uriValue)
        {
            string responseString;

            if (uriValue == null)
            {
                throw new ArgumentNullException("uriValue");
            }
            using (var http = new HttpClient())
            {
                if (http != null)
                {
                    try
                    {
                        // A request that runs past this timeout is cancelled and surfaces as
                        // TaskCanceledException, which the catch below turns into WebException.
                        http.Timeout = TimeSpan.FromMinutes(3);

                        // Call server
                        HttpResponseMessage response = await http.GetAsync(uriValue).ConfigureAwait(false);

                        // The general catch below catches this WebException and rethrows it, so a
                        // failed status reaches the caller as WebException.
                        if (!response.IsSuccessStatusCode)
                        {
                            throw new WebException();
                        }

                        responseString = await response.Content.ReadAsStringAsync();
                        return responseString;

                    }
                    catch (TaskCanceledException)
                    {
                        throw new WebException();
                    }
                    catch (JsonReaderException)
                    {
                        throw new WebException();
                    }
                    catch (HttpRequestException)
                    {
                        throw new WebException();
                    }
                    catch (Exception exc)
                    {
                        throw exc;
                    }
                }
                else
                {
                    throw new WebException();
                }
            }

        }

        /// <summary>
        /// Returns true once any response arrives, whatever its status code. A bad-request body is
        /// read into error and not used further. Only an exception during the call, such as a
        /// timeout or network failure, gives false. A null uriValue still throws
        /// ArgumentNullException rather than returning false.
        /// </summary>
        public async Task<bool> PostAsync(Uri uriValue, HttpContent content)
        {
#pragma warning disable
            if (uriValue == null)
            {
                throw new ArgumentNullException("uriValue");
            }
            using (var http = new HttpClient())
            {
                if (http != null)
                {
                    http.Timeout = TimeSpan.FromMinutes(3);

                    try
                    {
                        HttpResponseMessage response = await http.PostAsync(uriValue, content);

                        if (!response.IsSuccessStatusCode)
                        {
                            string error = string.Empty;
                            if (response.StatusCode == HttpStatusCode.BadRequest)
                                error = await response.Content.ReadAsStringAsync();

                            // Do nothing
                        }

                        return true;
                    }
                    catch (Exception exc)
                    {
                        FirebaseCrashlytics.Instance.Log(exc.Message);
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
#pragma warning restore
        }
    }
}
