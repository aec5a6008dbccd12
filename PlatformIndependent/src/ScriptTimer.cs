/*
 * Marks the start point of a timing pair with ScriptTimeEnd. It records realtimeSinceStartup in
 * Awake and Start, which LevelLoadingInfo reads back. It logs a warning for each of those and for
 * its first _numberOfUpdatesToShow Update calls, and it can survive scene loads.
 */
using UnityEngine;

public class ScriptTimer : MonoBehaviour {

    private int _updatesRemaining;
    public bool dontDestroyOnLoad;

    [SerializeField] private int _numberOfUpdatesToShow = 1;

    public float AwakeTime { get; private set; }
    public float StartTime { get; private set; }

    void Awake() {
        AwakeTime = Time.realtimeSinceStartup;
        _updatesRemaining = _numberOfUpdatesToShow;
        Debug.LogWarning(name + " Awake " + AwakeTime);

        if (dontDestroyOnLoad) {
            DontDestroyOnLoad(this);
        }
    }

    void Start() {
        StartTime = Time.realtimeSinceStartup;
        Debug.LogWarning(name + " Start " + StartTime);
    }

    void Update() {
        // With the default count of 1, only the first Update is logged.
        if (_updatesRemaining > 0) {
            Debug.LogWarning(name + " Update " + _updatesRemaining + " " + Time.realtimeSinceStartup);
            _updatesRemaining--;
        }
    }
}
