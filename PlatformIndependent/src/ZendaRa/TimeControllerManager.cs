using UnityEngine;

namespace ZendaRa {
[AddComponentMenu("Scripts/Common Library/Time Controller Manager")]
public class TimeControllerManager : MonoBehaviour 
{
	/// <summary>
	/// If <b>true</b> then the <see cref="TimeControllerManager"/> will
	/// automatically check for the debug key presses.
	/// </summary>
	public bool			autoCheckInput = true;
	/// <summary>
	/// Seting the maximum time scale that can be reached.
	/// </summary>
	[SerializeField]
	private float		m_MaxTimeScale = 8f;

	/// <summary>
	/// Ensures the user cannot slow down way too much.
	/// </summary>
	private static readonly float s_MinTimeThreshold = 1f/8f;

	private bool m_ManuallyCheckedInput;

	/// <summary>
	/// Singleton instance of the Time Controller
	/// </summary>
	public static TimeControllerManager instance { get; private set; }

	protected void Start()
	{
		if ( instance == null || this == instance ) {
			instance = this;
		}
	}

	protected void Destory()
	{
		if ( this == instance ) {
			instance = null;
		}
	}

	protected void Update()
	{
		if (autoCheckInput)
		{
			if (!m_ManuallyCheckedInput) CheckInput();
		}
		m_ManuallyCheckedInput = false;

		ApplyControlFlags();
	}

	/// <summary>
	/// Checks the input for keyboard changes.
	/// </summary>
	/// <returns>Returns <b>true</b> if an input was detected.</returns>
	public bool CheckInput()
	{
		bool inputDetected = false;

		if (UnityEngine.Input.GetKeyDown(KeyCode.Home))
		{
			ResetTime();
			inputDetected = true;
		}
		else if (UnityEngine.Input.GetKeyDown(KeyCode.End))
		{
			StopTime();
			inputDetected = true;
		}
		else if (UnityEngine.Input.GetKeyDown(KeyCode.PageDown))
		{
			SlowDown();
			inputDetected = true;
		}
		else if (UnityEngine.Input.GetKeyDown(KeyCode.PageUp))
		{
			SpeedUp();
			inputDetected = true;
		}
		else if (UnityEngine.Input.GetKeyDown(KeyCode.Insert))
		{
			MaxSpeed();
			inputDetected = true;
		}
		m_ManuallyCheckedInput = true;
		return inputDetected;
	}

	/// <summary>
	/// Checks the input with an optional flags for input checking modifiers.
	/// </summary>
	/// <param name="shift">If <b>true</b> then shift key has to be pressed.</param>
	/// <param name="ctrl">If <b>true</b> then ctrl key has to be pressed.</param>
	/// <param name="alt">If <b>true</b> then alt key has to be pressed.</param>
	/// <returns>Returns <b>true</b> if an input was detected.</returns>
	public bool CheckInput(bool shift, bool ctrl, bool alt)
	{
		bool enabled = false;
		bool inputDetected = false;

		if (!shift && !ctrl && !alt)
		{
			// no modifiers needed, use the default
			inputDetected = CheckInput();
		}
		else
		{
			enabled = true;

			// shift modifier
			if (shift) enabled &= (UnityEngine.Input.GetKey(KeyCode.LeftShift) || UnityEngine.Input.GetKey(KeyCode.RightShift));
			// ctrl modifier
			if (ctrl) enabled &= (UnityEngine.Input.GetKey(KeyCode.LeftControl) || UnityEngine.Input.GetKey(KeyCode.RightControl));
			// alt modifier
			if (alt) enabled &= (UnityEngine.Input.GetKey(KeyCode.LeftAlt) || UnityEngine.Input.GetKey(KeyCode.RightAlt));
		}

		if (enabled)
		{
			// check the actual input
			if (UnityEngine.Input.GetKey(KeyCode.Home))
			{
				ResetTime();
				inputDetected = true;
			}
			else if (UnityEngine.Input.GetKey(KeyCode.End))
			{
				StopTime();
				inputDetected = true;
			}
			else if (UnityEngine.Input.GetKeyDown(KeyCode.PageDown))
			{
				SlowDown();
				inputDetected = true;
			}
			else if (UnityEngine.Input.GetKeyDown(KeyCode.PageUp))
			{
				SpeedUp();
				inputDetected = true;
			}
			else if (UnityEngine.Input.GetKey(KeyCode.Insert))
			{
				MaxSpeed();
				inputDetected = true;
			}
		}
		m_ManuallyCheckedInput = true;
		return inputDetected;
	}

