using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Framework.Utils.Patterns;
using Framework.Containers;
using Debug = UnityEngine.Debug;

namespace Framework.Utils {

    /// <summary>
    /// Static helpers over the scene hierarchy; every recursive search is depth-first and checks a
    /// node before its children, in child index order.
    /// </summary>
    public static class Scene {

        /// <summary>
        /// Find recursively the root gameobject
        /// </summary>
        /// <param name="gameObject">Current gameobject</param>
        /// <param name="target">Root gameobject item to find</param>
        /// <returns>Gameobject found</returns>
        public static GameObject SearchForGameObjectByChild(GameObject gameObject, GameObject target) {

            // Walks upward through the parents, so this returns target only when target is
            // gameObject itself or one of its ancestors; otherwise null once the root is passed.
            if (gameObject == target) {
                return gameObject;
            }

            if (gameObject.transform.parent != null) {
                return SearchForGameObjectByChild(gameObject.transform.parent.gameObject, target);
            }

            return null;
        }

        /// <summary>
        /// Find recursively child transform item
        /// </summary>
        /// <param name="current">Current gameobject</param>
        /// <param name="name">Child item to find</param>
        /// <returns>Child item found</returns>
        public static Transform SearchForChildByTransform(Transform current, string name) {

            // The starting transform is tested first. With duplicate names, the first match in
            // depth-first order wins, not the shallowest one.
            if (current.name == name) {
                return current;
            }

            int numChilds = current.childCount;
            for (int i = 0; i < numChilds; i++) {
                Transform correctChild = SearchForChildByTransform(current.GetChild(i), name);
                if (correctChild != null) {
                    return correctChild;
                }
            }

            return null;
        }

        /// <summary>
        /// Find recursively child item
        /// </summary>
        /// <param name="current">Current gameobject</param>
        /// <param name="name">Child item to find</param>
        /// <returns>Child item found</returns>
        public static GameObject SearchForChildByGameObject(GameObject current, string name) {

            // Null when no transform in the subtree has that name.
            Transform child = SearchForChildByTransform(current.transform, name);
            if (child != null) {
                return child.gameObject;
            }

            return null;
        }

        /// <summary>
        /// Find recursively a component of an object
        /// </summary>
        /// <typeparam name="T">Component to find</typeparam>
        /// <param name="current">Object to check</param>
        /// <returns>Component on object (including childs)</returns>
        public static T SearchForComponentByGameObject<T>(this GameObject current) where T : Component {
            // The first hit in depth-first order is returned, so a component deep in child 0's
            // branch beats one directly on child 1.
            T component = current.GetComponent<T>();
            if (component != null) {
                return component;
            }

            for (int i = 0; i < current.transform.childCount; i++) {
                component = SearchForComponentByGameObject<T>(current.transform.GetChild(i).gameObject);
                if (component != null) {
                    return component;
                }
            }

            return null;
        }

        /// <summary>
        /// Search all components by gameobject
        /// </summary>
        /// <typeparam name="T">Component to find</typeparam>
        /// <param name="current">Gameobject</param>
        /// <param name="listOut">List of components found</param>
        public static void SearchForComponentsByGameObject<T>(GameObject current, ref List<T> listOut) where T : Component {
            // Appends without clearing listOut, so repeated calls accumulate. Each parent's
            // component is added before its children's.
            T component = current.GetComponent<T>();
            if (component != null) {
                listOut.Add(component);
            }

            for (int i = 0; i < current.transform.childCount; i++) {
                SearchForComponentsByGameObject<T>(current.transform.GetChild(i).gameObject, ref listOut);
            }
        }

