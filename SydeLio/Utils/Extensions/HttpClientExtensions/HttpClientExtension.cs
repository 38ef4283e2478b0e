/*
 * Extension methods on HttpClient that send a JSON body (POST or PUT), a form-encoded POST, or a
 * GET with form-encoded query parameters. Each one logs the target and payload before sending,
 * then returns the awaited response without checking its status.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace SydeLio.Utils.Extensions.HttpClientExtensions
{
    public static class HttpClientExtension
    {
        public static async Task<HttpResponseMessage> PostJsonAsync(this HttpClient client, string endpoint, Object obj, JsonSerializerSettings serializerSettings = null)
        {
            // Passing null settings makes Json.NET use its default serializer settings.
            var jsonData = JsonConvert.SerializeObject(obj, serializerSettings);
            Log.Debug("Posting to " + endpoint + " jsonData=\n" + jsonData);
            return await client.PostAsync(endpoint, new StringContent(jsonData, Encoding.UTF8, "application/json"));
        }

        public static async Task<HttpResponseMessage> PutJsonAsync(this HttpClient client, string endpoint, Object obj)
        {
            var jsonData = JsonConvert.SerializeObject(obj);
            Log.Debug("Posting to " + endpoint + " jsonData=\n" + jsonData);
            return await client.PutAsync(endpoint, new StringContent(jsonData, Encoding.UTF8, "application/json"));
        }

        public static async Task<HttpResponseMessage> PostFormAsync(this HttpClient client, string endpoint, Dictionary<string, string> contentDictionary)
        {
            HttpContent formUrlData = new FormUrlEncodedContent(contentDictionary);

            HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Post, endpoint);
            requestMessage.Content = formUrlData;

            // Only the part of the form body before "password=" is logged, so that field and
            // everything after it are left out of the log. .Result blocks synchronously, but only
            // to read content that is already in memory.
            Log.Debug(string.Format("Posting to {0} {1} FormUrlData={2}", endpoint, client.DefaultRequestHeaders.Authorization?.Scheme, requestMessage.Content.ReadAsStringAsync().Result?.Split("password=")[0]));

            return await client.SendAsync(requestMessage);
        }

        public static async Task<HttpResponseMessage> GetAsync(this HttpClient client, string endpoint, Dictionary<string, string> parametersDictionary)
        {
            // The dictionary is encoded the way a form body would be, so {a: "1", b: "x y"} gives
            // "a=1&b=x+y".
            var contentString = new FormUrlEncodedContent(parametersDictionary).ReadAsStringAsync().Result;

            Log.Debug("Getting from " + endpoint + "?" + contentString);
            // This call has no dictionary argument, so it binds to HttpClient's own
            // GetAsync(string) rather than calling this method again.
            return await client.GetAsync(endpoint + "?" + contentString);
        }
    }
}
