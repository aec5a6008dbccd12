/*
 * Collects loading-time measurements in a single static instance and draws them as an on-screen
 * panel that a controller button chord toggles. Callers run Initialize to clear earlier numbers,
 * report named durations through OnPhaseDone, and finish with OnLoadingDone. OnLoadingDone stores
 * the total and adds Awake and Start durations taken from the ScriptTimer and ScriptTimeEnd
 * components that the RequireComponent attributes put on the same object. Every static entry point
 * returns quietly when no instance exists.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(ScriptTimer))]
[RequireComponent(typeof(ScriptTimeEnd))]
public class LevelLoadingInfo : MonoBehaviour {

    private static LevelLoadingInfo _instance;
    private Dictionary<string, float> _phaseTimes;
    private float _totalLoadingTime;

    private Vector2 _scroll = Vector2.zero;
    /// <summary>
    /// Computed once from the screen size when the component is created, and not recomputed
    /// afterwards. On a 1920 by 1080 screen this gives x 1495, y 30, a width of 370 and a height of
    /// 1020.
    /// </summary>
    private Rect _area = new Rect(Screen.width - 425, 30, 370, Screen.height - 60);

    private bool _handledKeysDown;
    public bool Shown { get; set; }

    public static LevelLoadingInfo Inst { get { return _instance; } }

    /// <summary>
    /// A second instance logs an error but still replaces the first as Inst.
    /// </summary>
    void Awake() {
        if (_instance != null) {
            Debug.LogError("There's already an instance of LoadDebugScript");
        }
        _instance = this;
    }

    /// <summary>
    /// Clears Inst even after logging that it pointed to another instance.
    /// </summary>
    void OnDestroy() {
        if (_instance != this) {
            Debug.LogError("There's already an instance of LoadDebugScript");
        }
        _instance = null;
    }

    public static void OnLoadingDone(float time) {
        if (Inst == null) {
            return;
        }

        Inst._totalLoadingTime = time;
        ScriptTimer st = Inst.GetComponent<ScriptTimer>();
        ScriptTimeEnd ste = Inst.GetComponent<ScriptTimeEnd>();

        // Each difference is the realtimeSinceStartup gap between the ScriptTimer and
        // ScriptTimeEnd callbacks of the same name.
        OnPhaseDone("Awake", ste.AwakeTime - st.AwakeTime);
        OnPhaseDone("Start", ste.StartTime - st.StartTime);
    }

    public static void OnPhaseDone(string phase, float time) {
        if (Inst == null) {
            return;
        }

        if (Inst._phaseTimes == null) {
            Inst._phaseTimes = new Dictionary<string, float>();
        }

        // Reports for an existing phase add up, so Awake 0.5 followed by Awake 0.25 shows 0.75.
        if (Inst._phaseTimes.ContainsKey(phase)) {
            Inst._phaseTimes[phase] += time;
        }
        else {
            Inst._phaseTimes[phase] = time;
        }
    }

    public static void Initialize() {
        if (Inst == null) {
            return;
        }

        Inst._totalLoadingTime = 0;
        Inst._phaseTimes = new Dictionary<string, float>();
    }

    void Update() {
        // Edge detection: the flag turns true on the first frame both buttons are held and stays
        // true until either is released, so holding the chord toggles the panel only once.
        bool keysDown = ControllerInput.GetKey(KeyCode.JoystickButton4) && ControllerInput.GetKey(KeyCode.JoystickButton5);
        if (keysDown && !_handledKeysDown) {
            Shown = !Shown;
            _handledKeysDown = true;
        }
        if (!keysDown) {
            _handledKeysDown = false;
        }

        // -Vector2.up is (0, -1), so an axis value of 1 changes the scroll y by -15 each frame.
        // This also runs while the panel is hidden.
        _scroll += ControllerInput.GetAxis("Camera Vertical") * -Vector2.up * 15f;
    }

    void OnGUI() {
        if (!Shown) {
            return;
        }

        GUILayout.BeginArea(_area, GUI.skin.box);

        _scroll = GUILayout.BeginScrollView(_scroll);

        // A zero total, as Initialize leaves it, hides the total row.
        if (!Mathf.Approximately(_totalLoadingTime, 0)) {
            GUILayout.BeginHorizontal();

            GUILayout.Space(5);
            GUILayout.Label("Total Loading Time");
            GUILayout.FlexibleSpace();

            GUILayout.Label(_totalLoadingTime.ToString("F2"));

            GUILayout.Space(5F);

            GUILayout.EndHorizontal();
        }

        if (_phaseTimes != null && _phaseTimes.Count > 0) {
            GUILayout.Space(8);
            GUILayout.BeginHorizontal();
            GUILayout.Space(5F);
            GUILayout.Label("Loading Times");

            GUILayout.EndHorizontal();

            foreach (var kvp in _phaseTimes) {
                // The negative space pulls each phase row up toward the row above. Values show
                // with two decimals, in the dictionary's unsorted enumeration order.
                GUILayout.Space(-8F);
                GUILayout.BeginHorizontal();
                GUILayout.Space(13F);
                GUILayout.Label(kvp.Key, GUILayout.Width(287F));
                GUILayout.FlexibleSpace();
                GUILayout.Label(kvp.Value.ToString("F2"));
                GUILayout.Space(5F);
                GUILayout.EndHorizontal();
            }
        }

        GUILayout.EndScrollView();

        GUILayout.EndArea();
    }
}
