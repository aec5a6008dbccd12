using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

#if UNITY_SWITCH
using nn.err;
using nn.hid;
#endif

public class NintendoMain : MonoBehaviour
{
    public static NintendoMain Inst;

    [SerializeField]
    private bool showSwitchVersion;
    [SerializeField]
    private bool overrideDisplayVersion;

    [SerializeField]
    private int revisionNumber = 1;
    [SerializeField]
    private string applicationId;

    protected Thread mainThread;

    protected Queue<Action> MainThreadActions = new Queue<Action>();    

    public bool IsInExitRequestHandling { get; private set; }

    public bool IsOnMainThread
    {
        get
        {
            return (Thread.CurrentThread == this.mainThread);
        }
    }

    public string ApplicationId
    {
        get
        {
            return applicationId;
        }
    }

    public int RevisionNumber
    {
        get
        {
            return revisionNumber;
        }
    }
}