        /// <summary>
        /// Search all gameobject childrens
        /// </summary>
        /// <param name="current">gameobject to search</param>
        /// <param name="listOut">List of all childrens</param>
        public static void GetAllGameObjectsBelow(GameObject current, ref List<GameObject> listOut) {
            // current itself is not added; each child is added before its own descendants.
            for (int i = 0; i < current.transform.childCount; i++) {
                listOut.Add(current.transform.GetChild(i).gameObject);
                GetAllGameObjectsBelow(current.transform.GetChild(i).gameObject, ref listOut);
            }
        }
        /// <summary>
        /// Add element to an existing list
        /// </summary>
        /// <param name="list">Existing list to add the element</param>
        public static void DoAddItemToList(IList list) {
            // GetElementType is non-null only for arrays; for a List<T> it is null, so that case
            // is handled through the first generic argument.
            Type elementType = list.GetType().GetElementType();
            // string has no parameterless constructor, so it gets string.Empty instead of
            // Activator.CreateInstance.
            if (elementType == typeof(string) || (elementType == null && list.GetType().GetGenericArguments().FirstOrDefault() == typeof(string))) {
                list.Add(string.Empty);
            } else if (elementType == null || elementType.GetConstructor(Type.EmptyTypes) != null) {
                if (list.GetType().GetGenericArguments()[0] != null) {
                    list.Add(Activator.CreateInstance(list.GetType().GetGenericArguments()[0]));
                } else if (elementType != null) {
                    list.Add(Activator.CreateInstance(elementType));
                }
            }
        }

        /// <summary>
        /// Resize a combo/dialog list 
        /// </summary>
        /// <param name="gridObj">Dialog/Combo object</param>
        /// <param name="itemCounter">Number of items</param>
        public static void ResizeGridItems(this GameObject gridObj, int itemCounter) {
            if (gridObj == null) {
                return;
            }
            List<GameObject> items = new List<GameObject>();
            for (int i = 0; i < gridObj.transform.childCount; i++) {
                items.Add(gridObj.transform.GetChild(i).gameObject);
            }

            // no pattern, ignore grid....
            if (items.Count == 0) {
                return;
            }

            // show the prefab
            items[0].SetActive(true);

            // remove extra items if needed
            while (items.Count > itemCounter) {
                // Child 0 is the template for every clone, so it is never destroyed; with
                // itemCounter 0 or below it is hidden instead. Example: 5 children and itemCounter
                // 2 removes indices 4, 3 and 2.
                if (items.Count == 1) {
                    items[0].SetActive(false);
                    break;
                }
                // Destroy is deferred to the end of the frame and is meant for play mode; outside
                // play mode the object has to go at once.
                if (Application.isPlaying) {
                    UnityEngine.Object.Destroy(items[items.Count - 1]);
                }
                else {
                    UnityEngine.Object.DestroyImmediate(items[items.Count - 1]);
                }
                items.RemoveAt(items.Count - 1);
            }

            // create items if needed
            while (items.Count < itemCounter) {
                // Clones child 0 after it was activated above, so new items start active. Example:
                // 1 child and itemCounter 4 adds 3 clones.
                GameObject item = UnityEngine.Object.Instantiate(items[0]);
                // worldPositionStays false keeps the template's local layout under the grid
                // instead of its world position.
                item.transform.SetParent(gridObj.transform, false);
                items.Add(item);
            }
        }

