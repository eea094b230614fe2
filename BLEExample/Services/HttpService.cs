/*
 * Sends JSON requests to one server and parses every reply body into a DataModel. The three public
 * calls only choose the verb and body. SendAsync resolves the url, adds the current user's bearer
 * token when there is one, and keeps the raw response in StatusServer so callers can check its
 * status.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using BLEExample.Models;
using Newtonsoft.Json;

namespace BLEExample.Services
{
    /// <summary>
    /// The server's base address, shared by every HttpService.
    /// </summary>
    public class HttpService
    {
        public static string BaseAddress { get; set; } = "http://localhost:5000/";

        protected static readonly HttpClient Client = new HttpClient();
    }

    /// <summary>
    /// Calls the server with the signed-in user's token. StatusServer holds the reply, whose
    /// StatusCode is 0 when no reply came.
    /// </summary>
    public class HttpService<T> : HttpService
    {
        public HttpResponseMessage StatusServer { get; private set; }

        public Task<DataModel> PostServiceDataAsync(string url, T data)
        {
            var content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
            return SendAsync(HttpMethod.Post, url, content);
        }

        public Task<DataModel> GetRestServiceDataAsync(string url)
        {
            return SendAsync(HttpMethod.Get, url, null);
        }

        public Task<DataModel> DeleteRestServiceDataAsync(string url)
        {
            return SendAsync(HttpMethod.Delete, url, null);
        }

        async Task<DataModel> SendAsync(HttpMethod method, string url, HttpContent content)
        {
            // Relative resolution: with a base ending in api/ and url cards, the request goes to
            // api/cards. Without the trailing slash, the base's last segment is replaced.
            var request = new HttpRequestMessage(method, new Uri(new Uri(BaseAddress), url)) { Content = content };
            if (App.CurrenUser?.Token != null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", App.CurrenUser.Token);
            }
            try
            {
                StatusServer = await Client.SendAsync(request);
            }
            catch (Exception)
            {
                // Timeouts and network errors are swallowed, so callers get null rather than an
                // exception.
                StatusServer = new HttpResponseMessage(0);
                return null;
            }
            // Error statuses are parsed too. An empty body, such as a 204, gives null, and a body
            // that is not JSON throws.
            return JsonConvert.DeserializeObject<DataModel>(await StatusServer.Content.ReadAsStringAsync());
        }
    }
}
