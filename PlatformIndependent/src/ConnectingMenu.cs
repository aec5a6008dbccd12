/*
 * A loading screen that slides a bottom frame with a text label in from below, then pulses pairs
 * of arc sprites in an endless loop. Hide slides the frame back out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ConnectingMenu : LoadingMenu {
	public UISprite BottomFrame;
	public UILabel BottomLabel;
	public List<UISprite> LeftArcs = new List<UISprite>();
	public List<UISprite> RightArcs = new List<UISprite>();

	public float PopInTime = 0.50f;
	public Vector3 ArcEndPos = Vector3.zero;
	
	public float ArcFadeInTime = 0.5F;
	public float ArcMoveOutTime = 1F;

	private float offScreenPosition = -150f;

	void Awake() {
		BottomFrame.gameObject.SetActive(false); // Turn off, make script on and use script lifecycle to turn on
	}

	public void Launch(string bottomTextId) {
		BottomLabel.TextId(bottomTextId);

		StartCoroutine(Animate());
	}

	/// <summary>
	/// The Coroutine is returned so a caller can yield on it and continue once the frame is off
	/// screen.
	/// </summary>
	public Coroutine Hide() {
		return StartCoroutine(AnimateOut());
	}

	private IEnumerator Animate(){
		yield return StartCoroutine(AnimateIn());

		StartCoroutine(AnimateArcs()); // infinite loop
	}

	private IEnumerator AnimateIn() {
		BottomFrame.gameObject.SetActive(true); // Turn on
		iTween.MoveFrom(BottomFrame.gameObject, iTween.Hash ( "isLocal", true, "y", offScreenPosition, "time", PopInTime, "easetype", iTween.EaseType.linear ));

		yield return new WaitForSeconds(PopInTime);
	}
	
	private IEnumerator AnimateOut() {
		var localPosBefore = BottomFrame.transform.localPosition;

		iTween.MoveTo(BottomFrame.gameObject, iTween.Hash ( "isLocal", true, "y", offScreenPosition, "time", PopInTime, "easetype", iTween.EaseType.linear ));
		
		yield return new WaitForSeconds(PopInTime);

		// Putting the frame back at its resting position means the next AnimateIn's MoveFrom
		// tweens toward the right spot again.
		BottomFrame.transform.localPosition = localPosBefore;
	}

	
	private IEnumerator AnimateArcs(){
		int currentArcIndex = 0;
		// A new pair starts every half of one arc's total time. With the defaults that is (0.5 +
		// 1) / 2 = 0.75 s, so two pairs are always on screen at once.
		var delayYield = new WaitForSeconds((ArcFadeInTime + ArcMoveOutTime) / 2);

		while(true){

			AnimateArc(LeftArcs[currentArcIndex]);
			AnimateArc(RightArcs[currentArcIndex]);

			// The index wraps on LeftArcs.Count, so RightArcs needs at least as many entries.
			currentArcIndex = (currentArcIndex + 1) % LeftArcs.Count;

			yield return delayYield;
		}
	}

	private void AnimateArc(UISprite arc){
		iTween.FadeTo(arc.gameObject, iTween.Hash("alpha", 1, "time", ArcFadeInTime, "easetype", iTween.EaseType.linear));
		
		iTween.FadeTo(arc.gameObject, iTween.Hash("delay", ArcFadeInTime, "alpha", 0, "time", ArcMoveOutTime, "easetype", iTween.EaseType.linear));
		// After the fade-in delay, the arc moves from local zero back to its own position while it
		// fades out.
		iTween.MoveFrom(arc.gameObject, iTween.Hash("delay", ArcFadeInTime, "isLocal", true, "position", Vector3.zero, "time", ArcMoveOutTime, "easetype", iTween.EaseType.linear));
	}
}
