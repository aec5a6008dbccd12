/*
 * Static helpers for Unity scene work: checking public fields for null, finding components by
 * object path, spawning copies at a node's pose with an optional name, setting layers down a
 * hierarchy, logging the hierarchy, converting Dalnorex vectors and colors to and from Unity's,
 * and running Resources.UnloadUnusedAssets. The unload helpers share three static flags. Calls
 * made while a pass is still queued join that pass, calls made while a pass runs cause one more
 * pass, and UnloadUnusedAssets lets a coroutine wait until every requested pass has ended.
 */
using UnityEngine;
using System;
using System.Collections;
using Color = Dalnorex.Core.Color;
using System.Reflection;
using System.Text;

namespace ValvaLor
{
    public static class Utility
    {

        /// <summary>
        /// Reads every public field of T, the static type rather than obj's runtime type, and
        /// returns false if any field holds null. Value-type fields box to non-null and always
        /// pass. The loop checks all fields without stopping early.
        /// </summary>
        public static bool ValidateFields<T>(T obj)
        {
            bool valid = true;

            var fields = typeof(T).GetFields();
            foreach (var field in fields)
            {
                var val = field.GetValue(obj);
                if (val == null)
                {
                    valid = false;
                }
            }

            return valid;
        }

        /// <summary>
        /// Logs an error only when no GameObject matches the path; a found object without the
        /// component returns null silently.
        /// </summary>
        public static TComponent FindComponent<TComponent>(string gameObjectPath) where TComponent : MonoBehaviour
        {
            GameObject obj = GameObject.Find(gameObjectPath);
            if (obj == null)
            {
                Debug.LogError("Could not locate game object with path " + gameObjectPath);
                return null;
            }

            TComponent component = obj.GetComponent<TComponent>();
            if (component == null)
            {
                return null;
            }

            return component;
        }

        /// <summary>
        /// The unqualified Instantiate call binds to this class's Transform overload, which places
        /// the copy at the parent's world pose without parenting it. The lines below then parent
        /// the copy and zero its local position, so it sits at the parent's origin.
        /// </summary>
        public static GameObject Instantiate(UnityEngine.Object prefab, GameObject parent, string name)
        {
            var newObj = Instantiate(prefab, parent.transform) as GameObject;

            newObj.transform.parent = parent.transform;
            newObj.transform.localPosition = UnityEngine.Vector3.zero;

            newObj.name = name;

            return newObj;
        }

        /// <summary>
        /// Spawns obj at the world position and rotation of the object found at node_path, without
        /// parenting it. Null arguments return null with a logged error, and a path that matches
        /// nothing returns null silently.
        /// </summary>
        public static UnityEngine.Object Instantiate(UnityEngine.Object obj, string node_path)
        {
            if (obj == null || node_path == null)
            {
                Debug.LogError("Null parameter passed to Instantiate()");
                return null;
            }

            GameObject node = GameObject.Find(node_path);
            if (node == null)
            {
                return null;
            }

            Transform xf = node.GetComponent<Transform>();
            return Instantiate(obj, xf);
        }

        /// <summary>
        /// Creates a new empty GameObject in the current scene and returns the component added to
        /// it.
        /// </summary>
        public static T CreateComponent<T>() where T : MonoBehaviour
        {
            GameObject gameobj = new GameObject();
            return gameobj.AddComponent<T>();
        }

        public static T CreateComponent<T>(string name) where T : MonoBehaviour
        {
            // Setting the component's name renames the new GameObject itself.
            T t = CreateComponent<T>();
            t.name = name;

            return t;
        }

        /// <summary>
        /// Copies obj at xf's world position and rotation; xf only supplies the pose and does not
        /// become the parent.
        /// </summary>
        public static UnityEngine.Object Instantiate(UnityEngine.Object obj, Transform xf)
        {
            UnityEngine.Object new_obj = UnityEngine.Object.Instantiate(obj, xf.position, xf.rotation);
            if (new_obj == null)
            {
                Debug.LogError("Failed to instantiate prefab.");
                return null;
            }

            return new_obj;
        }

        public static UnityEngine.Object Instantiate(UnityEngine.Object obj, Transform xf, string name)
        {
            UnityEngine.Object new_obj = Instantiate(obj, xf);
            new_obj.name = name;

            return new_obj;
        }

        public static UnityEngine.Object Instantiate(UnityEngine.Object obj, string node_path, string name)
        {
            // A failed lookup passes through as null and is not renamed.
            UnityEngine.Object new_obj = Instantiate(obj, node_path);
            if (new_obj != null)
            {
                new_obj.name = name;
            }
            return new_obj;
        }

