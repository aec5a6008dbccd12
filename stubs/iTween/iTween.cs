// Stand-in for the iTween animation library (moves, scales, rotates, fades and colours over time, with easing, loops and callbacks by name), written for this game's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each tween is an iTween component on the GameObject it animates, advanced by its own Update.
/// Arguments come as name/value pairs (see Hash); names are matched without regard to case:
/// "time" (seconds, default 1), "delay" (seconds), "easetype" (default easeOutExpo), "looptype",
/// "islocal" (local instead of world space for moves and rotations), "position"/"scale"/"rotation"
/// or "x"/"y"/"z", "alpha" (also "a" or "amount"), "amount" for RotateBy, "includechildren"
/// (default true for fades and colours), "namedcolorvalue", and the callbacks "onstart",
/// "onupdate" and "oncomplete", each with "...target" (default: the animated object) and
/// "...params". A callback is a method name, called on its target the way SendMessage calls it.
/// A new tween of one kind (position, scale, rotation, colour) stops the running tweens of that
/// kind on the same object when it starts. The caller's Hashtable is only read, so one table can
/// serve several calls.
/// </summary>
public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        linear,
        easeInQuad,
        easeOutQuad,
        easeInOutQuad,
        easeInCubic,
        easeOutCubic,
        easeInOutCubic,
        easeInQuart,
        easeOutQuart,
        easeInQuint,
        easeOutQuint,
        easeOutSine,
        easeInOutSine,
        easeInExpo,
        easeOutExpo,
        easeInCirc,
        easeOutCirc,
        easeInOutCirc,
        easeInBounce,
        easeOutBounce,
        easeInBack,
        easeOutBack,
        easeInOutBack,
    }

    public enum LoopType
    {
        none,
        loop,
        pingPong,
    }

    /// <summary>
    /// The eased value between start and end at value, a fraction of the tween's time from 0 to
    /// 1. Back and bounce curves can leave the start-end range part way.
    /// </summary>
    public delegate float EasingFunction(float start, float end, float value);

    private enum Method
    {
        MoveTo,
        MoveFrom,
        ScaleTo,
        ScaleFrom,
        RotateTo,
        RotateBy,
        FadeTo,
        FadeFrom,
        ColorTo,
        PunchScale,
        ShakePosition,
    }

    private enum Kind
    {
        Position,
        Scale,
        Rotation,
        Colour,
    }

    private const float DefaultTime = 1f;
    private const EaseType DefaultEase = EaseType.easeOutExpo;
    private const string DefaultColourName = "_Color";

    private Method method;
    private Dictionary<string, object> args;
    private float duration;
    private float delayLeft;
    private EasingFunction ease;
    private LoopType loopType;
    private bool isLocal;

    private bool started;
    private bool finished;
    private bool reversed;
    private float elapsed;

    private Vector3 fromVector;
    private Vector3 toVector;
    private readonly List<ColourTarget> colourTargets = new List<ColourTarget>();
    private System.Random shakeRandom;

    // ---- entry points ----

    /// <summary>
    /// Pairs up names and values into a Hashtable: Hash("time", 1f, "delay", 0.5f).
    /// </summary>
    public static Hashtable Hash(params object[] args)
    {
        if (args.Length % 2 != 0)
        {
            throw new ArgumentException("iTween.Hash needs name/value pairs; got an odd number of arguments");
        }

        Hashtable hash = new Hashtable(args.Length / 2);
        for (int i = 0; i < args.Length; i += 2)
        {
            hash[args[i]] = args[i + 1];
        }
        return hash;
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        Launch(target, Method.MoveTo, args);
    }

    /// <summary>
    /// Puts the object at the given position at once, then moves it back to where it was.
    /// </summary>
    public static void MoveFrom(GameObject target, Hashtable args)
    {
        Launch(target, Method.MoveFrom, args);
    }

    public static void ScaleTo(GameObject target, Hashtable args)
    {
        Launch(target, Method.ScaleTo, args);
    }

    public static void ScaleFrom(GameObject target, Vector3 scale, float time)
    {
        Launch(target, Method.ScaleFrom, Hash("scale", scale, "time", time));
    }

    /// <summary>
    /// Sets the object to the given scale at once, then scales it back to its size.
    /// </summary>
    public static void ScaleFrom(GameObject target, Hashtable args)
    {
        Launch(target, Method.ScaleFrom, args);
    }

    /// <summary>
    /// Turns to the given Euler angles the short way round on each axis.
    /// </summary>
    public static void RotateTo(GameObject target, Hashtable args)
    {
        Launch(target, Method.RotateTo, args);
    }

    /// <summary>
    /// Turns by "amount" (or "x"/"y"/"z"), counted in whole turns: 1 is 360 degrees.
    /// </summary>
    public static void RotateBy(GameObject target, Hashtable args)
    {
        Launch(target, Method.RotateBy, args);
    }

    public static void FadeTo(GameObject target, float alpha, float time)
    {
        Launch(target, Method.FadeTo, Hash("alpha", alpha, "time", time));
    }

    /// <summary>
    /// Fades the alpha of the object's UI widgets and panels, and of its renderers' material
    /// colour, with those of its children unless "includechildren" is false.
    /// </summary>
    public static void FadeTo(GameObject target, Hashtable args)
    {
        Launch(target, Method.FadeTo, args);
    }

    public static void FadeFrom(GameObject target, float alpha, float time)
    {
        Launch(target, Method.FadeFrom, Hash("alpha", alpha, "time", time));
    }

    /// <summary>
    /// Sets the alpha at once, then fades back to each part's own alpha.
    /// </summary>
    public static void FadeFrom(GameObject target, Hashtable args)
    {
        Launch(target, Method.FadeFrom, args);
    }

    /// <summary>
    /// Changes the colour of the object's UI widgets and renderers, children included.
    /// </summary>
    public static void ColorTo(GameObject target, Color color, float time)
    {
        Launch(target, Method.ColorTo, Hash("color", color, "time", time));
    }

    /// <summary>
    /// Swells the scale by up to amount and lets it settle back, in a dying wobble.
    /// </summary>
    public static void PunchScale(GameObject target, Vector3 amount, float time)
    {
        Launch(target, Method.PunchScale, Hash("amount", amount, "time", time));
    }

    /// <summary>
    /// Jolts the position randomly by up to amount on each axis, less and less, then puts it
    /// back.
    /// </summary>
    public static void ShakePosition(GameObject target, Vector3 amount, float time)
    {
        Launch(target, Method.ShakePosition, Hash("amount", amount, "time", time));
    }

    /// <summary>
    /// Stops the object's tweens where they are, without their oncomplete.
    /// </summary>
    public static void Stop(GameObject target)
    {
        Stop(target, false);
    }

    public static void Stop(GameObject target, bool includechildren)
    {
        iTween[] tweens = includechildren ? target.GetComponentsInChildren<iTween>(true) : target.GetComponents<iTween>();
        for (int i = 0; i < tweens.Length; ++i)
        {
            tweens[i].Finish();
        }
    }

    /// <summary>
    /// Moves currentValue toward targetValue by a share of the gap each frame, so it slows as it
    /// closes in; a higher speed closes faster.
    /// </summary>
    public static float FloatUpdate(float currentValue, float targetValue, float speed)
    {
        float step = Mathf.Clamp01(speed * Time.deltaTime);
        return currentValue + (targetValue - currentValue) * step;
    }

    public static EasingFunction GetEasingFunction(EaseType easeType)
    {
        Func<float, float> curve = Curve(easeType);
        return (start, end, value) => start + (end - start) * curve(value);
    }

    // ---- set-up ----

    private static void Launch(GameObject target, Method method, Hashtable hash)
    {
        Dictionary<string, object> args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        foreach (DictionaryEntry entry in hash)
        {
            args[entry.Key.ToString()] = entry.Value;
        }

        iTween tween = target.AddComponent<iTween>();
        tween.Configure(method, args);
    }

    private void Configure(Method method, Dictionary<string, object> args)
    {
        this.method = method;
        this.args = args;
        duration = Math.Max(0f, GetFloat("time", DefaultTime));
        delayLeft = GetFloat("delay", 0f);
        ease = GetEasingFunction(GetEnum("easetype", DefaultEase));
        loopType = GetEnum("looptype", LoopType.none);
        isLocal = GetBool("islocal", false);

        // A From tween shows its starting state straight away, through any delay.
        switch (method)
        {
            case Method.MoveFrom:
                toVector = CurrentPosition();
                fromVector = Targeted("position", toVector);
                SetPosition(fromVector);
                break;
            case Method.ScaleFrom:
                toVector = transform.localScale;
                fromVector = Targeted("scale", toVector);
                transform.localScale = fromVector;
                break;
            case Method.FadeFrom:
                CollectColourTargets();
                float alpha = GetAlpha();
                foreach (ColourTarget part in colourTargets)
                {
                    part.To = part.Get();
                    part.From = WithAlpha(part.To, alpha);
                    part.Set(part.From);
                }
                break;
        }

        if (delayLeft <= 0f)
        {
            Begin();
        }
    }

    /// <summary>
    /// Runs when the delay is over: stops older tweens of the same kind, reads the starting
    /// values of a To tween, and calls onstart.
    /// </summary>
    private void Begin()
    {
        started = true;

        Kind kind = KindOf(method);
        iTween[] others = GetComponents<iTween>();
        for (int i = 0; i < others.Length; ++i)
        {
            iTween other = others[i];
            if (other != this && other.started && !other.finished && KindOf(other.method) == kind)
            {
                other.Finish();
            }
        }

        switch (method)
        {
            case Method.MoveTo:
                fromVector = CurrentPosition();
                toVector = Targeted("position", fromVector);
                break;
            case Method.ScaleTo:
                fromVector = transform.localScale;
                toVector = Targeted("scale", fromVector);
                break;
            case Method.RotateTo:
                fromVector = CurrentRotation();
                Vector3 wanted = Targeted("rotation", fromVector);
                toVector = new Vector3(
                    fromVector.x + ShortestTurn(fromVector.x, wanted.x),
                    fromVector.y + ShortestTurn(fromVector.y, wanted.y),
                    fromVector.z + ShortestTurn(fromVector.z, wanted.z));
                break;
            case Method.RotateBy:
                fromVector = CurrentRotation();
                toVector = fromVector + Targeted("amount", Vector3.zero) * 360f;
                break;
            case Method.PunchScale:
                fromVector = transform.localScale;
                toVector = GetVector("amount", Vector3.zero);
                break;
            case Method.ShakePosition:
                fromVector = CurrentPosition();
                toVector = GetVector("amount", Vector3.zero);
                shakeRandom = new System.Random();
                break;
            case Method.FadeTo:
                CollectColourTargets();
                float alpha = GetAlpha();
                foreach (ColourTarget part in colourTargets)
                {
                    part.From = part.Get();
                    part.To = WithAlpha(part.From, alpha);
                }
                break;
            case Method.ColorTo:
                CollectColourTargets();
                Color colour = args.ContainsKey("color") ? (Color)args["color"] : Color.white;
                foreach (ColourTarget part in colourTargets)
                {
                    part.From = part.Get();
                    part.To = colour;
                }
                break;
        }

        Call("onstart");
    }

    // ---- running ----

    private void Update()
    {
        if (finished)
        {
            return;
        }

        if (!started)
        {
            delayLeft -= Time.deltaTime;
            if (delayLeft > 0f)
            {
                return;
            }
            Begin();
            if (finished)
            {
                return;
            }
        }

        elapsed += Time.deltaTime;
        if (elapsed < duration)
        {
            Apply(elapsed / duration);
            Call("onupdate");
            return;
        }

        Apply(1f);
        Call("onupdate");
        switch (loopType)
        {
            case LoopType.loop:
                elapsed = 0f;
                Apply(0f);
                break;
            case LoopType.pingPong:
                elapsed = 0f;
                reversed = !reversed;
                break;
            default:
                Finish();
                Call("oncomplete");
                break;
        }
    }

    /// <summary>
    /// Shows the tween at progress, the fraction of its time gone by (0 to 1).
    /// </summary>
    private void Apply(float progress)
    {
        if (reversed)
        {
            progress = 1f - progress;
        }

        float eased = ease(0f, 1f, progress);
        switch (method)
        {
            case Method.MoveTo:
            case Method.MoveFrom:
                SetPosition(Vector3.LerpUnclamped(fromVector, toVector, eased));
                break;
            case Method.ScaleTo:
            case Method.ScaleFrom:
                transform.localScale = Vector3.LerpUnclamped(fromVector, toVector, eased);
                break;
            case Method.RotateTo:
            case Method.RotateBy:
                SetRotation(Vector3.LerpUnclamped(fromVector, toVector, eased));
                break;
            case Method.PunchScale:
                // A wobble of two swings that dies away to nothing at the end.
                float swing = Mathf.Sin(progress * 4f * Mathf.PI) * (1f - progress);
                transform.localScale = fromVector + toVector * swing;
                break;
            case Method.ShakePosition:
                float strength = 1f - progress;
                Vector3 offset = progress >= 1f ? Vector3.zero : new Vector3(
                    toVector.x * strength * RandomSigned(),
                    toVector.y * strength * RandomSigned(),
                    toVector.z * strength * RandomSigned());
                SetPosition(fromVector + offset);
                break;
            case Method.FadeTo:
            case Method.FadeFrom:
            case Method.ColorTo:
                foreach (ColourTarget part in colourTargets)
                {
                    part.Set(LerpColour(part.From, part.To, eased));
                }
                break;
        }
    }

    private void Finish()
    {
        if (finished)
        {
            return;
        }
        finished = true;
        Destroy(this);
    }

    /// <summary>
    /// Calls the named callback on its target with its params, if one was given.
    /// </summary>
    private void Call(string callback)
    {
        object name;
        if (!args.TryGetValue(callback, out name) || !(name is string) || string.IsNullOrEmpty((string)name))
        {
            return;
        }

        object targetValue;
        GameObject receiver = args.TryGetValue(callback + "target", out targetValue) ? targetValue as GameObject : null;
        if (receiver == null)
        {
            receiver = gameObject;
        }

        object parameter;
        if (args.TryGetValue(callback + "params", out parameter) && parameter != null)
        {
            receiver.SendMessage((string)name, parameter, SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            receiver.SendMessage((string)name, SendMessageOptions.DontRequireReceiver);
        }
    }

    // ---- what a tween acts on ----

    private static Kind KindOf(Method method)
    {
        switch (method)
        {
            case Method.MoveTo:
            case Method.MoveFrom:
            case Method.ShakePosition:
                return Kind.Position;
            case Method.ScaleTo:
            case Method.ScaleFrom:
            case Method.PunchScale:
                return Kind.Scale;
            case Method.RotateTo:
            case Method.RotateBy:
                return Kind.Rotation;
            default:
                return Kind.Colour;
        }
    }

    private Vector3 CurrentPosition()
    {
        return isLocal ? transform.localPosition : transform.position;
    }

    private void SetPosition(Vector3 position)
    {
        if (isLocal)
        {
            transform.localPosition = position;
        }
        else
        {
            transform.position = position;
        }
    }

    private Vector3 CurrentRotation()
    {
        return isLocal ? transform.localEulerAngles : transform.rotation.eulerAngles;
    }

    private void SetRotation(Vector3 euler)
    {
        if (isLocal)
        {
            transform.localEulerAngles = euler;
        }
        else
        {
            transform.rotation = Quaternion.Euler(euler);
        }
    }

    /// <summary>
    /// Widgets and panels take the alpha (widgets also the colour); renderers take their
    /// material's colour, when the named colour is the material's main one.
    /// </summary>
    private void CollectColourTargets()
    {
        colourTargets.Clear();
        bool children = GetBool("includechildren", true);

        if (method == Method.ColorTo)
        {
            UIWidget[] widgets = children ? GetComponentsInChildren<UIWidget>(true) : GetComponents<UIWidget>();
            foreach (UIWidget widget in widgets)
            {
                UIWidget w = widget;
                colourTargets.Add(new ColourTarget(() => w.color, c => w.color = c));
            }
        }
        else
        {
            UIRect[] rects = children ? GetComponentsInChildren<UIRect>(true) : GetComponents<UIRect>();
            foreach (UIRect rect in rects)
            {
                UIRect r = rect;
                colourTargets.Add(new ColourTarget(() => new Color(1f, 1f, 1f, r.alpha), c => r.alpha = c.a));
            }
        }

        string colourName = GetString("namedcolorvalue", DefaultColourName);
        if (colourName == DefaultColourName)
        {
            Renderer[] renderers = children ? GetComponentsInChildren<Renderer>(true) : GetComponents<Renderer>();
            foreach (Renderer renderer in renderers)
            {
                Renderer r = renderer;
                colourTargets.Add(new ColourTarget(() => r.material.color, c => r.material.color = c));
            }
        }
    }

    private class ColourTarget
    {
        public readonly Func<Color> Get;
        public readonly Action<Color> Set;
        public Color From;
        public Color To;

        public ColourTarget(Func<Color> get, Action<Color> set)
        {
            Get = get;
            Set = set;
        }
    }

    // ---- argument reading ----

    /// <summary>
    /// The vector under name (or the start vector), with any "x", "y" and "z" given replacing
    /// its parts.
    /// </summary>
    private Vector3 Targeted(string name, Vector3 start)
    {
        Vector3 result = GetVector(name, start);
        result.x = GetFloat("x", result.x);
        result.y = GetFloat("y", result.y);
        result.z = GetFloat("z", result.z);
        return result;
    }

    private Vector3 GetVector(string name, Vector3 fallback)
    {
        object value;
        if (args.TryGetValue(name, out value) && value is Vector3)
        {
            return (Vector3)value;
        }
        return fallback;
    }

    private float GetAlpha()
    {
        foreach (string name in new[] { "alpha", "a", "amount" })
        {
            object value;
            if (args.TryGetValue(name, out value) && value != null)
            {
                return Convert.ToSingle(value);
            }
        }
        return 0f;
    }

    private float GetFloat(string name, float fallback)
    {
        object value;
        return args.TryGetValue(name, out value) && value != null ? Convert.ToSingle(value) : fallback;
    }

    private bool GetBool(string name, bool fallback)
    {
        object value;
        return args.TryGetValue(name, out value) && value != null ? Convert.ToBoolean(value) : fallback;
    }

    private string GetString(string name, string fallback)
    {
        object value;
        return args.TryGetValue(name, out value) && value != null ? value.ToString() : fallback;
    }

    private T GetEnum<T>(string name, T fallback) where T : struct
    {
        object value;
        if (!args.TryGetValue(name, out value) || value == null)
        {
            return fallback;
        }
        return value is T ? (T)value : (T)Enum.Parse(typeof(T), value.ToString(), true);
    }

    // ---- maths ----

    private static Color LerpColour(Color from, Color to, float t)
    {
        return new Color(
            from.r + (to.r - from.r) * t,
            from.g + (to.g - from.g) * t,
            from.b + (to.b - from.b) * t,
            from.a + (to.a - from.a) * t);
    }

    private static Color WithAlpha(Color colour, float alpha)
    {
        return new Color(colour.r, colour.g, colour.b, alpha);
    }

    /// <summary>
    /// The turn from one angle to another that goes the short way, between -180 and 180.
    /// </summary>
    private static float ShortestTurn(float from, float to)
    {
        float turn = (to - from) % 360f;
        if (turn > 180f)
        {
            turn -= 360f;
        }
        else if (turn < -180f)
        {
            turn += 360f;
        }
        return turn;
    }

    private float RandomSigned()
    {
        return (float)(shakeRandom.NextDouble() * 2.0 - 1.0);
    }

    /// <summary>
    /// The easing curves on 0..1, each going from 0 at the start to 1 at the end.
    /// </summary>
    private static Func<float, float> Curve(EaseType easeType)
    {
        const float back = 1.70158f;
        const float backInOut = back * 1.525f;

        switch (easeType)
        {
            case EaseType.easeInQuad:
                return t => t * t;
            case EaseType.easeOutQuad:
                return t => 1f - (1f - t) * (1f - t);
            case EaseType.easeInOutQuad:
                return t => t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
            case EaseType.easeInCubic:
                return t => t * t * t;
            case EaseType.easeOutCubic:
                return t => 1f - Mathf.Pow(1f - t, 3f);
            case EaseType.easeInOutCubic:
                return t => t < 0.5f ? 4f * t * t * t : 1f - 4f * Mathf.Pow(1f - t, 3f);
            case EaseType.easeInQuart:
                return t => Mathf.Pow(t, 4f);
            case EaseType.easeOutQuart:
                return t => 1f - Mathf.Pow(1f - t, 4f);
            case EaseType.easeInQuint:
                return t => Mathf.Pow(t, 5f);
            case EaseType.easeOutQuint:
                return t => 1f - Mathf.Pow(1f - t, 5f);
            case EaseType.easeOutSine:
                return t => Mathf.Sin(t * Mathf.PI / 2f);
            case EaseType.easeInOutSine:
                return t => (1f - Mathf.Cos(t * Mathf.PI)) / 2f;
            case EaseType.easeInExpo:
                return t => t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
            case EaseType.easeOutExpo:
                return t => t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
            case EaseType.easeInCirc:
                return t => 1f - Mathf.Sqrt(Math.Max(0f, 1f - t * t));
            case EaseType.easeOutCirc:
                return t => Mathf.Sqrt(Math.Max(0f, 1f - (1f - t) * (1f - t)));
            case EaseType.easeInOutCirc:
                return t => t < 0.5f
                    ? (1f - Mathf.Sqrt(Math.Max(0f, 1f - 4f * t * t))) / 2f
                    : (1f + Mathf.Sqrt(Math.Max(0f, 1f - 4f * (1f - t) * (1f - t)))) / 2f;
            case EaseType.easeInBounce:
                return t => 1f - BounceOut(1f - t);
            case EaseType.easeOutBounce:
                return BounceOut;
            case EaseType.easeInBack:
                return t => t * t * ((back + 1f) * t - back);
            case EaseType.easeOutBack:
                return t =>
                {
                    float u = t - 1f;
                    return 1f + u * u * ((back + 1f) * u + back);
                };
            case EaseType.easeInOutBack:
                return t =>
                {
                    if (t < 0.5f)
                    {
                        float u = 2f * t;
                        return u * u * ((backInOut + 1f) * u - backInOut) / 2f;
                    }
                    float v = 2f * t - 2f;
                    return (v * v * ((backInOut + 1f) * v + backInOut) + 2f) / 2f;
                };
            default:
                return t => t;
        }
    }

    /// <summary>
    /// Falls to 1 and bounces three times, each bounce lower.
    /// </summary>
    private static float BounceOut(float t)
    {
        const float scale = 7.5625f;
        const float span = 2.75f;

        if (t < 1f / span)
        {
            return scale * t * t;
        }
        if (t < 2f / span)
        {
            t -= 1.5f / span;
            return scale * t * t + 0.75f;
        }
        if (t < 2.5f / span)
        {
            t -= 2.25f / span;
            return scale * t * t + 0.9375f;
        }
        t -= 2.625f / span;
        return scale * t * t + 0.984375f;
    }
}
