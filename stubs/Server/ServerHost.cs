// Stand-in for the game's server: a small HTTP listener on 127.0.0.1. Each POST body is a command
// for the dispatcher, answered with its JSON; GET under the storage's AssetBundles/ folder serves
// the asset-bundle manifest (one bundle name a line) and blank bundles.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

public class ServerHost
{
    private const string SettingsFile = "ApplicationVersion.json";
    private const string StorageFolder = "AssetBundles/";

    private class Environment
    {
        public string ApplicationURL { get; set; }
        public string StorageURL { get; set; }
        public int ServerVersion { get; set; }
    }

    private class Settings
    {
        public string ManifestName { get; set; }
        public Dictionary<string, Environment> Environments { get; set; }
    }

    private static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(100);

    private readonly object _lock = new object();
    private long _lastActivity;
    private HttpListener _listener;
    private ZooServer _server;
    private ZooContent _content;
    private string _storagePath;
    private string _manifestName;

    /// <summary>
    /// Where commands are posted, once started.
    /// </summary>
    public string URL { get; private set; }

    /// <summary>
    /// The dispatcher and its store, for a caller in the same process to look into.
    /// </summary>
    public ZooServer Server
    {
        get { return _server; }
    }

    /// <summary>
    /// Held while a command is worked on the dispatcher's store.
    /// </summary>
    public object Sync
    {
        get { return _lock; }
    }

    /// <summary>
    /// Runs read on the dispatcher and its store while no command is being worked on them.
    /// </summary>
    public T Read<T>(Func<ZooServer, T> read)
    {
        lock (_lock)
        {
            return read(_server);
        }
    }

    /// <summary>
    /// Listens on the Testing environment's ApplicationURL of the settings file beside the
    /// assembly.
    /// </summary>
    public void Start()
    {
        Start(ReadSettings().Environments["Testing"].ApplicationURL);
    }

    public void Start(int port)
    {
        Start("http://127.0.0.1:" + port + "/");
    }

    public void Start(string url)
    {
        Settings settings = ReadSettings();
        Environment testing = settings.Environments["Testing"];
        // Started again after a stop, it keeps its players, as a server that was out of reach.
        _content = _content ?? ZooContent.Load();
        _server = _server ?? new ZooServer(_content, testing.ServerVersion);
        _manifestName = settings.ManifestName;
        // The storage keeps its folder from the settings, on this listener.
        _storagePath = new Uri(testing.StorageURL).AbsolutePath + StorageFolder;
        URL = url.EndsWith("/") ? url : url + "/";
        _listener = new HttpListener();
        _listener.Prefixes.Add(URL);
        _listener.Start();
        Task.Run(Listen);
    }

    public void Stop()
    {
        if (_listener != null)
        {
            // A client that is going away may still have a message on its way, and closing under
            // it would answer it empty: the listener closes once nothing has come for a moment.
            Interlocked.Exchange(ref _lastActivity, DateTime.UtcNow.Ticks);
            SpinWait.SpinUntil(() => DateTime.UtcNow.Ticks - Interlocked.Read(ref _lastActivity) > Quiet.Ticks, TimeSpan.FromSeconds(1));
            _listener.Close();
            _listener = null;
        }
    }

    private static Settings ReadSettings()
    {
        return JsonConvert.DeserializeObject<Settings>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, SettingsFile)));
    }

    private async Task Listen()
    {
        HttpListener listener = _listener;
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception)
            {
                // Stop closes the listener under a pending wait.
                return;
            }
            Interlocked.Exchange(ref _lastActivity, DateTime.UtcNow.Ticks);
            Answer(context);
            Interlocked.Exchange(ref _lastActivity, DateTime.UtcNow.Ticks);
        }
    }

    private void Answer(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        HttpListenerResponse response = context.Response;
        string path = request.Url.AbsolutePath;
        byte[] body = null;
        if (request.HttpMethod == "POST" && path == new Uri(URL).AbsolutePath)
        {
            string json;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                json = reader.ReadToEnd();
            }
            bool decodingError;
            lock (_lock)
            {
                body = Encoding.UTF8.GetBytes(_server.Process(json, out decodingError));
            }
            response.ContentType = "application/json";
        }
        else if (request.HttpMethod == "GET" && path.StartsWith(_storagePath))
        {
            string name = path.Substring(_storagePath.Length);
            body = name == _manifestName ? Encoding.UTF8.GetBytes(string.Join("\n", _content.AssetBundles) + "\n")
                 : _content.AssetBundles.Contains(name) ? new byte[0] : null;
            response.ContentType = name == _manifestName ? "text/plain" : "application/octet-stream";
        }
        response.StatusCode = body == null ? 404 : 200;
        body = body ?? new byte[0];
        response.ContentLength64 = body.Length;
        response.OutputStream.Write(body, 0, body.Length);
        response.Close();
    }
}
