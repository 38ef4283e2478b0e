/*
 * Calls a GraphHopper server for place search and routing, using the device's current position
 * from LocationService as the search bias or the route start. Each method builds a query URL from
 * the host and key fields and sends one GET with a short-lived HttpClient. It deserializes the
 * JSON body with Newtonsoft.Json and returns null on any non-success status.
 */
using System;
using System.Drawing;
using System.Net;
using System.Net.Http;
using System.Globalization;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SydeLio.ModelsGraphHopper;
using Plugin.Geolocator.Abstractions;

namespace SydeLio.Services
{
    public class DirectionsApi
    {
        /// <summary>
        /// https://graphhopper.com/dashboard/#/first_steps
        /// </summary>
        static string apiKey = "YOUR_GRAPHHOPPER_API_KEY";

        // GraphHopper host, read once from SYDELIO_GRAPHHOPPER_URL (default: the local stand-in)
        static string host = Environment.GetEnvironmentVariable("SYDELIO_GRAPHHOPPER_URL") ?? "http://127.0.0.1:5180";

        public static async Task<GraphHopperGeocode> Geocode(string query)
        {
            var crossLocator = LocationService.Instance;
            Position position = crossLocator.Position;
            string bias = "";
            // Without a known position the search runs unbiased. InvariantCulture keeps "." as the
            // decimal separator whatever the device locale, e.g. 48.5 rather than 48,5, which
            // would break the parameter.
            if (position != null)
            {
                bias = string.Format(CultureInfo.InvariantCulture, "&point={0},{1}", position.Latitude, position.Longitude);
            }

            // Build the Geocode API request URL
            string url = host + "/api/1/geocode?q=" + WebUtility.UrlEncode(query.Trim()) +
                bias + "&locale=en-US&key=" + apiKey;

            // A new client is created and disposed on each call. Network failures thrown by
            // GetAsync are not caught here and reach the caller.
            using (var client = new HttpClient())
            {
                HttpResponseMessage response = await client.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    return JsonConvert.DeserializeObject<GraphHopperGeocode>(await response.Content.ReadAsStringAsync());
                }
                else
                {
                    Console.WriteLine("Error: " + response.StatusCode.ToString());
                    return null;
                }
            }
        }

        public static async Task<GraphHopperResponse> Route(GraphHopperLocation destination)
        {
            var crossLocator = LocationService.Instance;
            Position position = crossLocator.Position;
            // Routing needs a start point, so without a position no request is sent and the result
            // is null.
            if (position == null)
            {
                return null;
            }

            // Build the Route API request URL
            string locFrom = string.Format(CultureInfo.InvariantCulture, "{0},{1}", position.Latitude, position.Longitude);
            string locTo = string.Format(CultureInfo.InvariantCulture, "{0},{1}", destination.Point.Latitude, destination.Point.Longitude);
            // The two point parameters give start and destination in latitude,longitude order. The
            // request asks for a car route with elevation and unencoded point lists.
            string url = host + "/api/1/route?point=" + locFrom + "&point=" + locTo +
                "&vehicle=car&locale=en-US&elevation=true" +
                "&points_encoded=false" +
                "&key=" + apiKey;

            using (var client = new HttpClient())
            {
                HttpResponseMessage response = await client.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    return JsonConvert.DeserializeObject<GraphHopperResponse>(await response.Content.ReadAsStringAsync());
                }
                else
                {
                    Console.WriteLine("Error: " + response.StatusCode.ToString());
                    return null;
                }
            }
        }
    }
}