        /// <summary>
        /// Resize a combo/dialog list 
        /// </summary>
        /// <param name="gridObj">Dialog/Combo object</param>
        /// <param name="itemCounter">Number of items</param>
        public static void ResizeGridItems(GameObject gridObj, int itemCounter, string assetBundleStr, string prefabStr, GameObject sceneRoot) {
            // Same as the overload below with pooling allowed.
            ResizeGridItems(gridObj, itemCounter, assetBundleStr, prefabStr, sceneRoot, false);
        }
        public static void ResizeGridItems(GameObject gridObj, int itemCounter, string assetBundleStr, string prefabStr, GameObject sceneRoot, bool forceNoPooling) {
            // A negative count is clamped to 0, which releases every child.
            itemCounter = Mathf.Max(0,itemCounter);
            if (gridObj == null) {
                return;
            }
            List<GameObject> items = new List<GameObject>();
            for (int i=0; i < gridObj.transform.childCount; i++)
            {
                items.Add(gridObj.transform.GetChild(i).gameObject);
            }
            // remove extra items if needed
            while (items.Count > itemCounter)
            {
                // Unlike the template overload, every child may be released here, including the
                // first; removal runs from the end so the remaining items keep their order.
                Singleton<GameObjectManager>.Instance.Release(items[items.Count - 1]);
                items.RemoveAt(items.Count - 1);
            }
            // create items if needed
            while (items.Count < itemCounter) {
                // A null instance stops filling, so the grid can end up with fewer than
                // itemCounter items.
                GameObject item = Singleton<GameObjectManager>.Instance.Instantiate(sceneRoot, assetBundleStr,
                                                                                         prefabStr,forceNoPooling);
                if (item != null) {
                    item.transform.SetParent(gridObj.transform, false);
                    // Scale is forced to one whatever the instance carried before being parented.
                    item.transform.localScale = Vector3.one;
                    items.Add(item);
                } else {
                    break;
                }
            }

        }

        /// <summary>
        /// Add a component if it's not exist
        /// </summary>
        /// <typeparam name="T">Component to add</typeparam>
        /// <param name="objectToAddComponent">Component to add</param>
        /// <returns>Component added</returns>
        public static T AddOrGetComponent<T>(this GameObject objectToAddComponent) where T : Component {
            T returnComponent = objectToAddComponent.GetComponent<T>();
            if(returnComponent!=null) {
                return returnComponent;
            }
            return objectToAddComponent.AddComponent<T>();
        }

        /// <summary>
        /// Check if a gameobject contains a screen position
        /// </summary>
        /// <param name="go">Current go to check</param>
        /// <param name="v3ScreenPosition">Screen position</param>
        /// <param name="targetCamera">Camera where it's visible this object</param>
        /// <returns>Object contains v3ScreenPosition position</returns>
        public static bool ObjectContainsScreenPos(GameObject go, Vector3 v3ScreenPosition, Camera targetCamera) {
            // Only x and y of the screen position set the ray; z does not.
            Ray ray = targetCamera.ScreenPointToRay(v3ScreenPosition);
            return ObjectContainsScreenPos(go, ray);
        }

