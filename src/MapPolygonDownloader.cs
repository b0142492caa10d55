using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace DorneNor.Shared
{
    /// <summary>
    /// Fetches the zone shapes from the backend: a GeoJSON FeatureCollection served by GET on the
    /// same server as RequestSender.URL.
    /// </summary>
    public class MapPolygonDownloader
    {
        /// <summary>Path of the zone shapes on the server of RequestSender.URL.</summary>
        public const string ZonesPath = "/zones.geojson";

        /// <summary>
        /// The features that have a geometry with coordinates and properties. A failed download
        /// gives an empty list, which the callers cache and fetch again on their next load.
        /// </summary>
        public async Task<List<Feature>> getPointsFromApi()
        {
            try
            {
                using (HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) })
                {
                    Uri uri = new Uri(new Uri(RequestSender.URL), ZonesPath);
                    HttpResponseMessage response = await client.GetAsync(uri);
                    if (!response.IsSuccessStatusCode)
                    {
                        Console.WriteLine("Zone polygons not fetched: " + (int)response.StatusCode);
                        return new List<Feature>();
                    }

                    string json = await response.Content.ReadAsStringAsync();
                    List<Feature> features = JObject.Parse(json)["features"]?.ToObject<List<Feature>>() ?? new List<Feature>();

                    return features.Where(f => f != null && f.properties != null && f.geometry != null && f.geometry.type != null && f.geometry.coordinates != null).ToList();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Zone polygons not fetched: " + e.Message);
                return new List<Feature>();
            }
        }
    }
}
