// Stand-in for the vendor web API's database: the records of the replacement server (SydeLioServer), kept as
// JSON files in its data folder, which is filled from seed/ on first start.
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SydeLioServer;

public class User
{
    public string username { get; set; }
    public string email { get; set; }
    public string salt { get; set; }
    public string hash { get; set; }
    public List<string> permissions { get; set; } = new();

    public static string Hash(string password, string salt) =>
        Convert.ToHexString(Rfc2898DeriveBytes.Pbkdf2(password ?? "", Convert.FromHexString(salt), 100_000, HashAlgorithmName.SHA256, 32));

    public bool CheckPassword(string password) =>
        CryptographicOperations.FixedTimeEquals(Convert.FromHexString(hash), Convert.FromHexString(Hash(password, salt)));
}

public class Token
{
    public string access_token { get; set; }
    public string refresh_token { get; set; }
    public string username { get; set; }
    public DateTime expires { get; set; }
}

public class Shop
{
    public int id { get; set; }
    public string name { get; set; }
}

public class SettingBytes
{
    public int id { get; set; }
    public string name { get; set; }
    public string value { get; set; }
}

public class Profile
{
    public int id { get; set; }
    public string clone_uuid { get; set; }
    public string user { get; set; }
    public string shop { get; set; }
    public ushort version { get; set; }
    public string name { get; set; }
    public string description { get; set; }
    public string bike_model { get; set; }
    public string motor_model { get; set; }
    public string controller_model { get; set; }
    public string battery_nominal_voltage { get; set; }
    public List<SettingBytes> settings_bytes { get; set; } = new();
    public List<JsonObject> settings_files { get; set; } = new();
    // listed only to its owner and to whoever asks for its id or clone_uuid
    public bool hidden { get; set; }
}

public class Release
{
    public string id { get; set; }
    public string build_type { get; set; }
    public bool is_stable { get; set; }
    public string version { get; set; }
    public DateTime date { get; set; }
    public string notes { get; set; }
    public JsonObject file { get; set; }
    public string device_model { get; set; }
    public string shop { get; set; }
    public bool hidden { get; set; }
    public Dictionary<string, int> counts { get; set; } = new();
}

public class Store
{
    static readonly JsonSerializerOptions Json = new()
    {
        ReadCommentHandling = JsonCommentHandling.Skip, WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };
    readonly string dir;

    public List<User> Users;
    public List<Token> Tokens;
    public List<Shop> Shops;
    public List<Profile> Profiles;
    public List<Release> Releases;
    public JsonObject FactoryParams;
    public List<JsonObject> Enquiries, FactoryDevices, PasswordResets, Places;

    public Store(string dir, string seedDir)
    {
        this.dir = Path.GetFullPath(dir);
        // seed files are copied once; what the data folder already holds is kept
        foreach (var from in Directory.GetFiles(seedDir, "*", SearchOption.AllDirectories))
        {
            var to = Path.Combine(this.dir, Path.GetRelativePath(seedDir, from));
            if (File.Exists(to)) continue;
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(from, to);
        }
        Users = Load<List<User>>("users.json");
        Tokens = Load<List<Token>>("tokens.json");
        Shops = Load<List<Shop>>("shops.json");
        Profiles = Load<List<Profile>>("profiles.json");
        Releases = Load<List<Release>>("firmware.json");
        FactoryParams = Load<JsonObject>("factory_params.json", "{}");
        Enquiries = Load<List<JsonObject>>("enquiries.json");
        FactoryDevices = Load<List<JsonObject>>("factory_devices.json");
        PasswordResets = Load<List<JsonObject>>("password_resets.json");
        Places = Load<List<JsonObject>>("places.json");
    }

    T Load<T>(string file, string empty = "[]")
    {
        var path = Path.Combine(dir, file);
        return JsonSerializer.Deserialize<T>(File.Exists(path) ? File.ReadAllText(path) : empty, Json);
    }

    public void Save(string file, object value) => File.WriteAllText(Path.Combine(dir, file), JsonSerializer.Serialize(value, Json));

    // path of a file under media/filer of the data folder, or null when there is none (or the path leaves it)
    public string MediaFile(string relative)
    {
        var root = Path.Combine(dir, "media", "filer") + Path.DirectorySeparatorChar;
        var full = Path.GetFullPath(Path.Combine(root, relative ?? ""));
        return full.StartsWith(root) && File.Exists(full) ? full : null;
    }
}
