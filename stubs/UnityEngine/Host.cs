// Stand-in for the Unity engine, host side (not Unity API): what the Unity player itself would do.
// The program or a test drives frames, delivers taps, typed text and slides, reads a text dump in
// place of the renderer, pauses, resets between cases, and fills blank serialized fields.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static class Host
    {
        /// <summary>One frame: time advances; scene loads complete; pending Start; Update; Invokes
        /// and coroutines that are due; LateUpdate; end-of-frame coroutines and destruction.</summary>
        public static void Frame(float deltaTime = 1f / 30f) { Engine.Frame(deltaTime); }

        public static void Frames(int n) { for (int i = 0; i < n; i++) Engine.Frame(1f / 30f); }

        /// <summary>Delivers pointer down, up and click to the first (or <paramref name="nth"/>) active
        /// live object named <paramref name="name"/> (depth-first over the roots, as the dump lists
        /// them), bubbling to the first ancestor that handles each event as Unity's input module does,
        /// at the object's point on the main camera's screen. A name "a/b" is an object b with an
        /// ancestor a, and "name#N" the N-th such object. An object that handles neither is tapped
        /// through, as by a physics raycaster: the tap lands on the nearest box collider under that
        /// point that does. False when there is no such object.</summary>
        public static bool Tap(string name, int nth = 1)
        {
            GameObject go = Find(name, nth);
            if (go == null) return false;

            Vector3 p = Camera.main != null ? Camera.main.WorldToScreenPoint(go.transform.position) : go.transform.position;
            PointerEventData data = new PointerEventData(EventSystem.current) { position = new Vector2(p.x, p.y), pressPosition = new Vector2(p.x, p.y) };
            if (ExecuteEvents.GetEventHandler<IPointerDownHandler>(go) == null && ExecuteEvents.GetEventHandler<IPointerClickHandler>(go) == null && Camera.main != null)
            {
                foreach (RaycastHit hit in Physics.Hits(Camera.main.ScreenPointToRay(p), Mathf.Infinity, ~0))
                {
                    if (ExecuteEvents.GetEventHandler<IPointerClickHandler>(hit.collider.gameObject) == null) continue;
                    go = hit.collider.gameObject;
                    break;
                }
            }
            GameObject pressed = ExecuteEvents.GetEventHandler<IPointerDownHandler>(go);
            if (pressed != null) ExecuteEvents.Execute(pressed, data, ExecuteEvents.pointerDownHandler);
            else pressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
            data.pointerPress = pressed;
            if (pressed == null) return true;
            ExecuteEvents.Execute(pressed, data, ExecuteEvents.pointerUpHandler);
            if (ExecuteEvents.GetEventHandler<IPointerClickHandler>(go) == pressed)
                ExecuteEvents.Execute(pressed, data, ExecuteEvents.pointerClickHandler);
            return true;
        }

        /// <summary>Types <paramref name="text"/> into the input field of the first active live object
        /// named <paramref name="name"/> (as for Tap) and ends the edit, as the user's keyboard would: the field's
        /// text is set, the object, selected while typing, gets OnUpdateSelected, and its onEndEdit
        /// fires. False when there is no such enabled field.</summary>
        public static bool TypeText(string name, string text)
        {
            GameObject g = Find(name, 1);
            UI.InputField field = g != null ? g.GetComponent<UI.InputField>() : null;
            if (field == null || !field.isActiveAndEnabled) return false;
            field.text = text;
            ExecuteEvents.Execute(g, new BaseEventData(EventSystem.current), ExecuteEvents.updateSelectedHandler);
            field.onEndEdit.Invoke(field.text);
            return true;
        }

        /// <summary>Drags the slider of the first active live object named <paramref name="name"/> to
        /// <paramref name="value"/> (clamped to its range), as the user's finger would. False when there
        /// is no such enabled slider.</summary>
        public static bool Slide(string name, float value)
        {
            foreach (GameObject g in Engine.LiveObjects())
            {
                if (g.name != name) continue;
                UI.Slider slider = g.GetComponent<UI.Slider>();
                if (slider == null || !slider.isActiveAndEnabled) return false;
                slider.value = value;
                return true;
            }
            return false;
        }

        /// <summary>A finger pressed on the object named <paramref name="name"/> and dragged onto the
        /// place of the one named <paramref name="target"/> (names as in Tap), at their points on
        /// the main camera's screen: pointer down, begin drag and drag at the first, drag and end
        /// drag at the second, pointer up, bubbling as in Tap. False when either is missing.</summary>
        public static bool Drag(string name, string target)
        {
            GameObject go = Find(name, 1), to = Find(target, 1);
            if (go == null || to == null || Camera.main == null) return false;

            Vector3 a = Camera.main.WorldToScreenPoint(go.transform.position), b = Camera.main.WorldToScreenPoint(to.transform.position);
            PointerEventData data = new PointerEventData(EventSystem.current) { position = new Vector2(a.x, a.y), pressPosition = new Vector2(a.x, a.y) };
            GameObject pressed = ExecuteEvents.GetEventHandler<IPointerDownHandler>(go);
            if (pressed != null) ExecuteEvents.Execute(pressed, data, ExecuteEvents.pointerDownHandler);
            GameObject dragged = ExecuteEvents.GetEventHandler<IDragHandler>(go);
            if (dragged != null)
            {
                ExecuteEvents.Execute(dragged, data, ExecuteEvents.beginDragHandler);
                ExecuteEvents.Execute(dragged, data, ExecuteEvents.dragHandler);
                data.delta = new Vector2(b.x - a.x, b.y - a.y);
                data.position = new Vector2(b.x, b.y);
                ExecuteEvents.Execute(dragged, data, ExecuteEvents.dragHandler);
                ExecuteEvents.Execute(dragged, data, ExecuteEvents.endDragHandler);
            }
            if (pressed != null) ExecuteEvents.Execute(pressed, data, ExecuteEvents.pointerUpHandler);
            return true;
        }

        // The nth active live object named by a name, "a/b" or "name#N" (see Tap).
        private static GameObject Find(string name, int nth)
        {
            int hash = name.LastIndexOf('#');
            int counted;
            if (hash > 0 && int.TryParse(name.Substring(hash + 1), out counted)) { name = name.Substring(0, hash); nth = counted; }
            string[] path = name.Split('/');
            foreach (GameObject g in Engine.LiveObjects())
                if (g.name == path[path.Length - 1] && HasAncestors(g.transform, path) && --nth == 0) return g;
            return null;
        }

        private static bool HasAncestors(Transform t, string[] path)
        {
            for (int i = path.Length - 2; i >= 0; i--)
            {
                do t = t.parent; while (t != null && t.gameObject.name != path[i]);
                if (t == null) return false;
            }
            return true;
        }

        /// <summary>Holds the left mouse button down for the next frame over the object named
        /// <paramref name="name"/> (as in Tap), at the point where the main camera shows it. False
        /// when there is no such object or camera.</summary>
        public static bool Press(string name)
        {
            GameObject go = Find(name, 1);
            if (go == null || Camera.main == null) return false;
            Input.s_MousePosition = Camera.main.WorldToScreenPoint(go.transform.position);
            Input.s_Pressed = true;
            return true;
        }

        /// <summary>The active objects under <paramref name="root"/> (every live root when null), one
        /// per line, indented two spaces a level, with the text of a Text component (or else of an input
        /// field, or a slider's value) after the name; a prefab's blank groups are left out, their
        /// content shown at their level.</summary>
        public static string Dump(GameObject root = null)
        {
            StringBuilder sb = new StringBuilder();
            if (root != null) DumpObject(root, 0, sb);
            else foreach (GameObject r in Engine.Roots()) DumpObject(r, 0, sb);
            return sb.ToString();
        }

        private static void DumpObject(GameObject go, int depth, StringBuilder sb)
        {
            if (go.m_Destroyed || !go.m_ActiveSelf) return;
            if (go.m_BlankGroup)
            {
                foreach (Transform child in go.transform.m_Children.ToArray()) DumpObject(child.gameObject, depth, sb);
                return;
            }
            sb.Append(' ', depth * 2).Append(go.name);
            // Looked up without growing anything on a placeholder: the dump only reads.
            UI.Text[] text = go.GetComponents<UI.Text>();
            UI.InputField[] field = go.GetComponents<UI.InputField>();
            UI.Slider[] slider = go.GetComponents<UI.Slider>();
            if (text.Length > 0) sb.Append(": \"").Append(text[0].text).Append('"');
            else if (field.Length > 0) sb.Append(": \"").Append(field[0].text).Append('"');
            else if (slider.Length > 0) sb.Append(": ").Append(slider[0].value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            sb.Append('\n');
            foreach (Transform child in go.transform.m_Children.ToArray()) DumpObject(child.gameObject, depth + 1, sb);
        }

        /// <summary>Sends OnApplicationPause(paused) to every live, active and enabled behaviour.</summary>
        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour mb in Engine.Behaviours())
                if (mb.isActiveAndEnabled) Messages.Send(mb, "OnApplicationPause", paused);
        }

        /// <summary>Destroys every live object at once (OnDisable/OnDestroy run), clears scenes,
        /// Invokes and coroutines, resets Time, and drops the PlayerPrefs cache (it reloads from
        /// its file).</summary>
        public static void Reset()
        {
            Engine.Reset();
            SceneManagement.SceneManager.Clear();
            Time.Reset();
            PlayerPrefs.DropCache();
        }

        /// <summary>Fills the null serialized fields of <paramref name="component"/> with blank
        /// objects, as a scene or prefab would have: GameObject/Transform fields get a new child named
        /// after the field; concrete component fields a child carrying that component, itself filled
        /// (to depth 4, never the same type twice on one path); other engine objects a blank
        /// instance; arrays of the engine's values (colours, vectors) as many defaults as blank
        /// collections hold, other arrays and lists empty; strings "". Abstract and interface types
        /// stay null.</summary>
        public static void FillBlankFields(Component component, IList<Component> sceneComponents = null)
        {
            if (Object.IsNull(component)) return;
            HashSet<Type> path = new HashSet<Type> { component.GetType() };
            Fill(component, 0, path, sceneComponents);
        }

        private const int BlankCollectionCount = 10;

        // Blank collections whose scene holds another number of items than BlankCollectionCount,
        // by "view type.field": the stats screen's rows, one for each of an animal's four stats.
        private static readonly Dictionary<string, int> BlankCollectionCounts = new Dictionary<string, int>
        {
            { "Game.Screens.ScreenViewStats._FieldTexts", 4 },
            { "Game.Screens.ScreenViewStats._ValuesText", 4 },
        };

        private static void Fill(Component owner, int depth, HashSet<Type> path, IList<Component> sceneComponents)
        {
            foreach (FieldInfo f in Serialized.Fields(owner.GetType()))
            {
                if (f.DeclaringType.Assembly == Serialized.EngineAssembly && f.GetCustomAttribute<BlankFill>() == null) continue;
                // The editor sets no field it hides: the scene holds it empty.
                if (f.GetCustomAttribute<HideInInspector>() != null) continue;
                object current = f.GetValue(owner);
                Type t = f.FieldType;
                Type element = t.IsArray ? t.GetElementType() : Serialized.IsList(t) ? t.GetGenericArguments()[0] : null;
                if (element != null && typeof(Object).IsAssignableFrom(element))
                {
                    // An empty collection of engine objects holds the scene's own listed objects of
                    // that type, else BlankCollectionCount blanks (as many as the views' code reads
                    // by index); a fixed-size array a blank for each null element.
                    System.Collections.IList items = (System.Collections.IList)current;
                    if (items == null || items.Count == 0)
                    {
                        // The scene's own listed components of that type, else one blank.
                        List<Object> content = new List<Object>();
                        if (sceneComponents != null)
                            foreach (Component linked in sceneComponents)
                                if (linked != owner && !(linked is Transform) && element.IsInstanceOfType(linked)) content.Add(linked);
                        int count;
                        if (!BlankCollectionCounts.TryGetValue(owner.GetType().FullName + "." + f.Name, out count)) count = BlankCollectionCount;
                        for (int i = 0; content.Count == i && i < count; i++)
                        {
                            Object blank = Blank(owner, element, f.Name + i, depth, path, sceneComponents);
                            if (blank != null) content.Add(blank);
                        }
                        if (content.Count == 0) { if (items == null) f.SetValue(owner, t.IsArray ? Array.CreateInstance(element, 0) : Activator.CreateInstance(t)); continue; }
                        items = t.IsArray ? (System.Collections.IList)Array.CreateInstance(element, content.Count) : (System.Collections.IList)Activator.CreateInstance(t);
                        for (int i = 0; i < content.Count; i++)
                            if (t.IsArray) items[i] = content[i]; else items.Add(content[i]);
                        f.SetValue(owner, items);
                    }
                    for (int i = 0; i < items.Count; i++)
                        if (Object.IsNull(items[i] as Object)) items[i] = Blank(owner, element, f.Name + i, depth, path, sceneComponents);
                    continue;
                }
                if (current is Object o ? !Object.IsNull(o) : current != null) continue;
                object value = null;
                if (t == typeof(string)) value = "";
                // An array of the engine's colours or vectors holds as many as one of objects.
                else if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), t.GetElementType().IsValueType && t.GetElementType().Assembly == Serialized.EngineAssembly ? BlankCollectionCount : 0);
                else if (Serialized.IsList(t)) value = Activator.CreateInstance(t);
                else if (typeof(Object).IsAssignableFrom(t)) value = Blank(owner, t, f.Name, depth, path, sceneComponents);
                if (value != null) f.SetValue(owner, value);
            }
        }

        // A blank engine object of type t for a field of owner: the scene's object named after the
        // field (or its component of that type), else one of the scene's own listed components of
        // that type, else a new child or asset named after the field.
        private static Object Blank(Component owner, Type t, string name, int depth, HashSet<Type> path, IList<Component> sceneComponents)
        {
            if (sceneComponents != null && (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t)))
            {
                // A scene object named after the field is the one the field holds, with the
                // field's component on it.
                foreach (Component linked in sceneComponents)
                {
                    if (linked == owner || linked.gameObject.name != name) continue;
                    if (t == typeof(GameObject)) return linked.gameObject;
                    Component held = linked.gameObject.GetComponent(t);
                    if (held != null || t.IsAbstract) return held;
                    held = linked.gameObject.AddComponent(t);
                    Fill(held, depth + 1, path, null);
                    return held;
                }
            }
            // A field that holds a prefab holds a blank one outside the scene, as the editor has it.
            if (t == typeof(GameObject) && name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0) return BlankAssets.Make(t, name);
            if (t == typeof(GameObject)) return NewChild(owner, name, true);
            if (typeof(Transform).IsAssignableFrom(t)) return NewChild(owner, name, true).transform;
            if (typeof(Component).IsAssignableFrom(t))
            {
                if (sceneComponents != null)
                {
                    foreach (Component linked in sceneComponents)
                        if (linked != owner && t.IsInstanceOfType(linked)) return linked;
                }
                if (t.IsAbstract || depth + 1 > 4 || path.Contains(t)) return null;
                GameObject child = NewChild(owner, name, false);
                Component c = child.AddComponent(t);
                // A button or toggle comes with the Image it tints, a toggle with the one it shows
                // when on, as the editor makes them.
                UI.Selectable selectable = c as UI.Selectable;
                if (selectable != null) selectable.targetGraphic = child.AddComponent<UI.Image>();
                UI.Toggle toggle = c as UI.Toggle;
                if (toggle != null) toggle.graphic = NewChild(c, "Checkmark", true).AddComponent<UI.Image>();
                path.Add(t);
                foreach (Component added in child.GetComponents<Component>())
                    if (!(added is Transform)) Fill(added, depth + 1, path, null);
                path.Remove(t);
                child.SetActive(true);
                return c;
            }
            if (t == typeof(Texture)) t = typeof(Texture2D);
            if (t.IsAbstract || t == typeof(Object) || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
            Object blank = (Object)Activator.CreateInstance(t, true);
            blank.name = name;
            blank.m_IsAsset = true;
            return blank;
        }

        private static GameObject NewChild(Component owner, string name, bool active)
        {
            bool asset = owner.m_IsAsset;
            if (asset) Engine.CreatingAssets++;
            try
            {
                // A blank part of a scene or prefab sits two blank groups down, as its parts sit in
                // panels, so code that shows or hides a part's parent or grandparent leaves the
                // view or the prefab's root alone.
                Transform parent = owner.transform;
                for (int i = 0; i < 2; i++)
                {
                    GameObject group = new GameObject("GameObject", true) { m_Placeholder = true, m_BlankGroup = true };
                    group.transform.Reparent(parent, false);
                    parent = group.transform;
                }
                // A blank object stands for one whose content only the editor knows: like a
                // prefab's placeholder it holds the children and components its code asks for.
                GameObject go = new GameObject(name, true) { m_Placeholder = true };
                go.m_ActiveSelf = active;
                go.transform.Reparent(parent, false);
                if (active) Engine.Activate(go);
                return go;
            }
            finally { if (asset) Engine.CreatingAssets--; }
        }
    }
}
