// Stand-in for the Unity engine API (the frame loop: lifecycle calls, coroutine resumption, deferred destroy, scene loads), written for this game's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class EngineLoop
    {
        private static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> s_Waiting = new List<Coroutine>();
        private static readonly List<KeyValuePair<Object, float>> s_DestroyQueue = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
        private static readonly List<KeyValuePair<string, AsyncOperation>> s_PendingScenes = new List<KeyValuePair<string, AsyncOperation>>();

        private static readonly List<Action> s_Posted = new List<Action>();
        // Destroyed objects and behaviours leave the registries at the next frame's start (every pass skips them until then).
        private static bool s_HasDestroyed;

        internal static bool InEndOfFramePhase;
        internal static int ActiveSceneIndex;

        // ---- registries ----

        internal static void RegisterGameObject(GameObject go)
        {
            s_GameObjects.Add(go);
        }

        /// <summary>
        /// The go argument is ignored. The object stays in s_GameObjects, flagged as destroyed,
        /// until RemoveDestroyed sweeps out every flagged entry at the start of the next Step.
        /// </summary>
        internal static void UnregisterGameObject(GameObject go)
        {
            s_HasDestroyed = true;
        }

        private static void RemoveDestroyed()
        {
            if (!s_HasDestroyed)
                return;
            s_HasDestroyed = false;
            s_GameObjects.RemoveAll(go => go.m_Destroyed);
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
        }

        internal static void RegisterBehaviour(MonoBehaviour b)
        {
            s_Behaviours.Add(b);
        }

        internal static List<GameObject> AllGameObjects()
        {
            List<GameObject> result = new List<GameObject>(s_GameObjects.Count);
            foreach (GameObject go in s_GameObjects)
            {
                if (!go.m_Destroyed)
                    result.Add(go);
            }
            return result;
        }

        internal static int RootIndex(Transform t)
        {
            int index = 0;
            foreach (GameObject go in s_GameObjects)
            {
                if (ReferenceEquals(go.transform, t))
                    return index;
                if (!go.m_Destroyed && ReferenceEquals(go.transform.parent, null))
                    index++;
            }
            return 0;
        }

        internal static List<Object> FindObjects(Type type)
        {
            List<Object> result = new List<Object>();
            foreach (GameObject go in AllGameObjects())
            {
                if (!go.activeInHierarchy)
                    continue;
                if (type.IsInstanceOfType(go))
                {
                    result.Add(go);
                    continue;
                }
                foreach (Component c in go.m_Components)
                {
                    if (!c.m_Destroyed && type.IsInstanceOfType(c))
                        result.Add(c);
                }
            }
            return result;
        }

        // ---- coroutines ----

        internal static void AddWaiting(Coroutine c)
        {
            if (!s_Waiting.Contains(c))
                s_Waiting.Add(c);
        }

        internal static void RemoveCoroutine(Coroutine c)
        {
            s_Waiting.Remove(c);
        }

        private static void ResumeCoroutines(Predicate<Coroutine> ready)
        {
            foreach (Coroutine c in s_Waiting.ToArray())
            {
                if (c.m_Finished)
                    continue;
                bool go;
                try
                {
                    go = ready(c);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.Stop();
                    continue;
                }
                if (go)
                {
                    s_Waiting.Remove(c);
                    c.Run();
                }
            }
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object obj, float delay)
        {
            s_DestroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + Math.Max(0f, delay)));
        }

        private static void ProcessDestroyQueue()
        {
            if (s_DestroyQueue.Count == 0)
                return;
            List<KeyValuePair<Object, float>> due = new List<KeyValuePair<Object, float>>();
            for (int i = s_DestroyQueue.Count - 1; i >= 0; i--)
            {
                if (s_DestroyQueue[i].Value <= Time.time)
                {
                    due.Add(s_DestroyQueue[i]);
                    s_DestroyQueue.RemoveAt(i);
                }
            }
            due.Reverse();
            foreach (KeyValuePair<Object, float> entry in due)
            {
                if (Object.IsAlive(entry.Key))
                    DestroyNow(entry.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            GameObject go = obj as GameObject;
            if (!ReferenceEquals(go, null))
            {
                DestroyGameObject(go);
                return;
            }
            Component c = obj as Component;
            if (!ReferenceEquals(c, null))
            {
                if (c is Transform)
                {
                    Debug.LogError("Destroying the transform component is not allowed.");
                    return;
                }
                DestroyComponent(c);
                return;
            }
            obj.OnDestroyNow();
        }

        private static void DestroyComponent(Component c)
        {
            Behaviour b = c as Behaviour;
            if (!ReferenceEquals(b, null))
            {
                if (b.m_EnableCalled)
                {
                    b.m_EnableCalled = false;
                    Messages.Invoke(b, "OnDisable");
                }
                MonoBehaviour mb = b as MonoBehaviour;
                if (!ReferenceEquals(mb, null))
                {
                    mb.StopAllCoroutines();
                    if (mb.m_Awoken)
                        Messages.Invoke(mb, "OnDestroy");
                    mb.StopAllCoroutines();
                    s_HasDestroyed = true;
                }
            }
            if (!ReferenceEquals(c.gameObject, null))
                c.gameObject.RemoveComponent(c);
            c.OnDestroyNow();
        }

        private static void DestroyGameObject(GameObject go)
        {
            List<Transform> nodes = new List<Transform>();
            go.transform.CollectHierarchy(nodes);
            foreach (Transform t in nodes)
            {
                foreach (Component c in t.gameObject.m_Components.ToArray())
                {
                    Behaviour b = c as Behaviour;
                    if (!ReferenceEquals(b, null) && b.m_EnableCalled)
                    {
                        b.m_EnableCalled = false;
                        Messages.Invoke(b, "OnDisable");
                    }
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (!ReferenceEquals(mb, null))
                        mb.StopAllCoroutines();
                }
            }
            foreach (Transform t in nodes)
            {
                foreach (Component c in t.gameObject.m_Components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (!ReferenceEquals(mb, null) && mb.m_Awoken && !mb.m_Destroyed)
                        Messages.Invoke(mb, "OnDestroy");
                }
            }
            go.transform.DetachForDestroy();
            // What an OnDestroy moved out of the hierarchy is not destroyed with it, and wakes again where it now is.
            List<Transform> before = nodes;
            nodes = new List<Transform>();
            go.transform.CollectHierarchy(nodes);
            foreach (Transform t in before)
            {
                if (!nodes.Contains(t))
                    t.gameObject.OnActivated();
            }
            foreach (Transform t in nodes)
            {
                GameObject node = t.gameObject;
                foreach (Component c in node.m_Components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (!ReferenceEquals(mb, null))
                    {
                        mb.StopAllCoroutines();
                        s_HasDestroyed = true;
                    }
                    c.OnDestroyNow();
                }
                node.OnDestroyNow();
            }
        }

        // ---- scenes ----

        internal static void RegisterScene(string name, Action setUp)
        {
            s_Scenes[name] = setUp;
        }

        internal static bool HasScene(string name)
        {
            return name != null && s_Scenes.ContainsKey(name);
        }

        internal static AsyncOperation QueueSceneLoad(string name)
        {
            if (!HasScene(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered with EngineHost.RegisterScene.");
                return null;
            }
            AsyncOperation op = new AsyncOperation();
            s_PendingScenes.Add(new KeyValuePair<string, AsyncOperation>(name, op));
            return op;
        }

        /// <summary>
        /// The index is the name's position in the dictionary's enumeration of registered names,
        /// unlike Unity, which uses the build settings list. A name that was never registered gives
        /// -1.
        /// </summary>
        internal static int SceneIndex(string name)
        {
            int i = 0;
            foreach (string key in s_Scenes.Keys)
            {
                if (key == name)
                    return i;
                i++;
            }
            return -1;
        }

        private static void LoadPendingScenes()
        {
            while (s_PendingScenes.Count > 0)
            {
                KeyValuePair<string, AsyncOperation> pending = s_PendingScenes[0];
                s_PendingScenes.RemoveAt(0);
                LoadSceneNow(pending.Key);
                pending.Value.SetDone();
            }
        }

        internal static void LoadSceneNow(string name)
        {
            // Everything that is not kept with DontDestroyOnLoad goes with the old scene.
            foreach (GameObject go in AllGameObjects())
            {
                if (!go.m_Destroyed && ReferenceEquals(go.transform.parent, null) && !go.m_DontDestroyOnLoad)
                    DestroyNow(go);
            }
            ActiveSceneIndex = SceneIndex(name);
            s_Scenes[name]();
            foreach (MonoBehaviour b in s_Behaviours.ToArray())
            {
                if (!b.m_Destroyed && b.isActiveAndEnabled)
                    Messages.Invoke(b, "OnLevelWasLoaded", ActiveSceneIndex);
            }
        }

        // ---- the frame ----

        // Runs at the start of the next frame (store answers and the like).
        internal static void Post(Action action)
        {
            lock (s_Posted)
                s_Posted.Add(action);
        }

        private static void RunPosted()
        {
            Action[] actions;
            lock (s_Posted)
            {
                actions = s_Posted.ToArray();
                s_Posted.Clear();
            }
            foreach (Action a in actions)
            {
                try
                {
                    a();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal static void Step(float deltaTime)
        {
            Time.BeginFrame(deltaTime);
            RemoveDestroyed();
            LoadPendingScenes();
            RunPosted();
            RunStarts();

            // FixedUpdate runs exactly once per Step whatever deltaTime is, unlike Unity, which
            // runs it zero or more times per frame to keep pace with its fixed timestep.
            CallOnAll("FixedUpdate");
            ResumeCoroutines(c => c.m_Phase == Coroutine.Phase.FixedUpdate && c.m_Frame < Time.frameCount);

            RunStarts();
            CallOnAll("Update");
            ResumeCoroutines(c =>
                (c.m_Phase == Coroutine.Phase.NextFrame && c.m_Frame < Time.frameCount) ||
                (c.m_Phase == Coroutine.Phase.Time && Time.time >= c.m_Until) ||
                (c.m_Phase == Coroutine.Phase.Poll && c.m_Frame < Time.frameCount && !c.m_KeepWaiting()));
            CallOnAll("LateUpdate");

            // Objects made during this frame's updates start before its end-of-frame work.
            RunStarts();
            InEndOfFramePhase = true;
            try
            {
                ResumeCoroutines(c => c.m_Phase == Coroutine.Phase.EndOfFrame && c.m_Frame < Time.frameCount);
            }
            finally
            {
                InEndOfFramePhase = false;
            }
            ProcessDestroyQueue();
            Input.EndFrame();
        }

        private static void RunStarts()
        {
            for (int pass = 0; pass < 16; pass++)
            {
                bool any = false;
                // Behaviours added meanwhile go to the end of the list and wait for the next pass.
                for (int i = 0, count = s_Behaviours.Count; i < count; i++)
                {
                    MonoBehaviour b = s_Behaviours[i];
                    if (b.m_Started || b.m_Destroyed || !b.m_Awoken || !b.isActiveAndEnabled)
                        continue;
                    b.m_Started = true;
                    any = true;
                    Messages.Invoke(b, "Start");
                }
                if (!any)
                    return;
            }
        }

        private static void CallOnAll(string message)
        {
            for (int i = 0, count = s_Behaviours.Count; i < count; i++)
            {
                MonoBehaviour b = s_Behaviours[i];
                if (!b.m_Destroyed && b.m_Started && b.isActiveAndEnabled)
                    Messages.Invoke(b, message);
            }
        }

        internal static void SendToAll(string message, object arg)
        {
            foreach (MonoBehaviour b in s_Behaviours.ToArray())
            {
                if (!b.m_Destroyed && b.isActiveAndEnabled)
                    Messages.Invoke(b, message, arg);
            }
        }
    }
}
