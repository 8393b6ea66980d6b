using System.Collections.Generic;
using System.IO;
using Framework.Utils.Patterns;
using Newtonsoft.Json;

/// <summary>
/// Which server and storage the app talks to. The environments are read from
/// ApplicationVersion.json beside the game's assembly; DevMode is the kind of build and
/// ReleaseMode the environment in use, which the server may switch to Testing.
/// </summary>
public class ApplicationVersion : Singleton<ApplicationVersion>
{
    public enum EnvironmentType
    {
        Publishing,
        Testing
    }

    /// <summary>
    /// One server environment: where commands go, where asset bundles are stored, and the data
    /// and server versions the client expects there.
    /// </summary>
    public class Environment
    {
        public string ApplicationURL;
        public string StorageURL;
        public int DataVersion;
        public int ServerVersion;
    }

    private class Settings
    {
        public EnvironmentType DevMode;
        public EnvironmentType ReleaseMode;
        public string ManifestName;
        public Dictionary<EnvironmentType, Environment> Environments;
    }

    private const string SettingsFile = "ApplicationVersion.json";

    private Settings _settings;

    public EnvironmentType DevMode
    {
        get { return Load().DevMode; }
    }

    public EnvironmentType ReleaseMode
    {
        get { return Load().ReleaseMode; }
        set { Load().ReleaseMode = value; }
    }

    /// <summary>
    /// Name of the manifest bundle inside the asset bundle folder.
    /// </summary>
    public string ManifestName
    {
        get { return Load().ManifestName; }
    }

    public Environment GetEnvironment()
    {
        return Load().Environments[ReleaseMode];
    }

    /// <summary>
    /// The storage folder's URL, ending in a slash.
    /// </summary>
    public string GetStorageURL(string folder)
    {
        return GetEnvironment().StorageURL + folder + "/";
    }

    private Settings Load()
    {
        if (_settings == null)
        {
            string path = Path.Combine(System.AppContext.BaseDirectory, SettingsFile);
            _settings = JsonConvert.DeserializeObject<Settings>(File.ReadAllText(path));
        }
        return _settings;
    }
}
