// Stand-in for the Unity engine: UnityEngine.Object with Unity's "destroyed equals null",
// deferred Destroy, FindObject(s)OfType and Instantiate (hierarchy clone with reference remapping).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string m_Name = "";
        internal bool m_Destroyed;
        internal bool m_PendingDestroy;
        internal bool m_IsAsset;
        // Set on a prefab's blank placeholder, a blank object filled into a field, and their clones and
        // children: see Transform.GetChild/Find.
        internal bool m_Placeholder;
        // Set on the root of a clone of a prefab's placeholder: see GameObject.GetComponentsInChildren.
        internal bool m_PrefabInstance;

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName() { return m_Name; }
        internal virtual void SetName(string value) { m_Name = value ?? ""; }

        internal static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object)) return false;
            return this == (Object)other;
        }

        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

        public override string ToString() { return m_Destroyed ? "null" : name + " (" + GetType().FullName + ")"; }

        // ---- destruction ----

        public static void Destroy(Object obj) { Engine.QueueDestroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { Engine.QueueDestroy(obj, t); }
        public static void DestroyObject(Object obj) { Engine.QueueDestroy(obj, 0f); }
        public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }
        /// <summary>
        /// Does nothing in this stub. Unity marks the object so it survives the next scene load.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        // ---- finding ----

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (Component c in Engine.LiveComponents())
                if (c is T t) return t;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> list = new List<T>();
            foreach (Component c in Engine.LiveComponents())
                if (c is T t) list.Add(t);
            return list.ToArray();
        }

        // ---- Instantiate ----

        public static Object Instantiate(Object original) { return Cloner.Clone(original, null, false, null, null); }
        public static Object Instantiate(Object original, Transform parent) { return Cloner.Clone(original, parent, false, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Clone(original, null, true, position, rotation); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, null, false, null, null); }
    }

    // The serialized-field rules shared by Instantiate and blank filling.
    internal static class Serialized
    {
        private static readonly Dictionary<Type, FieldInfo[]> s_Cache = new Dictionary<Type, FieldInfo[]>();
        internal static readonly Assembly EngineAssembly = typeof(Object).Assembly;

        // Public instance fields and non-public [SerializeField] ones, through the type hierarchy;
        // not [NonSerialized], static, readonly, const, delegates/events or non-List collections.
        internal static FieldInfo[] Fields(Type type)
        {
            lock (s_Cache)
            {
                FieldInfo[] result;
                if (s_Cache.TryGetValue(type, out result)) return result;
                List<FieldInfo> list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                        if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                        if (f.Name.Contains("<")) continue; // compiler-generated backing fields
                        if (!IsSerializableType(f.FieldType)) continue;
                        list.Add(f);
                    }
                }
                result = list.ToArray();
                s_Cache[type] = result;
                return result;
            }
        }

        private static bool IsSerializableType(Type t)
        {
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsPointer || t == typeof(object)) return false;
            if (t.IsInterface) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType)
                return t.GetGenericTypeDefinition() == typeof(List<>) && IsSerializableType(t.GetGenericArguments()[0]);
            if (typeof(IEnumerable).IsAssignableFrom(t) && t != typeof(string)) return false;
            return true;
        }

        internal static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }
    }

    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original is GameObject g ? g : (original as Component)?.gameObject;
            if (srcGo == null)
            {
                // A plain asset (Material, Sprite, ...): a shallow copy.
                Object copy = (Object)CloneShallow(original);
                copy.m_Destroyed = false; copy.m_PendingDestroy = false; copy.m_IsAsset = false;
                copy.name = original.name + "(Clone)";
                return copy;
            }

            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject root;
            root = CloneTree(srcGo, map);
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component sc && !(sc is Transform))
                    CopyFields(sc, (Component)pair.Value, map);
            root.name = srcGo.name + "(Clone)";
            root.m_PrefabInstance = srcGo.m_IsAsset && srcGo.m_Placeholder;

            Transform rt = root.transform;
            if (position.HasValue)
            {
                if (parent != null) rt.Reparent(parent, false);
                rt.position = position.Value;
                rt.rotation = rotation.Value;
            }
            else if (parent != null)
            {
                if (worldPositionStays)
                {
                    Vector3 p = srcGo.transform.position; Quaternion r = srcGo.transform.rotation;
                    rt.Reparent(parent, false);
                    rt.position = p; rt.rotation = r;
                }
                else rt.Reparent(parent, false);
            }
            if (rt.parent == null) Engine.AddRoot(root);
            Engine.Activate(root);

            if (original is GameObject) return root;
            return map[original];
        }

        private static object CloneShallow(object o)
        {
            MethodInfo mc = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
            return mc.Invoke(o, null);
        }

        private static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            GameObject dst = new GameObject(src.name, detached: true);
            dst.m_ActiveSelf = src.m_ActiveSelf;
            dst.m_Placeholder = src.m_Placeholder;
            dst.m_BlankGroup = src.m_BlankGroup;
            dst.layer = src.layer;
            map[src] = dst;
            Transform st = src.transform, dt = dst.transform;
            map[st] = dt;
            st.CopyTo(dt);
            foreach (Component c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component nc = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour b) ((Behaviour)nc).m_Enabled = b.m_Enabled;
                dst.AttachComponent(nc);
                map[c] = nc;
            }
            foreach (Transform child in st.m_Children)
            {
                if (child.gameObject.m_Destroyed) continue;
                GameObject cc = CloneTree(child.gameObject, map);
                cc.transform.AttachTo(dt);
            }
            return dst;
        }

        private static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Serialized.Fields(src.GetType()))
            {
                // The whole event field is skipped, so the clone keeps the event its own
                // construction made. Unity copies an event's persistent listeners, the ones set in
                // the Inspector, to the clone and leaves out only those added at runtime.
                if (typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType)) continue; // runtime listeners are not serialized
                f.SetValue(dst, CopyValue(f.GetValue(src), map));
            }
        }

        private static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            if (v == null) return null;
            if (v is Object o)
            {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            if (v is Array arr)
            {
                Array copy = Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map), i);
                return copy;
            }
            if (Serialized.IsList(v.GetType()))
            {
                IList src = (IList)v;
                IList copy = (IList)Activator.CreateInstance(v.GetType());
                foreach (object e in src) copy.Add(CopyValue(e, map));
                return copy;
            }
            // Any other value is shared with the original by reference, including an instance of a
            // plain class. Unity serializes [Serializable] classes by value, so each clone there
            // gets its own copy.
            return v;
        }
    }
}
