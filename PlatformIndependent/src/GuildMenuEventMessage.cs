/*
 * A guild message popup that shows a title and a message (both given as text ids) and plays an
 * iTween intro and exit animation. InitialiseMenuData puts the InitData strings on the two labels.
 * OnPush shows the object and starts AnimateIn. After that, a confirm or back press starts
 * AnimateOut, which pops the active menu once its duration has passed. The IsBusy flag is shared
 * by both coroutines and the input handler, so presses are ignored while either animation is
 * running.
 */
using System.Collections;
using UnityEngine;

public class GuildMenuEventMessage : GWMenu
{
	public class InitData : GWMenuData
	{
		public string Title;
		public string Message;

		public InitData(string title, string message)
		{
			Title = title;
			Message = message;
		}
	}

	public UILabel TitleLabel;
	public UILabel MessageLabel;
	public UISprite BkgIcon;
	public UISprite BkgLabel;
	public UITexture BkgFiller;

	/// <summary>
	/// Set true by AnimateIn and AnimateOut while they run; while it is true, OnControllerEvent
	/// does nothing.
	/// </summary>
	private bool IsBusy = false;

	public float AnimateInDuration = 1f;
	public float AnimateOutDuration = 0.5f;

	public override void InitialiseMenuData(GWMenuData menuData)
	{
		InitData initData = menuData as InitData;
		if (initData != null)
		{
			TitleLabel.TextId(initData.Title);
			MessageLabel.TextId(initData.Message);
		}
	}

	public override void OnPush()
	{
		base.OnPush();

		gameObject.SetActive(true);

		// Clears a busy flag an earlier showing may have left set. AnimateIn sets it again at
		// once, because StartCoroutine runs the body up to its first yield before returning.
		IsBusy = false;
		StartCoroutine(AnimateIn());
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		// Every path through this handler returns true, whether or not it acted on the event.
		if (IsBusy)
		{
			return true;
		}

		if (controllerEvent.IsConfirmButton || controllerEvent.IsBackButton)
		{
			// AnimateOut sets IsBusy before its first yield, so a second press cannot start
			// another exit.
			StartCoroutine(AnimateOut());
		}
		return true;
	}

	private IEnumerator AnimateIn()
	{
		IsBusy = true;

		// With the default 1s duration: the icon starts after 0.1s, the labels after 0.15s, fades
		// take 0.3s and slides take 0.8s. The last slide ends at 0.95s, before the 1s wait
		// finishes.
		float bkgFadeTime = AnimateInDuration * 0.1f;
		float labelDelayTime = bkgFadeTime + AnimateInDuration * 0.05f;
		float fadeInTime = AnimateInDuration * 0.3f;
		float moveTime = AnimateInDuration * 0.8f;

		Color titleColor = TitleLabel.color;
		// FadeTo animates from the current alpha. Zeroing it first keeps the labels hidden during
		// their delay instead of visible and then fading.
		titleColor.a = 0f;
		TitleLabel.color = titleColor;

		Color msgCol = MessageLabel.color;
		msgCol.a = 0f;
		MessageLabel.color = msgCol;

		// FadeFrom animates from alpha 0 back to the sprite's present alpha.
		iTween.FadeFrom(BkgIcon.gameObject, iTween.Hash("alpha", 0f, "time", fadeInTime, "delay", bkgFadeTime));
		iTween.FadeFrom(BkgLabel.gameObject, iTween.Hash("alpha", 0f, "time", fadeInTime, "delay", labelDelayTime));
		iTween.FadeTo(TitleLabel.gameObject, iTween.Hash("alpha", 1f, "time", fadeInTime, "delay", labelDelayTime));
		iTween.FadeTo(MessageLabel.gameObject, iTween.Hash("alpha", 1f, "time", fadeInTime, "delay", labelDelayTime));

		// MoveFrom starts each background 150 local units lower. It eases up to its set position,
		// and easeOutBack makes it overshoot slightly.
		iTween.MoveFrom(BkgIcon.gameObject, iTween.Hash("islocal", true, "y", BkgIcon.transform.localPosition.y - 150f, "easetype", iTween.EaseType.easeOutBack, "time", moveTime, "delay", bkgFadeTime));
		iTween.MoveFrom(BkgLabel.gameObject, iTween.Hash("islocal", true, "y", BkgLabel.transform.localPosition.y - 150f, "easetype", iTween.EaseType.easeOutBack, "time", moveTime, "delay", labelDelayTime));

		yield return new WaitForSeconds(AnimateInDuration);

		IsBusy = false;
	}

	private IEnumerator AnimateOut()
	{
		IsBusy = true;
		
		// With the default 0.5s: fades last 0.15s after a 0.35s delay, so they finish just as the
		// 0.5s wait ends.
		float fadeOutTime = AnimateOutDuration * 0.3f;
		float fadeOutDelayTime = AnimateOutDuration - fadeOutTime;
		float moveTime = AnimateOutDuration;

		iTween.FadeTo(BkgIcon.gameObject, iTween.Hash("alpha", 0f, "time", fadeOutTime, "delay", fadeOutDelayTime));
		iTween.FadeTo(BkgLabel.gameObject, iTween.Hash("alpha", 0f, "time", fadeOutTime, "delay", fadeOutDelayTime));
		iTween.FadeTo(TitleLabel.gameObject, iTween.Hash("alpha", 0f, "time", fadeOutTime, "delay", fadeOutDelayTime));
		iTween.FadeTo(MessageLabel.gameObject, iTween.Hash("alpha", 0f, "time", fadeOutTime, "delay", fadeOutDelayTime));

		// Slides the backgrounds 150 units up from where they are now. easeInBack pulls them back
		// a little before they move away.
		iTween.MoveTo(BkgIcon.gameObject, iTween.Hash("islocal", true, "y", BkgIcon.transform.localPosition.y + 150f, "easetype", iTween.EaseType.easeInBack, "time", moveTime));
		iTween.MoveTo(BkgLabel.gameObject, iTween.Hash("islocal", true, "y", BkgLabel.transform.localPosition.y + 150f, "easetype", iTween.EaseType.easeInBack, "time", moveTime, "delay", AnimateOutDuration * 0.05f));

		yield return new WaitForSeconds(AnimateOutDuration);
		
		// Pops only after the wait, so the exit animation can play before the menu is removed.
		MenuSystem.PopActiveMenu(true);
	}
}
