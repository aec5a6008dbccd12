using UnityEngine;

namespace ZendaRa {
public class TimeManager
{
	/// <summary>
	/// Set to <b>false</b> to disable the time scale control (default <b>true</b>).
	/// </summary>
	public static bool applyTimeScale
	{
		protected get { return s_ApplyTimeScale; }
		set { s_ApplyTimeScale = value; RefreshTimeScale(); }
	}

	/// <summary>
	/// Getter/setter serving <see cref="Time.timeScale"/>.
	/// </summary>
	public static float timeScale
	{
		get
		{
			// Check if our timeScale is set
			s_timeScale = s_timeScale ?? Time.timeScale;
			return (float)s_timeScale; 
		}
		set { s_timeScale = value; RefreshTimeScale(); }
	}
	
	/// <summary>
	/// Getter/setter serving <see cref="Time.fixedDeltaTime"/>.
	/// </summary>
	public static float fixedDeltaTime
	{
		get
		{
			// Check if our fixedDeltaTime is set
			s_fixedDeltaTime = s_fixedDeltaTime ?? Time.fixedDeltaTime;
			return (float)s_fixedDeltaTime;
		}
		set { s_fixedDeltaTime = value; RefreshTimeScale(); }
	}
	
	/// <summary>
	/// Getter/setter for debugging time control.
	/// </summary>
	public static float debugTimeScale
	{
		get { return s_DebugTimeScale; }
		set { s_DebugTimeScale = value; RefreshTimeScale(); }
	}

	/// <summary>
	/// Refreshs the time scale based on time scale settings.
	/// </summary>
	protected static void RefreshTimeScale()
	{
		float gameTime = applyTimeScale ? timeScale : 1f;

		Time.fixedDeltaTime = gameTime * fixedDeltaTime * debugTimeScale;
		Time.timeScale = gameTime * debugTimeScale;
	}


	///  Backing variables for the getters/setters.
	private static float? s_timeScale = 1f;
	private static float? s_fixedDeltaTime;
	private static float s_DebugTimeScale = 1f;
	private static bool s_ApplyTimeScale = true;
}
}
