// Stand-in for the Unity engine: GameObject, Component, Behaviour and MonoBehaviour
// (hierarchy, activation, component lookup, SendMessage, coroutines and Invoke).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        // One of the groups a prefab's blank parts sit in (see Host.NewChild).
        internal bool m_BlankGroup;
        private readonly Transform m_Transform;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false) { Engine.AddRoot(this); }

        internal GameObject(string name, bool detached)
        {
            this.name = name;
            m_IsAsset = Engine.CreatingAssets > 0;
            // Every object gets a RectTransform in this stub, even outside a canvas; in Unity only
            // UI objects carry one and all others have a plain Transform.
            m_Transform = new RectTransform();
            AttachComponent(m_Transform);
        }

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }
        public int layer { get; set; }
        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy { get { return !m_IsAsset && !m_Destroyed && ActiveChain; } }

        internal bool ActiveChain
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                    if (!t.gameObject.m_ActiveSelf) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            bool before = activeInHierarchy;
            m_ActiveSelf = value;
            bool after = activeInHierarchy;
            if (before == after) return;
            if (after) Engine.Activate(this); else Engine.Deactivate(this);
        }

        internal void AttachComponent(Component c)
        {
            c.m_GameObject = this;
            c.m_IsAsset = m_IsAsset;
            m_Components.Add(c);
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType) { return AddComponent(componentType, null); }

        // fill runs on the new component before it wakes, as a prefab's fields are read before.
        private Component AddComponent(Type componentType, Action<Component> fill)
        {
            if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
                throw new ArgumentException("Cannot add component of type " + componentType);
            if (typeof(Transform).IsAssignableFrom(componentType)) return m_Transform;
            // Only the first type of each RequireComponent is added in this stub; Unity also adds
            // the second and third types when the attribute names them.
            foreach (RequireComponent rc in componentType.GetCustomAttributes<RequireComponent>(true))
                if (rc.m_Type0 != null && !rc.m_Type0.IsAbstract && GetComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0);
            Component c = (Component)Activator.CreateInstance(componentType, true);
            AttachComponent(c);
            if (fill != null) fill(c);
            if (activeInHierarchy) Engine.ActivateComponent(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
                if (c is T t && !c.m_Destroyed) return t;
            return (T)(object)Placeholder(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
            return Placeholder(type);
        }

        // A prefab's placeholder carries whatever component its code asks it for, blank as the
        // prefab's art would be; any other object has only what was added to it. A blank group
        // between a part and its owner belongs to the owner: it answers with its owner's (a list
        // item's button looks its item up above it), unless the owner is a blank part itself,
        // whose groups a search down from its view would count twice.
        private Component Placeholder(Type type)
        {
            if (m_BlankGroup)
            {
                GameObject owner = this;
                while (owner.m_BlankGroup && owner.transform.parent != null) owner = owner.transform.parent.gameObject;
                Transform above = owner.transform.parent;
                return above != null && above.gameObject.m_BlankGroup ? null : owner.GetComponent(type);
            }
            if (!m_Placeholder || m_Destroyed || type.IsAbstract || type.IsInterface || !typeof(Component).IsAssignableFrom(type)) return null;
            return AddComponent(type, c => Host.FillBlankFields(c));
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in m_Components)
                if (c is T t && !c.m_Destroyed) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            T[] all = GetComponentsInChildren<T>(false);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }

        // A placeholder whose parts hold none of the engine's parts its code looks for (and sees)
        // carries one itself, as the prefab's art would (an animal's skinned mesh, say).
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            result.Clear();
            Collect(this, includeInactive, result);
            // Items of a list made from a prefab's placeholder carry what the list's code asks
            // them for: each item among the children grows one.
            if (result.Count > 0) return;
            foreach (Transform child in m_Transform.m_Children)
                if (child.gameObject.m_PrefabInstance && (includeInactive || child.gameObject.ActiveChain) && child.gameObject.GetComponent(typeof(T)) is T t)
                    result.Add(t);
            if (result.Count == 0 && typeof(T).Assembly == Serialized.EngineAssembly && (includeInactive || activeInHierarchy) && Placeholder(typeof(T)) is T grown) result.Add(grown);
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (go.m_Destroyed || (!includeInactive && !go.ActiveChain)) return;
            foreach (Component c in go.m_Components)
                if (c is T t && !c.m_Destroyed) list.Add(t);
            foreach (Transform child in go.m_Transform.m_Children)
                Collect(child.gameObject, includeInactive, list);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!t.gameObject.ActiveChain) continue;
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        // ---- messages ----

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in m_Components.ToArray())
            {
                if (c.m_Destroyed || !(c is MonoBehaviour mb)) continue;
                if (Messages.SendWithArgument(mb, methodName, value)) received = true;
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // ---- finding ----

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.IndexOf('/') >= 0)
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string first = slash < 0 ? path : path.Substring(0, slash);
                foreach (GameObject root in Engine.Roots())
                {
                    if (root.name != first || !root.activeInHierarchy) continue;
                    if (slash < 0) return root;
                    Transform t = root.transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                if (name.StartsWith("/")) return null;
            }
            foreach (GameObject go in Engine.LiveObjects())
                if (go.name == name) return go;
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject == null ? null : m_GameObject.transform; } }

        internal override string GetName() { return m_GameObject == null ? base.GetName() : m_GameObject.name; }
        internal override void SetName(string value) { if (m_GameObject == null) base.SetName(value); else m_GameObject.name = value; }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) { m_GameObject.GetComponentsInChildren<T>(includeInactive, result); }
        public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }

        public void SendMessage(string methodName) { m_GameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { m_GameObject.SendMessage(methodName, value); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { m_GameObject.SendMessage(methodName, value, options); }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        internal bool m_Awoken;
        internal bool m_EnableCalled;
        internal bool m_Started;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (m_GameObject == null || !m_GameObject.activeInHierarchy || !m_Awoken || m_Destroyed) return;
                if (value) Engine.Enable(this); else Engine.Disable(this);
            }
        }

        public bool isActiveAndEnabled { get { return m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy && !m_Destroyed; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException("routine");
            if (m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }


        public void Invoke(string methodName, float time) { Invokes.Add(this, methodName, time); }

        public static void print(object message) { Debug.Log(message); }
    }

    // Finds and calls messages by name (public or not, walking up the type hierarchy).
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string, int), MethodInfo> s_Cache = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo Find(Type type, string name, int paramCount)
        {
            var key = (type, name, paramCount);
            lock (s_Cache)
            {
                MethodInfo m;
                if (s_Cache.TryGetValue(key, out m)) return m;
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (mi.Name != name || mi.IsGenericMethodDefinition || mi.GetParameters().Length != paramCount) continue;
                        m = mi;
                        break;
                    }
                    if (m != null) break;
                }
                s_Cache[key] = m;
                return m;
            }
        }

        // Calls a parameterless message; exceptions are logged and swallowed, as Unity does.
        internal static void Send(MonoBehaviour b, string name)
        {
            MethodInfo m = Find(b.GetType(), name, 0);
            if (m != null) Call(b, m, null);
        }

        internal static void Send(MonoBehaviour b, string name, object arg)
        {
            MethodInfo m = Find(b.GetType(), name, 1);
            if (m != null) Call(b, m, new[] { arg });
        }

        internal static bool SendWithArgument(MonoBehaviour b, string name, object arg)
        {
            MethodInfo m = Find(b.GetType(), name, 1);
            if (m != null) { Call(b, m, new[] { arg }); return true; }
            m = Find(b.GetType(), name, 0);
            if (m != null) { Call(b, m, null); return true; }
            return false;
        }

        internal static object Call(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }
    }
}