        /// <summary>
        /// Sets the game object layer.
        /// </summary>
        /// <param name="root">Transform.</param>
        /// <param name="new_layer">Set the value of game_object.layer to this.</param>
        /// <param name="replace_layer">Set the game_object.layer to new_layer if it's equal to replace_layer, or -1 to ignore.</param>
        public static void SetLayerRecursively(Transform root, int new_layer, int replace_layer = -1)
        {
            //
            // set the new layer if replace_layer is disabled OR the two layers match
            //
            if (replace_layer < 0 || root.gameObject.layer == replace_layer)
            {
                root.gameObject.layer = new_layer;
            }

            // Children are visited even when this node did not match. With replace_layer 5, a
            // child on layer 5 under a parent on layer 0 changes while the parent keeps layer 0.
            foreach (Transform go in root)
            {
                SetLayerRecursively(go, new_layer, replace_layer);
            }
        }

        /// <summary>
        /// Dump all top-level game objects to the log.
        /// </summary>
        public static void DumpObjects()
        {
            StringBuilder builder = new StringBuilder();
            // FindObjectsOfType returns only active objects. Keeping only those without a parent
            // prints each hierarchy once, starting from its root.
            foreach (GameObject obj in UnityEngine.Object.FindObjectsOfType(typeof(GameObject)))
            {
                if (obj.transform.parent == null)
                {
                    TraverseObjects(builder, obj, 0);
                }
            }

            Debug.Log(builder.ToString());
        }

        /// <summary>
        /// Writes one line per object, indented two spaces per level, then recurses depth-first
        /// into the children. A root with one child prints Root, then Child indented by two spaces.
        /// </summary>
        private static void TraverseObjects(StringBuilder builder, GameObject obj, int depth)
        {
            for (int z = 0; z < depth; z++)
            {
                builder.Append("  ");
            }

            builder.Append(obj.name).AppendLine();

            foreach (Transform child in obj.transform)
            {
                TraverseObjects(builder, child.gameObject, depth + 1);
            }
        }

        /// <summary>
        /// _unloadUnusedActive is true from the moment a pass is requested until the coroutine
        /// finishes. _unloadUnusedStarted is true once the coroutine is running.
        /// _repeatUnloadUnused asks the running coroutine for one more pass.
        /// </summary>
        static bool _unloadUnusedActive;
        static bool _unloadUnusedStarted;
        static bool _repeatUnloadUnused;

        /// <summary>
        /// There are three cases. During a running pass this requests a repeat. With nothing active
        /// it marks a pass active and queues the coroutine start on CommandDispatcher. When a pass
        /// is active but still queued it does nothing, because that pass has not begun and covers
        /// this call. Example: call A queues a pass, call B before it starts is absorbed, and call
        /// C during the pass makes a second pass run.
        /// </summary>
        public static void StartUnloadingUnusedAssets()
        {
            if (_unloadUnusedStarted)
            {
                _repeatUnloadUnused = true;
            }
            else if (!_unloadUnusedActive)
            {
                _unloadUnusedActive = true;
                CommandDispatcher.Inst.Enqueue(() =>
                {
                    CommandDispatcher.Inst.StartCoroutine(UnloadUnusedAssetsCR());
                });
            }
        }

        /// <summary>
        /// Requests a pass, then yields one frame at a time until the active flag clears, including
        /// any repeat passes requested in the meantime.
        /// </summary>
        public static IEnumerator UnloadUnusedAssets()
        {
            StartUnloadingUnusedAssets();
            while (_unloadUnusedActive)
            {
                yield return null;
            }
        }
        private static IEnumerator UnloadUnusedAssetsCR()
        {
            while (true)
            {
                // Set on each loop so that a call arriving during this pass sets the repeat flag
                // instead of queuing another coroutine.
                _unloadUnusedStarted = true;
                yield return Resources.UnloadUnusedAssets();

                if (_repeatUnloadUnused)
                {
                    // Clearing the flag before looping lets calls made during the next pass
                    // request yet another one.
                    _repeatUnloadUnused = false;
                }
                else
                {
                    break;
                }
            }

            // Both flags clear together only after the last pass, so the next request queues a
            // fresh coroutine.
            _unloadUnusedActive = false;
            _unloadUnusedStarted = false;
        }

        public static UnityEngine.Vector3 Vector3PWToUnity(Dalnorex.Math.Vector3 pwvec)
        {
            // Copies the components one to one, with no axis flipped or scaled.
            return new UnityEngine.Vector3(pwvec.X, pwvec.Y, pwvec.Z);
        }

        public static Dalnorex.Math.Vector3 Vector3UnityToPW(UnityEngine.Vector3 uvec)
        {
            return new Dalnorex.Math.Vector3(uvec.x, uvec.y, uvec.z);
        }

        /// <summary>
        /// Extension on the aliased Dalnorex Color, built from its float channel properties.
        /// </summary>
        public static UnityEngine.Color ToUnityColor(this Color color)
        {
            return new UnityEngine.Color(color.RedF, color.GreenF, color.BlueF, color.AlphaF);
        }

        public static Color ToDalnorexColor(this UnityEngine.Color color)
        {
            // Passes alpha first, then red, green and blue, to the Dalnorex Color constructor.
            return new Color(color.a, color.r, color.g, color.b);
        }
    }
}
