using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The command dispatcher acts like a "run in main thread" queue, it takes an action, enqueues it, then
/// dequeues and runs that action later on the main thread of execution. This run in main thread queue
/// can also be used by static classes, prefabs that dont exist etc.
/// </summary>
public class CommandDispatcher : MonoBehaviour
{
    private static CommandDispatcher _instance;
    private static bool initialized;

    private List<System.Action> Commands = new List<System.Action>();

    public static CommandDispatcher Inst
    {
        get
        {
            // Creation is under the lock so only one instance is made, but the GameObject is
            // created by whichever thread asks first, and Unity objects can only be built on the
            // main thread.
            lock(blocker)
            {
                if (!initialized)
                {
                    GameObject go = new GameObject();
                    go.name = "CommandDispatcher";
                    _instance = go.AddComponent<CommandDispatcher>();
                    DontDestroyOnLoad(go);	
                    _instance.StartCoroutine(_instance.MainLoop());
                    initialized = true;
                }
            }
            return _instance;
        }
    }

    void OnApplicationQuit()
    {
        Destroy(this.gameObject);
    }

    IEnumerator MainLoop()
    {
        while (true)
        {
            List<System.Action> pending;

            lock (blocker)
            {
                // The queue is copied and cleared under the lock, so actions run outside it. An
                // action may enqueue more without deadlock, and those run on the next frame.
                pending = new List<System.Action>(this.Commands);
                this.Commands.Clear();
            }

            foreach (System.Action act in pending)
            {
                // An exception thrown by an action is logged, and the remaining actions still run.
                try
                {
                    act();
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Enqueues an action in the queue
    /// </summary>
    /// <param name="act"></param>
    public void Enqueue(System.Action act)
    {
        lock(blocker)
        {
            this.Commands.Add(act);
        }
    }
    /// <summary>
    /// Shared lock for creation and for the queue.
    /// </summary>
    private static object blocker = new object();
}
