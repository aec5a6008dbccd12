/*
 * Holds SkinnedMeshPrototype choices in a single static instance as six sets, high and low poly
 * for the sitting, standing and walking poses, each split into arrays A, B and C.
 * FindRandomPrototypeFor picks the set by quality and pose, then the array by group, drawing a
 * random group when asked for Any, and returns a random element of that array. Toggle enables or
 * disables every SkinnedMeshPrototype component under the instance, inactive ones included. The
 * instance survives scene loads unless _dontDestroyOnLoad is cleared.
 */
using UnityEngine;

public class SkinnedMeshPrototypeCollection : MonoBehaviour {

    public enum Type {
        Sitting,
        Standing,
        Walking
    }

    /// <summary>
    /// The values 1 to 3 must stay in step with the Random.Range(1, 4) cast in
    /// FindPrototypeForGroup, which maps to A, B or C. Any is 0, so the draw never returns it.
    /// </summary>
    public enum Group {
        Any = 0,
        A = 1,
        B = 2,
        C = 3
    }

    public enum Quality {
        HighPoly,
        LowPoly
    }

    [SerializeField] private SkinnedMeshPrototypeGroup _sitting;

    [SerializeField] private SkinnedMeshPrototypeGroup _standing;

    [SerializeField] private SkinnedMeshPrototypeGroup _walking;
    
    [SerializeField] private SkinnedMeshPrototypeGroup _lowPolySitting;
    [SerializeField] private SkinnedMeshPrototypeGroup _lowPolyStanding;
    [SerializeField] private SkinnedMeshPrototypeGroup _lowPolyWalking;

    private static SkinnedMeshPrototypeCollection _instance;

    [SerializeField] private bool _dontDestroyOnLoad = true;

    /// <summary>
    /// One pose's prototypes at one quality, split into three group arrays that are serialized with
    /// the collection.
    /// </summary>
    [System.Serializable]
    private class SkinnedMeshPrototypeGroup {
        public SkinnedMeshPrototype[] groupA;
        public SkinnedMeshPrototype[] groupB;
        public SkinnedMeshPrototype[] groupC;
    }

    /// <summary>
    /// A second instance logs an error but still becomes the static instance.
    /// </summary>
    void Awake() {
        if (_dontDestroyOnLoad) {
            DontDestroyOnLoad(this);
        }

        if (_instance != null) {
            Debug.LogError("There's already an instance of SkinnedMeshPrototypeCollection");
        }
        _instance = this;
    }

    /// <summary>
    /// Clears the static reference even if it pointed to another instance.
    /// </summary>
    void OnDestroy() {
        _instance = null;
    }

    /// <summary>
    /// Returns null when no instance exists, when the quality or pose is unknown, or when the
    /// chosen group array is null or empty.
    /// </summary>
    public static SkinnedMeshPrototype FindRandomPrototypeFor(Type type, Quality quality, Group group) {
        if (_instance == null) {
            Debug.LogError("There are no instances of SkinnedMeshPrototypeCollection available");
            return null;
        }

        SkinnedMeshPrototypeGroup selectedGroup = null;
        switch (quality) {
            case (Quality.HighPoly):
                selectedGroup = _instance.FindHighPolyPrototypes(type);
                break;
            case (Quality.LowPoly):
                selectedGroup = _instance.FindLowPolyPrototypes(type);
                break;
            default:
                Debug.LogError("Unknown quality type " + quality);
                return null;
        }

        // Example: LowPoly, Walking and Any select _lowPolyWalking, then one of its groupA, groupB
        // or groupC arrays at random.
        SkinnedMeshPrototype[] selectedPrototypes = _instance.FindPrototypeForGroup(selectedGroup, group);
        if (selectedPrototypes == null || selectedPrototypes.Length == 0) {
            return null;
        }

        // Random.Range with int arguments excludes the upper bound, so a three-element array
        // yields index 0, 1 or 2.
        SkinnedMeshPrototype selectedPrototype = selectedPrototypes[Random.Range(0, selectedPrototypes.Length)];

        return selectedPrototype;
    }

    private SkinnedMeshPrototypeGroup FindLowPolyPrototypes(Type type) {
        switch (type) {
            case (Type.Sitting):
                return _lowPolySitting;
            case (Type.Standing):
                return _lowPolyStanding;
            case (Type.Walking):
                return _lowPolyWalking;
            default:
                Debug.LogError("Don't know what type to return for " + type);
                return null;
        }
    }

    private SkinnedMeshPrototypeGroup FindHighPolyPrototypes(Type type) {
        switch (type) {
            case (Type.Sitting):
                return _sitting;
            case (Type.Standing):
                return _standing;
            case (Type.Walking):
                return _walking;
            default:
                Debug.LogError("Don't know what type to return for " + type);
                return null;
        }
    }

    private SkinnedMeshPrototype[] FindPrototypeForGroup(SkinnedMeshPrototypeGroup prototypes, Group group) {
        if (group == Group.Any) {
            // The int overload returns 1, 2 or 3, so Any resolves to A, B or C with equal chance.
            group = (Group)Random.Range(1, 4);
        }

        switch (group) {
            case (Group.A):
                return prototypes.groupA;
            case (Group.B):
                return prototypes.groupB;
            case (Group.C):
                return prototypes.groupC;
            default:
                Debug.LogError("Don't know how to handle " + group);
                return null;
        }
    }

    public static void Toggle(bool active) {
        if (_instance == null) {
            return;
        }

        // Passing true includes components on inactive children.
        var prototypes = _instance.GetComponentsInChildren<SkinnedMeshPrototype>(true);
        foreach (var proto in prototypes) {
            proto.enabled = active;
        }
    }
}
