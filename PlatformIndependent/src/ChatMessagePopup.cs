/*
 * Shows one chat message at a time in a bubble: Show fills the label and starts ShowCoroutine,
 * which fades the background in while sliding it, holds, fades and slides it out, then waits a
 * cooldown before the popup takes another message. IsShowing and RunningAnimation are the state
 * they share, and HideChatMessage stops the coroutine, hides the bubble and clears IsShowing so
 * Show works again.
 */
using UnityEngine;

/// <summary>
/// A UI element in the shape of a chat bubble that shows chat messages and makes them go away.
/// </summary>
public class ChatMessagePopup : GWMenuChild
{
	public UILabel			MessageText;
	public UISprite			Background;

	public Vector3			FadeMovement			= new Vector3(0, -50.0f, 0);
	public float			FadeTime				= 0.5f;
	public float			CooldownTime			= 0.3f;
	Vector3					StartPosition			= Vector3.zero;

	public Transform		MyTransform				{ get; private set; }
	public bool				IsShowing				{ get; private set; }

	WaitForSeconds			cooldownTimeYeild;
	Coroutine				RunningAnimation;

	public float Alpha		{ get => Background.alpha; set => Background.alpha = value; }

	public void Awake()
	{
		Alpha = 0;
		MyTransform = transform;
		StartPosition = MyTransform.localPosition;
		// Built once here, so changing CooldownTime after Awake does not change the cooldown.
		cooldownTimeYeild = new WaitForSeconds(CooldownTime);
		MessageText.useEmojis = true;
	}

	public void HideChatMessage()
	{
		if (RunningAnimation != null)
		{
			StopCoroutine(RunningAnimation);
			RunningAnimation = null;
		}

		if (Background != null)
		{
			Alpha = 0;
		}

		IsShowing = false;
	}

	/// <summary>
	/// Play a chat message popup
	/// </summary>
	public Coroutine Show(NewChat.Message message, float duration = 3.0f, bool autoDestroy = false)
	{
		//If already showing ignore new message
		if (IsShowing)
		{
			// Messages that arrive during an animation are dropped, not queued, and the caller
			// gets null instead of a coroutine.
			return null;
		}

		if(GWGameState.Inst.UserData.IsUserBlocked(message.UserId))
		{
			return null;
		}

		MessageText.text = HelperFunctions.FormatChatMessage(message);
		Alpha = 0;
		MyTransform.localPosition = StartPosition;
		RunningAnimation = StartCoroutine(ShowCoroutine(duration, autoDestroy));
		return RunningAnimation;
	}

	System.Collections.IEnumerator ShowCoroutine(float duration, bool autoDestroy)
	{
		// This is set inside the coroutine, but StartCoroutine runs it up to its first yield, so
		// IsShowing is already true when Show returns.
		IsShowing = true;

		// With the default FadeMovement of (0, -50, 0) this raises the popup 50 units above
		// StartPosition.
		transform.localPosition -= FadeMovement;

		//Start fade animation normally
		HelperFunctions.FadeWidget(Background, Background.alpha, 1.0f, FadeTime);
		yield return HelperFunctions.MoveToTransform(Background.cachedTransform,
			new Vector3(MyTransform.localPosition.x + FadeMovement.x, MyTransform.localPosition.y + FadeMovement.y),
			FadeTime);

		yield return new WaitForSeconds(FadeTime + duration);

		HelperFunctions.FadeWidget(Background, Background.alpha, 0.0f, FadeTime);
		yield return HelperFunctions.MoveToTransform(Background.cachedTransform,
			new Vector3(MyTransform.localPosition.x + FadeMovement.x, MyTransform.localPosition.y - FadeMovement.y),
			FadeTime);

		// The fade is never yielded on, so this waits for the alpha itself to reach zero before
		// the cooldown starts.
		while (Alpha > 0.0f)
			yield return null;

		yield return cooldownTimeYeild;

		RunningAnimation = null;
		IsShowing = false;
		if (autoDestroy)
			Destroy(gameObject);
	}
}
