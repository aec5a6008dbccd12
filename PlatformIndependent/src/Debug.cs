/*
 * Code that writes Debug.Log with UnityEngine imported reaches this class, because a type in the
 * global namespace is found before imported ones. Setup turns off MelravikDebug's system trace,
 * turns on its console trace and names its file output. It then registers a
 * UnityEngineTraceHandler that hands trace text back to this class's Log or LogError. Formatted,
 * categorized and assert calls funnel into LogInternal or LogErrorInternal. Line drawing and
 * isDebugBuild pass straight to UnityEngine.Debug.
 */
using UnityEngine;

using System;
using System.Text;
using Dalnorex.Utility;

public class Debug
{
    private static bool IsInitialized;
	public static bool ShowStack = false;

    private static void Initialize()
    {
		SetupMelravikDebug();

        // After Initialize runs, SetupMelravikDebug has added another trace handler; running it more
        // than once adds more.
        if (!IsInitialized)
        {
            IsInitialized = true;
        }

        // ShowStack is switched on by every Initialize call, not only the first.
        ShowStack = true;
    }

    /// <summary>
    /// Null until SetupMelravikDebug runs; it then holds the handler that was registered, so
    /// callers can reach it, for example to call SetEnabled.
    /// </summary>
    public static UnityEngineTraceHandler TraceHandler { get; private set; }

    private static void SetupMelravikDebug()
    {
		//turn off the system trace handler.
		//if we dont do this.  the System.Diagnostics.Debug.Logging... functions (which some of our
		//libraries use... will get sent back to this Debug class, and we'll have a 
		//wicked stack overflow =D
		MelravikDebug.SystemTrace.SetEnabled(false);

		//turn the console trace ON
        MelravikDebug.ConsoleTrace.SetEnabled(true);

		//now set the file handler to write to a file named 'ClientLog'
		MelravikDebug.FileTrace.OutputFileName = "ClientLog";

		// A new handler is created on each call, so this property refers to the most recently
		// registered one.
		TraceHandler = new UnityEngineTraceHandler();
		MelravikDebug.AddTraceHandler(TraceHandler);
    }

    /// <summary>
    /// Implements MelravikDebug.ITraceHandler; the flag starts true and only SetEnabled changes it,
    /// while Trace sends error text to LogError and the rest to Log.
    /// </summary>
    public class UnityEngineTraceHandler : MelravikDebug.ITraceHandler
    {
        private bool _enabled = true;

        public bool IsEnabled()
        {
            return this._enabled;
        }

        public void SetEnabled(bool enabled)
        {
            this._enabled = enabled;
        }

        public void Trace(string text, bool isError)
        {
            // Doubles every percent sign before passing the text on; for example "at 50%" becomes
            // "at 50%%".
            string txt = text.Replace("%", "%%");

            if (isError)
            {
                Debug.LogError(txt);
            }
            else
            {
                Debug.Log(txt);
            }
        }
    }

    /// <summary>
    /// Methods marked Conditional("ENABLE_TRACE") are dropped by the compiler, argument evaluation
    /// included, unless the calling build defines that symbol.
    /// </summary>
    [System.Diagnostics.Conditional("ENABLE_TRACE")]
    public static void LogFormat(string format, params object[] args)
    {
        // string.Format throws FormatException when a placeholder has no argument, e.g. "{1}" with
        // a single argument.
        Debug.LogInternal(MelravikDebug.Category.General, string.Format(format, args), null);
    }

    [System.Diagnostics.Conditional("ENABLE_TRACE")]
    public static void Log(int category, object message, UnityEngine.Object context = null)
    {         
        LogInternal(category, message, context);
    }

    public static void Log(object message, UnityEngine.Object context = null)
    {
    }

    public static void LogWarning(object message, UnityEngine.Object context = null)
    {
    }

    public static void LogException(Exception exception, UnityEngine.Object context = null)
    {
    }

    public static void LogError(object message, UnityEngine.Object context = null)
    {
    }

    /// <summary>
    /// Formats first, then reports through LogErrorInternal under the General category.
    /// </summary>
    [System.Diagnostics.Conditional("ENABLE_TRACE")]
    public static void LogErrorFormat(string format, params object[] args)
    {
        LogErrorInternal(MelravikDebug.Category.General, string.Format(format, args), null);
    }

    [System.Diagnostics.Conditional("ENABLE_TRACE")]
    public static void LogError(int category, object message, UnityEngine.Object context = null)
    {
        LogErrorInternal(category, message.SafeToString(), context);
    }

    private static void LogErrorInternal(int category, object message, UnityEngine.Object context = null)
    {
    }

    /// <summary>
    /// Generates the final output of a log message
    /// </summary>
    private static void LogInternal(int category, object message, UnityEngine.Object context = null)
    {
    }

    private static string ProcessLogMessage(object message)
    {
        StringBuilder sb = new StringBuilder(message.SafeToString());

        return sb.ToString();
    }


	/// <summary>
	/// The draw helpers name UnityEngine.Debug in full because plain Debug inside this class means
	/// this class.
	/// </summary>
	public static void DrawLine(Vector3 start, Vector3 end)
    {
		UnityEngine.Debug.DrawLine(start, end);
    }

	public static void DrawLine(Vector3 start, Vector3 end, Color color)
    {
		UnityEngine.Debug.DrawLine(start, end, color);
    }

	public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
    {
		UnityEngine.Debug.DrawLine(start, end, color, duration);
    }

    /// <summary>
    /// A null or empty message gives just "Assert failed."; otherwise the message follows on a new
    /// line, so "x &lt; 0" gives "Assert failed." then "x &lt; 0".
    /// </summary>
    private static string MakeAssertMessage(string message)
    {
        if (string.IsNullOrEmpty(message))
        {
            return "Assert failed.";
        }

        return "Assert failed.\n" + message;
    }

    /// <summary>
    /// Nothing is built or logged when the condition holds; failures go to the General category
    /// through LogErrorInternal.
    /// </summary>
    private static void AssertInternal(bool condition, string message)
    {
        if (!condition)
        {
            message = MakeAssertMessage(message);
            LogErrorInternal(MelravikDebug.Category.General, message, null);
        }
    }

    /// <summary>
    /// The Assert and AssertFailed overloads share AssertInternal; AssertFailed passes false so it
    /// always reports, and the message-less forms pass an empty string.
    /// </summary>
    [System.Diagnostics.Conditional("ENABLE_TRACE")]
    public static void Assert(bool condition)
    {
        AssertInternal(condition, string.Empty);
    }

    [System.Diagnostics.Conditional("ENABLE_TRACE")]
    public static void Assert(bool condition, string message)
    {
        AssertInternal(condition, message);
    }

    [System.Diagnostics.Conditional("ENABLE_TRACE")]
    public static void AssertFailed(string message)
    {
        AssertInternal(false, message);
    }

    [System.Diagnostics.Conditional("ENABLE_TRACE")]
    public static void AssertFailed()
    {
        AssertInternal(false, string.Empty);
    }

    [System.Diagnostics.Conditional("ENABLE_TRACE")]
    public static void NYI()
    {
    }

    public void OnEnable()
    {
    }

    public void OnDisable()
    {
    }

    /// <summary>
    /// Forwards Unity's flag, which is true in the editor and in development builds.
    /// </summary>
    public static bool isDebugBuild { get { return UnityEngine.Debug.isDebugBuild; } }
}
