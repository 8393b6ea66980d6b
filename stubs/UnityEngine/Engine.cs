// Stand-in for the Unity engine: the player loop behind the API (live roots, lifecycle messages,
// deferred destruction, coroutines and Invoke). Driven by Host.Frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static int CreatingAssets;
        private static readonly List<GameObject> s_Roots = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<KeyValuePair<Object, float>> s_DestroyQueue = new List<KeyValuePair<Object, float>>();

        // ---- live roots ----

        internal static void AddRoot(GameObject go)
        {
            if (go.m_IsAsset || go.m_Destroyed || go.transform.m_Parent != null || s_Roots.Contains(go)) return;
            s_Roots.Add(go);
        }

        internal static void RemoveRoot(GameObject go) { s_Roots.Remove(go); }
        internal static int RootIndex(GameObject go) { return s_Roots.IndexOf(go); }
        internal static GameObject[] Roots() { return s_Roots.ToArray(); }

        // Active live objects, depth-first over the roots.
        internal static IEnumerable<GameObject> LiveObjects()
        {
            foreach (GameObject root in Roots())
                foreach (GameObject go in Walk(root))
                    yield return go;
        }

        internal static IEnumerable<GameObject> Walk(GameObject go)
        {
            if (go.m_Destroyed || !go.m_ActiveSelf) yield break;
            yield return go;
            foreach (Transform child in go.transform.m_Children.ToArray())
                foreach (GameObject g in Walk(child.gameObject))
                    yield return g;
        }

        internal static IEnumerable<Component> LiveComponents()
        {
            foreach (GameObject go in LiveObjects())
                foreach (Component c in go.m_Components.ToArray())
                    if (!c.m_Destroyed) yield return c;
        }

        internal static IEnumerable<MonoBehaviour> Behaviours() { return s_Behaviours.ToArray(); }

        // ---- activation ----

        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.m_Components.ToArray()) ActivateComponent(c);
            foreach (Transform child in go.transform.m_Children.ToArray())
                if (child.gameObject.m_ActiveSelf) Activate(child.gameObject);
        }

        internal static void ActivateComponent(Component c)
        {
            Behaviour b = c as Behaviour;
            if (b == null || c.m_Destroyed || !c.gameObject.activeInHierarchy) return;
            if (!b.m_Awoken)
            {
                b.m_Awoken = true;
                if (b is MonoBehaviour mb) { s_Behaviours.Add(mb); Messages.Send(mb, "Awake"); }
            }
            if (b.m_Enabled && !b.m_EnableCalled && !b.m_Destroyed && b.gameObject.activeInHierarchy) Enable(b);
        }

        internal static void Enable(Behaviour b)
        {
            if (b.m_EnableCalled) return;
            b.m_EnableCalled = true;
            if (b is MonoBehaviour mb) Messages.Send(mb, "OnEnable");
        }

        internal static void Disable(Behaviour b)
        {
            if (!b.m_EnableCalled) return;
            b.m_EnableCalled = false;
            if (b is MonoBehaviour mb) Messages.Send(mb, "OnDisable");
        }

        // Called once the object is no longer active in hierarchy: OnDisable down the tree, and
        // coroutines stop.
        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is Behaviour b) Disable(b);
                if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
                if (child.gameObject.m_ActiveSelf) Deactivate(child.gameObject);
        }

        // ---- destruction ----

        internal static void QueueDestroy(Object obj, float t)
        {
            if (Object.IsNull(obj)) return;
            if (t <= 0f)
            {
                if (obj.m_PendingDestroy) return;
                obj.m_PendingDestroy = true;
            }
            s_DestroyQueue.Add(new KeyValuePair<Object, float>(obj, t <= 0f ? float.NegativeInfinity : Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            if (obj is GameObject go)
            {
                Deactivate(go);
                DestroyTree(go);
                Transform t = go.transform;
                if (t.m_Parent != null) { t.m_Parent.m_Children.Remove(t); t.m_Parent = null; }
                else RemoveRoot(go);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                if (c.m_GameObject != null) c.m_GameObject.m_Components.Remove(c);
            }
            else obj.m_Destroyed = true;
        }

        // The transform stays alive through its object's and children's OnDestroy, as the engine
        // has it, so a child handed elsewhere there (a pooled part) leaves this tree.
        private static void DestroyTree(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray()) if (!(c is Transform)) DestroyComponent(c);
            foreach (Transform child in go.transform.m_Children.ToArray()) DestroyTree(child.gameObject);
            go.transform.m_Destroyed = true;
            go.m_Destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed) return;
            if (c is Behaviour b) Disable(b);
            if (c is MonoBehaviour mb)
            {
                Coroutines.StopAll(mb);
                Invokes.Cancel(mb);
                if (mb.m_Awoken) Messages.Send(mb, "OnDestroy");
            }
            c.m_Destroyed = true;
        }

        private static void ProcessDestroyQueue()
        {
            for (int guard = 0; guard < 16; guard++)
            {
                List<Object> due = new List<Object>();
                for (int i = s_DestroyQueue.Count - 1; i >= 0; i--)
                {
                    if (s_DestroyQueue[i].Value > Time.time) continue;
                    due.Insert(0, s_DestroyQueue[i].Key);
                    s_DestroyQueue.RemoveAt(i);
                }
                if (due.Count == 0) return;
                foreach (Object o in due) DestroyNow(o);
            }
        }

        // ---- the frame ----

        internal static void Frame(float deltaTime)
        {
            // Each frame here sends only Start, Update and LateUpdate; Unity's loop also sends
            // FixedUpdate and runs physics and rendering, none of which this stub does.
            Time.Advance(deltaTime);
            SceneManagement.SceneManager.CompletePending();
            RunStarts();
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (mb.m_Started && mb.isActiveAndEnabled) Messages.Send(mb, "Update");
            Invokes.Run();
            Coroutines.Run(false);
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (mb.m_Started && mb.isActiveAndEnabled) Messages.Send(mb, "LateUpdate");
            // With nothing rendered, WaitForEndOfFrame resumes right after the LateUpdate pass; in
            // Unity it resumes after the frame's cameras and GUI have rendered.
            Coroutines.Run(true);
            ProcessDestroyQueue();
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            Input.s_Pressed = false;
        }

        private static void RunStarts()
        {
            for (int pass = 0; pass < 8; pass++)
            {
                bool any = false;
                foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                {
                    if (mb.m_Started || !mb.isActiveAndEnabled) continue;
                    mb.m_Started = true;
                    any = true;
                    Messages.Send(mb, "Start");
                }
                if (!any) return;
            }
        }

        internal static void Reset()
        {
            foreach (GameObject root in Roots())
            {
                try { DestroyNow(root); } catch (Exception e) { Debug.LogException(e); }
            }
            s_Roots.Clear();
            s_Behaviours.Clear();
            s_DestroyQueue.Clear();
            Coroutines.Clear();
            Invokes.Clear();
        }
    }

    internal static class Coroutines
    {
        private static readonly List<Coroutine> s_All = new List<Coroutine>();
        private static int s_EndOfFrameStamp;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine(owner, routine);
            s_All.Add(co);
            Step(co);
            return co;
        }

        // Runs the coroutine until it yields something to wait for, or ends.
        private static void Step(Coroutine co)
        {
            while (!co.m_Done)
            {
                if (co.m_Stack.Count == 0) { Finish(co); return; }
                IEnumerator e = co.m_Stack.Peek();
                bool moved;
                try { moved = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); Finish(co); return; }
                if (co.m_Done) return; // stopped from inside
                if (!moved) { co.m_Stack.Pop(); continue; }
                object y = e.Current;
                if (y is IEnumerator nested) { co.m_Stack.Push(nested); continue; }
                co.m_Wait = y;
                co.m_Frame = Time.frameCount;
                co.m_EofStamp = s_EndOfFrameStamp;
                if (y is WaitForSeconds w) co.m_Until = Time.time + w.m_Seconds;
                return;
            }
        }

        private static void Finish(Coroutine co) { co.m_Done = true; s_All.Remove(co); }

        private static bool Ready(Coroutine co, bool endOfFrame)
        {
            object y = co.m_Wait;
            if (y is WaitForEndOfFrame) return endOfFrame && co.m_EofStamp < s_EndOfFrameStamp;
            if (endOfFrame) return false;
            if (Time.frameCount <= co.m_Frame) return false;
            if (y == null) return true;
            if (y is WaitForSeconds) return Time.time >= co.m_Until;
            if (y is CustomYieldInstruction c) return !c.keepWaiting;
            if (y is AsyncOperation op) return op.isDone;
            if (y is Coroutine other) return other.m_Done;
            return true;
        }

        internal static void Run(bool endOfFrame)
        {
            if (endOfFrame) s_EndOfFrameStamp++;
            foreach (Coroutine co in s_All.ToArray())
            {
                if (co.m_Done) continue;
                if (Object.IsNull(co.m_Owner) || co.m_Owner.gameObject == null || !co.m_Owner.gameObject.activeInHierarchy) { Finish(co); continue; }
                bool ready;
                try { ready = Ready(co, endOfFrame); }
                catch (Exception ex) { Debug.LogException(ex); Finish(co); continue; }
                if (ready) Step(co);
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in s_All.ToArray())
                if (ReferenceEquals(co.m_Owner, owner)) Finish(co);
        }

        internal static void Clear()
        {
            foreach (Coroutine co in s_All) co.m_Done = true;
            s_All.Clear();
            s_EndOfFrameStamp = 0;
        }
    }

    internal static class Invokes
    {
        private class Entry { public MonoBehaviour Owner; public string Name; public float Time; }
        private static readonly List<Entry> s_All = new List<Entry>();

        internal static void Add(MonoBehaviour owner, string name, float delay)
        {
            s_All.Add(new Entry { Owner = owner, Name = name, Time = UnityEngine.Time.time + Math.Max(0f, delay) });
        }

        internal static void Cancel(MonoBehaviour owner)
        {
            s_All.RemoveAll(e => ReferenceEquals(e.Owner, owner));
        }

        internal static void Run()
        {
            foreach (Entry e in s_All.ToArray())
            {
                if (!s_All.Contains(e)) continue;
                if (Object.IsNull(e.Owner)) { s_All.Remove(e); continue; }
                if (e.Time > UnityEngine.Time.time || !e.Owner.gameObject.activeInHierarchy) continue;
                s_All.Remove(e);
                if (Messages.Find(e.Owner.GetType(), e.Name, 0) == null)
                    Debug.LogError("Trying to Invoke method: " + e.Owner.GetType().Name + "." + e.Name + " couldn't be called.");
                else Messages.Send(e.Owner, e.Name);
            }
        }

        internal static void Clear() { s_All.Clear(); }
    }
}