	// -------------- Public functions, which are part of the API -------------- //

	/// <summary>
	/// Stops the time completetly.
	/// </summary>
	public void StopTime()
	{
		m_ControlFlags = ControlFlags.Stop;
	}

	/// <summary>
	/// Resets the time to default timing.
	/// </summary>
	public void ResetTime()
	{
		m_ControlFlags = ControlFlags.Reset;
	}

	/// <summary>
	/// Reduces the time flow speed.
	/// </summary>
	public void SlowDown()
	{
		m_ControlFlags = ControlFlags.Decrease;
	}

	/// <summary>
	/// Accelerates the time flow up to the <see cref="m_MaxTimeScale"/>.
	/// </summary>
	public void SpeedUp()
	{
		m_ControlFlags = ControlFlags.Increase;
	}

	/// <summary>
	/// Sets the time flow to maximum speed.
	/// </summary>
	public void MaxSpeed()
	{
		m_ControlFlags = ControlFlags.MaxSpeed;
	}

	// -------------- Private functions, which implement control functionality -------------- //

	/// <summary>
	/// Internal flags used for delaying control input.
	/// </summary>
	private ControlFlags m_ControlFlags;
	[System.Flags]
	private enum ControlFlags
	{
		None		=	0,
		Stop		=	1 << 0,
		Reset		=	1 << 1,
		Decrease	=	1 << 2,
		Increase	=	1 << 3,
		MaxSpeed	=	1 << 4
	}
	
	/// <summary>
	/// Applies the control flags.
	/// </summary>
	private void ApplyControlFlags()
	{
		if ((m_ControlFlags & ControlFlags.Stop) == ControlFlags.Stop)
		{
			TimeManager.debugTimeScale = 0;
			m_ControlFlags &= ~ControlFlags.Stop;
		}
		if ((m_ControlFlags & ControlFlags.Reset) == ControlFlags.Reset)
		{
			TimeManager.debugTimeScale = 1;
			m_ControlFlags &= ~ControlFlags.Reset;
		}
		if ((m_ControlFlags & ControlFlags.Decrease) == ControlFlags.Decrease)
		{
			// Decrease speed, make sure we don't go below threshold
			float invTime = TimeManager.debugTimeScale * 0.5f;
			if ( invTime < s_MinTimeThreshold ) invTime = 0;
			TimeManager.debugTimeScale = invTime;

			m_ControlFlags &= ~ControlFlags.Decrease;
		}
		if ((m_ControlFlags & ControlFlags.Increase) == ControlFlags.Increase)
		{
			// Increase speed, make sure we don't overshoot (see if statement below)
			float timeFlow = TimeManager.debugTimeScale * 2f;
			if (timeFlow <= 0) timeFlow = s_MinTimeThreshold;
			if (timeFlow > m_MaxTimeScale) timeFlow = m_MaxTimeScale;
			TimeManager.debugTimeScale = timeFlow;

			m_ControlFlags &= ~ControlFlags.Increase;
		}
		if ((m_ControlFlags & ControlFlags.MaxSpeed) == ControlFlags.MaxSpeed)
		{
			TimeManager.debugTimeScale = m_MaxTimeScale;
			
			m_ControlFlags &= ~ControlFlags.MaxSpeed;
		}
	}
}
}