        /// <summary>
        /// Check if a gameobject contains a screen ray
        /// </summary>
        /// <param name="go">Current go to check</param>
        /// <param name="ray">Screen ray</param>
        /// <returns>Object contains ray</returns>
        public static bool ObjectContainsScreenPos(GameObject go, Ray ray) {
            // Tests the world-space axis-aligned bounds, not the mesh, so a hit in an empty corner
            // of the box counts. Objects without a Renderer are skipped, but their children are
            // still tested.
            Renderer goRenderer = go.GetComponent<Renderer>();
            if (goRenderer != null) {
                if (goRenderer.bounds.IntersectRay(ray)) {
                    return true;
                }
            }

            // Test children
            for (int i = 0; i < go.transform.childCount; i++) {
                if (ObjectContainsScreenPos(go.transform.GetChild(i).gameObject, ray)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Get gameobject full path
        /// </summary>
        /// <param name="gameObject"></param>
        /// <returns></returns>
        public static string GetFullPath(GameObject gameObject) {
            // Example: "Button" under "Panel" under "Canvas" gives "Canvas/Panel/Button". A null
            // object gives an empty string, and a name containing '/' makes the path ambiguous.
            string strGoPath = string.Empty;
            if (gameObject != null) {
                strGoPath = gameObject.name;
                for (Transform tParent = gameObject.transform.parent; tParent != null; tParent = tParent.transform.parent) {
                    strGoPath = tParent.name + '/' + strGoPath;
                }
            }

            return strGoPath;
        }

        /// <summary>
        /// Get distance of a gameobject to a screen position
        /// </summary>
        /// <param name="go">Current GameObject to check</param>
        /// <param name="v3ScreenPosition">Screen position</param>
        /// <param name="targetCamera">Camera where it's visible this object</param>
        /// <returns>Object distance to screen pos</returns>
        public static float ObjectScreenPosDistance(GameObject go, Vector3 v3ScreenPosition, Camera targetCamera) {
            // Uses the renderer's bounds centre when there is one, else the transform position.
            // The distance includes z, which WorldToScreenPoint fills with depth in world units,
            // so a screen position with z 0 adds that depth.
            Renderer goRenderer = go.GetComponent<Renderer>();
            if (goRenderer) {
                Vector3 goRendererScreenPos = targetCamera.WorldToScreenPoint(goRenderer.bounds.center);
                return Vector3.Distance(goRendererScreenPos, v3ScreenPosition);
            }

            Vector3 goPoint = targetCamera.WorldToScreenPoint(go.transform.position);
            return Vector3.Distance(goPoint, v3ScreenPosition);
        }

        /// <summary>
        /// Gets a rectangle area occupied by the object
        /// </summary>
        /// <param name="go">GameObject to check</param>
        /// <param name="targetCamera">Camera where it's visible this object</param>
        /// <param name="bottomLeft">Returned bottom-left corner</param>
        /// <param name="topRight">Returned top-right corner</param>
        /// <returns>Bool that indicates if any area is calculated</returns>
        public static bool ObjectScreenArea(GameObject go, Camera targetCamera, out Vector2 bottomLeft, out Vector2 topRight) {
            // Corners start inverted so the first renderer overwrites both. If no renderer exists
            // in the tree they stay at MaxValue/MinValue, yet true is still returned for a
            // non-null object.
            bottomLeft = new Vector3(float.MaxValue, float.MaxValue);
            topRight = new Vector3(float.MinValue, float.MinValue);

            if (go == null) {
                return false;
            }

            // Recorrer todo el arbol del objeto para obtener los valores min-max de su posicion teniendo en cuenta sus renderers
            return ObjectScreenAreaRecursive(go, targetCamera, ref bottomLeft, ref topRight);
        }

        /// <summary>
        /// Gets a rectangle area occupied by the object recursively
        /// </summary>
        /// <param name="go">GameObject to check</param>
        /// <param name="bottomLeft">Returned bottom-left corner</param>
        /// <param name="topRight">Returned top-right corner</param>
        /// <returns>Bool that indicates if any area is calculated</returns>
        private static bool ObjectScreenAreaRecursive(GameObject go, Camera targetCamera, ref Vector2 bottomLeft, ref Vector2 topRight) {

            if (go == null) {
                return false;
            }

            Renderer goRenderer = go.GetComponent<Renderer>();
            if (goRenderer) {
                // Only the min and max corners of the bounds are projected, not all eight;
                // converting to Vector2 drops the depth.
                Vector2 minInScreenPos = targetCamera.WorldToScreenPoint(goRenderer.bounds.min);
                Vector2 maxInScreenPos = targetCamera.WorldToScreenPoint(goRenderer.bounds.max);

                if (minInScreenPos.x < bottomLeft.x) {
                    bottomLeft.x = minInScreenPos.x;
                }

                if (minInScreenPos.y < bottomLeft.y) {
                    bottomLeft.y = minInScreenPos.y;
                }

                if (maxInScreenPos.x > topRight.x) {
                    topRight.x = maxInScreenPos.x;
                }

                if (maxInScreenPos.y > topRight.y) {
                    topRight.y = maxInScreenPos.y;
                }
            }

            // Test children
            for (int i = 0; i < go.transform.childCount; i++) {
                if (!ObjectScreenAreaRecursive(go.transform.GetChild(i).gameObject, targetCamera, ref bottomLeft, ref topRight)) {
                    return false;
                }
            }

            return true;
        }
    }
}
