// Stand-in for the Unity engine: content made by the editor. Resources and AssetBundle hand out
// blank assets named after their path; an AssetBundleManifest lists the bundle names found in
// its bundle's text. Also Hash128, Caching and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    internal static class BlankAssets
    {
        // A blank, non-live asset of the asked type (a GameObject for prefabs and components).
        internal static Object Make(Type type, string path)
        {
            string name = Path.GetFileNameWithoutExtension(path ?? "");
            Engine.CreatingAssets++;
            try
            {
                if (type == null || type == typeof(Object) || type == typeof(GameObject)) return new GameObject(name, true) { m_Placeholder = true };
                if (typeof(Component).IsAssignableFrom(type))
                {
                    if (type.IsAbstract) return null;
                    GameObject go = new GameObject(name, true) { m_Placeholder = true };
                    return typeof(Transform).IsAssignableFrom(type) ? go.transform : go.AddComponent(type);
                }
                if (type == typeof(Texture)) type = typeof(Texture2D);
                if (type.IsAbstract || !typeof(Object).IsAssignableFrom(type)) return null;
                Object o = (Object)Activator.CreateInstance(type, true);
                o.name = name;
                o.m_IsAsset = true;
                return o;
            }
            finally { Engine.CreatingAssets--; }
        }
    }

    public static class Resources
    {
        /// <summary>
        /// Always gives a blank GameObject named after the path; Unity's Resources.Load returns
        /// null when nothing is stored at that path.
        /// </summary>
        public static Object Load(string path) { return BlankAssets.Make(typeof(GameObject), path); }
        public static T Load<T>(string path) where T : Object { return (T)BlankAssets.Make(typeof(T), path); }

        // The folder's content is unknown headless: nothing is found.
        public static Object[] LoadAll(string path, Type systemTypeInstance) { return new Object[0]; }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            // The request is already done when it is returned; in Unity a load request completes
            // on a later frame.
            return new ResourceRequest { m_Asset = BlankAssets.Make(typeof(T), path), m_IsDone = true };
        }
    }

    public sealed class AssetBundle : Object
    {
        private AssetBundle() { }

        private string m_Path;
        private byte[] m_Bytes;

        internal static AssetBundle FromBytes(string name, byte[] bytes) { return new AssetBundle { name = name, m_Bytes = bytes ?? new byte[0] }; }

        internal byte[] Bytes
        {
            get
            {
                if (m_Bytes == null) m_Bytes = m_Path != null && File.Exists(m_Path) ? File.ReadAllBytes(m_Path) : new byte[0];
                return m_Bytes;
            }
        }

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) { Debug.LogError("Unable to open archive file: " + path); return null; }
            return new AssetBundle { name = Path.GetFileName(path), m_Path = path };
        }

        private Object Load(Type type, string assetName)
        {
            if (type == typeof(AssetBundleManifest) || (assetName == "AssetBundleManifest" && (type == typeof(Object) || type == typeof(GameObject))))
                return new AssetBundleManifest(Bytes) { name = "AssetBundleManifest" };
            return BlankAssets.Make(type, assetName);
        }

        public Object LoadAsset(string name) { return Load(typeof(Object), name); }
        public T LoadAsset<T>(string name) where T : Object { return Load(typeof(T), name) as T; }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            Object o = Load(typeof(T), name);
            return new AssetBundleRequest { m_All = o == null ? new Object[0] : new[] { o }, m_IsDone = true };
        }

        // A sheet's placeholder holds SheetSlices blank slices, as many as any caller reads.
        private const int SheetSlices = 16;

        public T[] LoadAssetWithSubAssets<T>(string name) where T : Object
        {
            if (LoadAsset<T>(name) == null) return new T[0];
            T[] slices = new T[SheetSlices];
            for (int i = 0; i < slices.Length; i++) slices[i] = LoadAsset<T>(name + "_" + i);
            return slices;
        }

        public AssetBundleRequest LoadAssetWithSubAssetsAsync<T>(string name) where T : Object { return LoadAssetAsync<T>(name); }

        /// <summary>
        /// The body is empty in this stub; Unity unloads the bundle and, given true, also destroys
        /// the objects loaded from it.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { }
    }

    public sealed class AssetBundleManifest : Object
    {
        private readonly string[] m_Names;

        internal AssetBundleManifest(byte[] bytes)
        {
            List<string> names = new List<string>();
            foreach (string line in Encoding.UTF8.GetString(bytes ?? new byte[0]).Split('\n'))
            {
                string n = line.Trim();
                if (n.Length > 0) names.Add(n);
            }
            m_Names = names.ToArray();
        }

        public string[] GetAllAssetBundles() { return (string[])m_Names.Clone(); }

        /// <summary>
        /// Here the hash is the MD5 of the bundle name; Unity returns the hash the manifest records
        /// for that bundle.
        /// </summary>
        public Hash128 GetAssetBundleHash(string assetBundleName) { return Hash128.FromName(assetBundleName); }
    }

    public struct Hash128
    {
        private readonly uint m_U0, m_U1, m_U2, m_U3;

        private Hash128(uint u0, uint u1, uint u2, uint u3) { m_U0 = u0; m_U1 = u1; m_U2 = u2; m_U3 = u3; }

        internal static Hash128 FromName(string name)
        {
            byte[] h = MD5.HashData(Encoding.UTF8.GetBytes(name ?? ""));
            return new Hash128(BitConverter.ToUInt32(h, 0), BitConverter.ToUInt32(h, 4), BitConverter.ToUInt32(h, 8), BitConverter.ToUInt32(h, 12));
        }

        public override string ToString() { return string.Format("{0:x8}{1:x8}{2:x8}{3:x8}", m_U0, m_U1, m_U2, m_U3); }
        public override bool Equals(object o) { return o is Hash128 h && h.m_U0 == m_U0 && h.m_U1 == m_U1 && h.m_U2 == m_U2 && h.m_U3 == m_U3; }
        public override int GetHashCode() { return (int)(m_U0 ^ m_U1 ^ m_U2 ^ m_U3); }
    }

    public static class Caching
    {
        public static bool ready { get { return true; } }
        /// <summary>
        /// Always false here, whereas Unity checks its cache for that version.
        /// </summary>
        public static bool IsVersionCached(string url, Hash128 hash) { return false; }
    }

    public class TextAsset : Object
    {
        private byte[] m_Bytes = new byte[0];
        /// <summary>
        /// Always empty here; Unity returns the asset's content.
        /// </summary>
        public byte[] bytes { get { return m_Bytes; } }
    }
}
