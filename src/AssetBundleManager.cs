/*
 * Keeps a registry of named asset bundles and downloads them through Unity's cache, one request at
 * a time. Each registry entry holds a download URL, a version hash and, once present, the loaded
 * bundle. Callers register bundles with AddAssetBundle and queue them with it or with the Download
 * methods; each queued name goes into _downloads with no request yet. Update must be called every
 * frame: it advances asynchronous asset loads, then calls CheckDownloadAssetBundle, which starts
 * the next queued request when none is running and stores finished bundles into their registry
 * entries. Asset loads read only from bundles already stored in the registry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Framework.IO;
using Framework.Utils.Patterns;
using UnityEngine;

public class AssetBundleManager : Singleton<AssetBundleManager>
{
    /// <summary>
    /// Raised by CheckAllAssetBundleInCache when it finds a bundle whose version is not cached.
    /// </summary>
    public Action onDownloadBundles;
    /// <summary>
    /// Registry keyed by bundle name, created in Awake; entries survive unloading and are dropped
    /// only by RemoveAssetBundle.
    /// </summary>
    private Dictionary<string, AssetBundleRef> _assetsBundlesRef;
    /// <summary>
    /// Asynchronous asset loads started by LoadAssetAsync or LoadAllAssetAsync, stepped and pruned
    /// in Update.
    /// </summary>
    private List<AssetBundleAsync> _backgroundLoads;

    /// <summary>
    /// Download queue in request order: a null value means queued but not started, and a non-null
    /// value is the running or finished request. Entries leave the queue when they finish or report
    /// an error.
    /// </summary>
    private List<KeyValuePair<string, WWW>> _downloads = new List<KeyValuePair<string, WWW>>();

    public int DownloadCount
    {
        // Counts queued entries as well as started, unfinished ones.
        get { return GetActiveDownloads(true); }
    }

    public float DownloadProgress
    {
        get
        {
            // When something is queued or running, the result is the progress of the first
            // started, unfinished request in queue order, lowered by 1.01 for each errored entry
            // met before it. Queued entries with no request add nothing.
            if (DownloadCount == 0)
            {
                return 0;
            }
            else
            {
                float p = 0;
                for (int i = 0; i < _downloads.Count; ++i)
                {
                    if (_downloads[i].Value != null)
                    {
                        if (string.IsNullOrEmpty(_downloads[i].Value.error))
                        {
                            if (!_downloads[i].Value.isDone)
                            {
                                p += _downloads[i].Value.progress;
                                break;
                            }
                        }
                        else
                            p -= 1.01f;
                    }
                }
                return p;
            }
        }
    }

    public float DownloadProgressBundles
    {
        get
        {
            // Each registered bundle gets an equal share of the bar. Example: 4 bundles with 2
            // entries still queued or running give (4 - 2) * 0.25 = 0.5, plus a current progress
            // of 0.4 * 0.25 = 0.1, for 0.6; the sum is clamped to the range 0 to 1.
            float barWidth = 1.0f/ (_assetsBundlesRef.Count);

            float val = ((_assetsBundlesRef.Count - GetActiveDownloads(true)) * barWidth);

            val += (DownloadProgress * barWidth);
            return Math.Max(0, Math.Min(1, val));
        }
    }

    public bool AllAssetBundleLoaded
    {
        get
        {
            // True for an empty registry; otherwise every entry must hold a loaded bundle.
            return _assetsBundlesRef.Values.All(r => (r != null) && (r.AssetBundle != null));
        }
    }

    /// <summary>
    /// Registry entry holding the URL and hash passed to LoadFromCacheOrDownload, plus the bundle
    /// once its download completes.
    /// </summary>
    class AssetBundleRef
    {
        public AssetBundle AssetBundle;
        public Hash128 Hash;
        public string Url;

        public AssetBundleRef(string url, Hash128 hash)
        {
            Url = url;
            Hash = hash;
        }
    }

    public override void Awake()
    {
        base.Awake();
        _assetsBundlesRef = new Dictionary<string, AssetBundleRef>();
        _backgroundLoads = new List<AssetBundleAsync>();
    }

    public  void Update()
    {

        int find = 0;
        // Runs once per item present at the start. find advances only past unfinished items,
        // because RemoveAt shifts the next item into the current index.
        for (int j = _backgroundLoads.Count; j > 0; j--)
        {
            AssetBundleAsync item = _backgroundLoads[find];

            item.Update();
            if (item.Finished)
            {
                // remove it
                _backgroundLoads.RemoveAt(find);
            }
            else
            {
                // check the next one 
                find++;
            }
        }

        // Downloads are advanced after asset loads, once per frame.
        CheckDownloadAssetBundle();
    }

    public bool HasAssetBundle(string assetBundleName)
    {
        AssetBundleRef abRef;
        if(_assetsBundlesRef.TryGetValue(assetBundleName, out abRef))
        {
            return abRef.AssetBundle != null;
        }
        return false;
    }

    public AssetBundle GetAssetBundle(string assetBundleName)
    {
        AssetBundleRef abRef;
        if (_assetsBundlesRef.TryGetValue(assetBundleName, out abRef))
        {
            return abRef.AssetBundle;
        }
        return null;
    }

    /// <summary>
    /// A name that is already registered keeps its original URL and hash, and only the download
    /// request is considered. A download is queued only when the bundle is not already loaded.
    /// </summary>
    public void AddAssetBundle(string assetBundleName, string url, Hash128 hash, bool download)
    {
        if (!_assetsBundlesRef.ContainsKey(assetBundleName))
        {
            var abRef = new AssetBundleRef(url, hash);
            _assetsBundlesRef.Add(assetBundleName, abRef);
        }

        if (download && _assetsBundlesRef[assetBundleName].AssetBundle == null)
        {
            _downloads.Add(new KeyValuePair<string, WWW>(assetBundleName, null));
        }
    }

    /// <summary>
    /// Asks Unity's cache whether this exact URL and hash version is stored, whether or not the
    /// bundle is loaded in memory.
    /// </summary>
    public bool CheckAssetBundleInCache(string assetBundleName)
    {
        AssetBundleRef abRef;
        if(_assetsBundlesRef.TryGetValue(assetBundleName, out abRef))
        {
            return Caching.IsVersionCached(abRef.Url, abRef.Hash);
        }
        return false;
    }

    public bool CheckAllAssetBundleInCache()
    {
        // Stops at the first uncached bundle and raises onDownloadBundles once before returning
        // false; an empty registry returns true.
        foreach (KeyValuePair<string, AssetBundleRef> pair in _assetsBundlesRef)
        {
            if (!Caching.IsVersionCached(pair.Value.Url, pair.Value.Hash))
            {
                if (onDownloadBundles != null)
                {
                    onDownloadBundles();
                }
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Returns true only when the name is registered and its bundle is not loaded, in which case
    /// the name is queued. The download itself starts later, in Update.
    /// </summary>
    public bool DownloadAssetBundle(string assetBundleName)
    {
     
        AssetBundleRef abRef;
        if (_assetsBundlesRef.TryGetValue(assetBundleName, out abRef))
        {
            if (abRef.AssetBundle == null)
            {
                _downloads.Add(new KeyValuePair<string, WWW>(assetBundleName, null));
                return true;
            }
        }
        return false;
    }


    public void DownloadAllAssetBundle()
    {
       

        foreach (KeyValuePair<string, AssetBundleRef> pair in _assetsBundlesRef)
        {
            if (pair.Value.AssetBundle == null)
            {
                _downloads.Add(new KeyValuePair<string, WWW>(pair.Key, null));
            }
        }
    }

    /// <summary>
    /// Unloads the bundle but keeps its registry entry, so it can be queued again under the same
    /// URL and hash.
    /// </summary>
    public void UnloadAssetBundle(string assetBundleName, bool allObjects)
    {
        AssetBundleRef abRef;
        if(_assetsBundlesRef.TryGetValue(assetBundleName, out abRef))
        {
            if (abRef.AssetBundle != null)
                abRef.AssetBundle.Unload(allObjects);
            abRef.AssetBundle = null;
        }
    }

    /// <summary>
    /// Like UnloadAssetBundle, but also drops the registry entry.
    /// </summary>
    public void RemoveAssetBundle(string assetBundleName, bool unloadAllObjects)
    {
        AssetBundleRef abRef;
        if (_assetsBundlesRef.TryGetValue(assetBundleName, out abRef))
        {
            if (abRef.AssetBundle != null)
                abRef.AssetBundle.Unload(unloadAllObjects);
            abRef.AssetBundle = null;
            _assetsBundlesRef.Remove(assetBundleName);
        }
    }

    /// <summary>
    /// Returns null for an empty name, or when the bundle is not registered or not loaded. The
    /// lookup goes through the singleton Instance rather than this object.
    /// </summary>
    public T LoadAsset<T>(string assetBundleName, string assetName) where T : UnityEngine.Object
    {
        if (string.IsNullOrEmpty(assetBundleName) || string.IsNullOrEmpty(assetName))
            return null;

        AssetBundle ab = Singleton<AssetBundleManager>.Instance.GetAssetBundle(assetBundleName);
        if (ab != null)
        {
            return ab.LoadAsset<T>(assetName);
        }
        return  null;
    }

    /// <summary>
    /// The returned handle is also kept in _backgroundLoads, so Update keeps calling its Update
    /// until it reports Finished; param is passed to it unchanged. Returns null under the same
    /// conditions as LoadAsset.
    /// </summary>
    public AssetBundleAsync LoadAssetAsync<T>(string assetBundleName, string assetName, object param) where T : UnityEngine.Object
    {
        if (string.IsNullOrEmpty(assetBundleName) || string.IsNullOrEmpty(assetName))
            return null;

        AssetBundle ab = Singleton<AssetBundleManager>.Instance.GetAssetBundle(assetBundleName);
        if (ab != null)
        {
            AssetBundleRequest abr = ab.LoadAssetAsync<T>(assetName);
            AssetBundleAsync ret = new AssetBundleAsync(abr, param);
            _backgroundLoads.Add(ret);
            return ret;
        }
        return null;
    }

    /// <summary>
    /// Loads the named asset together with its sub-assets.
    /// </summary>
    public T[] LoadAllAsset<T>(string assetBundleName, string assetName) where T : UnityEngine.Object
    {
        if (string.IsNullOrEmpty(assetBundleName) || string.IsNullOrEmpty(assetName))
            return null;

        AssetBundle ab = Singleton<AssetBundleManager>.Instance.GetAssetBundle(assetBundleName);
        if (ab != null)
        {
            return ab.LoadAssetWithSubAssets<T>(assetName);
        }
        return null;
    }

    public AssetBundleAsync LoadAllAssetAsync<T>(string assetBundleName, string assetName, object param) where T : UnityEngine.Object
    {
        if (string.IsNullOrEmpty(assetBundleName) || string.IsNullOrEmpty(assetName))
            return null;

        AssetBundle ab = Singleton<AssetBundleManager>.Instance.GetAssetBundle(assetBundleName);
        if (ab != null)
        {
            AssetBundleRequest abr = ab.LoadAssetWithSubAssetsAsync<T>(assetName);
            AssetBundleAsync ret = new AssetBundleAsync(abr, param);
            _backgroundLoads.Add(ret);
            return ret;
        }
        return null;
    }

    /// <summary>
    /// With pendingToStart true, queued entries count along with started ones that are not done;
    /// with false, only the started ones count. &amp;&amp; binds tighter than ||.
    /// </summary>
    private int GetActiveDownloads(bool pendingToStart)
    {
        int active = 0;
        for (int i = 0; i < _downloads.Count; i++)
        {
            if (_downloads[i].Value == null && pendingToStart || (_downloads[i].Value != null && _downloads[i].Value.isDone == false))
            {
                active++;
            }
        }
        return active;
    }


    private void CheckDownloadAssetBundle()
    {
        int activeDownloads = 0;

        // Only one request runs at a time: a new request starts only when no started entry is
        // still in progress, and then only the first queued entry is started.
        if (_downloads.Count > 0)
        {
            for (int i = 0; i < _downloads.Count; ++i)
            {
                if (_downloads[i].Value != null)
                {
                    if (_downloads[i].Value.isDone == false)
                    {
                        activeDownloads++;
                    }
                }
            }

            if (activeDownloads == 0)
            {
                // find one null  
                for (int i = 0; i < _downloads.Count; ++i)
                {
                    if (_downloads[i].Value == null)
                    {
                        // starts it  
                       
                        WWW www = WWW.LoadFromCacheOrDownload(_assetsBundlesRef[_downloads[i].Key].Url, _assetsBundlesRef[_downloads[i].Key].Hash);
                   
                        // KeyValuePair is immutable, so the entry is replaced in place and keeps
                        // its position in the queue.
                        _downloads[i] = new KeyValuePair<string, WWW>(_downloads[i].Key, www);
                        
                        break;
                    }
                }
            }
        }

        // Walks backwards so that RemoveAt does not skip the entry after a removed one.
        for (int i = (_downloads.Count - 1); i >= 0; --i)
        {
            KeyValuePair<string, WWW> pair = _downloads[i];
            if (pair.Value != null)
            {
                // An errored entry is dropped without storing anything, so its registry entry
                // stays unloaded and can be queued again.
                if (!string.IsNullOrEmpty(pair.Value.error))
                {
                    // remove on error  
                    _downloads.RemoveAt(i);
                }
                else if (pair.Value.isDone)
                {
                    AssetBundleRef abRef = _assetsBundlesRef[pair.Key];
                    // The finished request's bundle becomes the registry's loaded bundle.
                    abRef.AssetBundle = pair.Value.assetBundle;

                    _downloads.RemoveAt(i);
                }
            }
        }
    }
}
