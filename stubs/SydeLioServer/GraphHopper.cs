// Stand-in for GraphHopper's web API (/api/1/geocode, /api/1/route), served by SydeLioServer: places come from
// places.json of the data folder; a route runs along straight segments between the given points.
using System.Globalization;
using System.Text.Json.Nodes;

namespace SydeLioServer;

public static class GraphHopper
{
    // plain travel speeds in km/h
    static readonly Dictionary<string, double> Speeds = new() { ["car"] = 50, ["bike"] = 15, ["foot"] = 5 };
    // a route gets a point at least every this many metres, so that it has an elevation profile
    const double Step = 100;

    public static void Map(WebApplication app, Store store)
    {
        app.MapGet("/api/1/geocode", (string q, string point, int? limit) =>
        {
            if (string.IsNullOrWhiteSpace(q)) return Message("Specify the q parameter.");
            var words = q.ToLowerInvariant().Split([' ', ','], StringSplitOptions.RemoveEmptyEntries);
            var near = Parse(point);
            var hits = store.Places
                .Where(p => words.All(w => string.Join(" ", p.Where(kv => kv.Key != "point").Select(kv => kv.Value?.ToString())).ToLowerInvariant().Contains(w)))
                .OrderBy(p => near == null ? 0 : Distance(near.Value, Point(p)))
                .Take(limit ?? 10)
                .Select(p =>
                {
                    var hit = p.DeepClone().AsObject();
                    hit.Remove("ele");
                    return hit;
                });
            return Results.Json(new { hits, locale = "en-US" });
        });

        app.MapGet("/api/1/route", (HttpRequest r) =>
        {
            var points = r.Query["point"].Select(Parse).ToList();
            if (points.Count < 2 || points.Contains(null)) return Message("Specify at least two points as point=lat,lon.");
            var vehicle = r.Query["profile"].FirstOrDefault() ?? r.Query["vehicle"].FirstOrDefault() ?? "car";
            if (!Speeds.TryGetValue(vehicle, out var kmh)) return Message($"Vehicle not supported: {vehicle}");
            var withElevation = r.Query["elevation"] == "true";

            var coordinates = new List<double[]>();
            var instructions = new List<object>();
            double total = 0;
            for (int k = 0; k + 1 < points.Count; k++)
            {
                var (a, b) = (points[k].Value, points[k + 1].Value);
                double d = Distance(a, b), ea = Elevation(store, a), eb = Elevation(store, b);
                int n = Math.Max(1, (int)Math.Ceiling(d / Step)), start = Math.Max(0, coordinates.Count - 1);
                for (int i = coordinates.Count == 0 ? 0 : 1; i <= n; i++)
                {
                    double f = (double)i / n;
                    double[] c = [Math.Round(a.lon + (b.lon - a.lon) * f, 6), Math.Round(a.lat + (b.lat - a.lat) * f, 6), Math.Round(ea + (eb - ea) * f, 1)];
                    coordinates.Add(withElevation ? c : c[..2]);
                }
                if (k > 0) instructions.Add(Instruction($"Waypoint {k}", 5, start, start, 0, kmh));
                instructions.Add(Instruction("Continue", 0, start, coordinates.Count - 1, d, kmh));
                total += d;
            }
            instructions.Add(Instruction("Arrive at destination", 4, coordinates.Count - 1, coordinates.Count - 1, 0, kmh));

            return Results.Json(new
            {
                paths = new[]
                {
                    new
                    {
                        distance = Math.Round(total, 3), time = Millis(total, kmh), points_encoded = false,
                        points = new { type = "LineString", coordinates }, instructions
                    }
                }
            });
        });
    }

    static IResult Message(string message) => Results.Json(new { message }, statusCode: 400);

    static object Instruction(string text, int sign, int from, int to, double distance, double kmh) =>
        new { text, sign, interval = new[] { from, to }, distance = Math.Round(distance, 3), time = Millis(distance, kmh), street_name = "" };

    static long Millis(double metres, double kmh) => (long)(metres * 3600 / kmh);

    static (double lat, double lon)? Parse(string s)
    {
        var p = s?.Split(',');
        return p?.Length == 2 && double.TryParse(p[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
            && double.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lon) ? (lat, lon) : null;
    }

    static (double lat, double lon) Point(JsonObject place) => (place["point"]["lat"].GetValue<double>(), place["point"]["lng"].GetValue<double>());

    // the elevation of the nearest place
    static double Elevation(Store store, (double lat, double lon) at) =>
        store.Places.MinBy(p => Distance(at, Point(p)))?["ele"]?.GetValue<double>() ?? 0;

    // haversine distance in metres
    static double Distance((double lat, double lon) a, (double lat, double lon) b)
    {
        double rad = Math.PI / 180, dLat = (b.lat - a.lat) * rad, dLon = (b.lon - a.lon) * rad;
        double h = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(a.lat * rad) * Math.Cos(b.lat * rad) * Math.Pow(Math.Sin(dLon / 2), 2);
        return 2 * 6371000 * Math.Asin(Math.Sqrt(h));
    }
}
