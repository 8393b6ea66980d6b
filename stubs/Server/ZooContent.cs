// Stand-in for the game's server: its content, read from Content.json beside the assembly. The
// file holds the static documents the client loads at login, serialized as the project's
// documents are, and the names of the asset bundles the storage serves.
using System;
using System.Collections.Generic;
using System.IO;
using Framework.Algorithms.Compression;
using Framework.IO.DocumentService;
using Game.Docs.Shared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class ZooContent
{
    public const string FileName = "Content.json";
    private const string AssetBundlesKey = "AssetBundles";

    private readonly Dictionary<string, string> _documents = new Dictionary<string, string>();

    public ArchetypeDatabase Archetypes { get; private set; }
    public ZooDatabase Zoo { get; private set; }
    public IAPDocument IAP { get; private set; }
    public DailyRewards DailyRewards { get; private set; }
    public AnimalDocument Animals { get; private set; }
    public ZooMailOfficeDocument MailOffice { get; private set; }
    public Dictionary<LeaderboardRewards.LeaderboardType, LeaderboardRewards> LeaderboardRewards { get; private set; }
    public List<string> AssetBundles { get; private set; }

    /// <summary>
    /// Reads the content file; with no path, the one beside the assembly.
    /// </summary>
    public static ZooContent Load(string path = null)
    {
        path = path ?? Path.Combine(AppContext.BaseDirectory, FileName);
        JObject file = JObject.Parse(File.ReadAllText(path));
        ZooContent content = new ZooContent();
        foreach (KeyValuePair<string, JToken> entry in file)
        {
            if (entry.Key != AssetBundlesKey)
            {
                content._documents.Add(entry.Key, entry.Value.ToString(Formatting.None));
            }
        }
        content.AssetBundles = file[AssetBundlesKey].ToObject<List<string>>();
        content.Archetypes = content.Read<ArchetypeDatabase>("ArchetypeDB");
        content.Zoo = content.Read<ZooDatabase>("ZooDB");
        content.IAP = content.Read<IAPDocument>("IAP");
        content.DailyRewards = content.Read<DailyRewards>("DailyRewards");
        content.Animals = content.Read<AnimalDocument>("Animal");
        content.MailOffice = content.Read<ZooMailOfficeDocument>("ZooMailOffice");
        content.LeaderboardRewards = new Dictionary<LeaderboardRewards.LeaderboardType, LeaderboardRewards>
        {
            { Game.Docs.Shared.LeaderboardRewards.LeaderboardType.Exp, content.Read<LeaderboardRewards>("ExpLeaderboardRewards") },
            { Game.Docs.Shared.LeaderboardRewards.LeaderboardType.CoinsEarned, content.Read<LeaderboardRewards>("CoinsGeneratedLeaderboardRewards") },
            { Game.Docs.Shared.LeaderboardRewards.LeaderboardType.AnimalsReleased, content.Read<LeaderboardRewards>("AnimalsReleasedLeaderboardRewards") }
        };
        return content;
    }

    /// <summary>
    /// The document's JSON as stored, or null for a key the content does not hold.
    /// </summary>
    public string Document(string key)
    {
        string json;
        return _documents.TryGetValue(key, out json) ? json : null;
    }

    /// <summary>
    /// The document gzipped, as LoginResult carries the static documents.
    /// </summary>
    public string Zipped(string key)
    {
        return GZip.Zip(Document(key));
    }

    private T Read<T>(string key)
    {
        return JsonConvert.DeserializeObject<T>(Document(key), CommandProcessorZoo.GetSerializationSettings(new KnownTypesBinder()));
    }
}
