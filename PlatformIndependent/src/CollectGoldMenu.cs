using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A GWMenu that shows gold gained from home castle taxing.
/// </summary>
public class CollectGoldMenu : GWMenu {

	public StarBlade StarBlade;
	public UISprite BannerTitle;
	public UISprite ChestIcon;
	
	// Normal income stuff
	public GameObject IncomeGroup;
	public UILabel KingdomGold;
	public UILabel OtherGold;

	// Tribute stuff
	public GameObject TributeGroup;
	public UISprite TributeIcon;
	public UILabel TributeAnd;
	public UILabel TributeHeading;
	public UILabel TributeText;
	public UILabel TributeKingdom;
	public UISprite TributeTotals;
	public UILabel TotalSouls;
	public UILabel TotalGems;
	public UILabel TotalGlory;
	public UILabel TotalKeys;
	public UILabel TotalGold;
	public float TributeDelay;
	public float TributeAndDelay;
	public float TributeHeadingDelay;
	
	// Play animations in OnActivate?
	public bool PlayAnim;
	
	/// <summary>
	/// Collecttion to show off.
	/// </summary>
	GWCollectGoldLoader.Result Data;

	/// <summary>
	/// Stays false until half a second after the reveal animations are started. Until then, confirm
	/// or back only sets SkipForward and never closes.
	/// </summary>
	bool CanCloseUI;
	bool SkipForward;

	private void Start() {
		// Get data from loader.
		GWCollectGoldLoader loaded = GWLoaderMgr.Inst.GetLoader(typeof(GWCollectGoldLoader)) as GWCollectGoldLoader;
		// The loader is assumed to be registered and to hold results by the time Start runs.
		Data = loaded.Results;

		// Default income.
		KingdomGold.TextId("[HOME_KINGDOM_GOLD]", HelperFunctions.LocalizeInt(Data.HomeGoldToCollect));
		OtherGold.TextId("[OTHER_KINGDOMS_GOLD]", HelperFunctions.LocalizeInt(Data.OtherGoldToCollect));

		if (Data.Tribute) {
			// Only exactly one kingdom gets the itemised text. Zero or several kingdoms take the
			// multiple branch with a count.
			if (Data.TributeKingdoms.Length == 1) {
				// Tribute Singular.
				TributeKingdom.TextId(string.Format("[{0}_NAME]", Data.TributeKingdoms[0]));
				
				// Setup text for single tribute output.
				string singleTributeText = LocalizationMgr.Inst.GetEntry("[TRIBUTE_REWARD]");
				
				if (Data.TributeGoldToCollect > 0) {
					singleTributeText += LocalizationMgr.Inst.GetEntry("[PLUSNGOLD]").Replace("%1", Data.TributeGoldToCollect.ToString("N0")) + ", ";
				}
				if (Data.TributeSoulsToCollect > 0) {
					singleTributeText += LocalizationMgr.Inst.GetEntry("[PLUSNSOULS]").Replace("%1", Data.TributeSoulsToCollect.ToString("N0")) + ", ";
				}		
				if (Data.TributeGloryToCollect > 0) {
					singleTributeText += LocalizationMgr.Inst.GetEntry("[PLUSNGLORY]").Replace("%1", Data.TributeGloryToCollect.ToString("N0")) + ", ";
				}		
				if (Data.TributeKeysToCollect > 0) {
					singleTributeText += LocalizationMgr.Inst.GetEntry("[PLUSNKEYS]").Replace("%1", Data.TributeKeysToCollect.ToString("N0")) + ", ";
				}	
				if (Data.TributeGemsToCollect > 0) {
					singleTributeText += "+" + LocalizationMgr.Inst.GetEntry("[GEMS_GAINED]").Replace("%1", Data.TributeGemsToCollect.ToString("N0")) + ", ";
				}		
	
				// Remove last comma from two+ sentences.
				int indexOfComma = singleTributeText.LastIndexOf(", ");
				if (indexOfComma >= 0) {
					singleTributeText = singleTributeText.Remove(indexOfComma, 2);
				}
				
				TributeText.TextId(singleTributeText);
				// The single text sits lower (-340) than the multiple text (-300). The tribute
				// animation later slides up to whatever y is set here.
				TributeText.transform.localPosition = new Vector3(TributeText.transform.localPosition.x, -340.0f);
				
			} else {
				// Tribute Multiple.
				TributeKingdom.TextId(string.Empty);
				TributeText.TextId("[TRIBUTE_MULTI]", Data.TributeKingdoms.Length);
				TributeText.transform.localPosition = new Vector3(TributeText.transform.localPosition.x, -300.0f);

				// Optin mobile push notifications when paid tribute multiple.
				if(GWGameState.Inst.UserData.Level >= 20) {
					GWGameState.Inst.CalloutTypeToShow = "AlertOptIn";
				}
			}
		}

		StartCoroutine(ShowCollection());
	}

	/// <summary>
	/// Setting PlayAnim replays the whole reveal once. The flag is cleared first so the replay
	/// starts only once.
	/// </summary>
	void Update() {
		if(PlayAnim) {
			PlayAnim = false;
			
			StartCoroutine(ShowCollection());	
		}
	}

	/// <summary>
	/// Every controller event is consumed, so nothing beneath this menu gets input while it is
	/// shown.
	/// </summary>
	public override bool OnControllerEvent(ControllerEvent controllerEvent) {
		if(!CanCloseUI) {
			if(controllerEvent.IsConfirmButton || controllerEvent.IsBackButton) {
				SkipForward = true;
			}

			return true;
		}

		if(controllerEvent.IsConfirmButton || controllerEvent.IsBackButton) {
			StartCoroutine(CloseUI());
		}
		
		return true;
	}

	/// <summary>
	/// ShowCollection resets the income and tribute groups first, so a replay starts from the same
	/// state.
	/// </summary>
	private IEnumerator ShowCollection() {
		IncomeGroup.SetActive(true);
		TributeGroup.SetActive(false);
		
		// Play sound.
		SoundManager.Inst.PlayByPath("Sounds/FX/LoadWhoosh");
		
		ScaleTo(BannerTitle.gameObject, 0.01f, 1f, 0.4f, 0f, iTween.EaseType.easeOutBack);
		MoveToY(BannerTitle.gameObject, 600.0f, 450.0f, 0.4f, 0f, iTween.EaseType.easeOutBack);
		ChestIcon.alpha = 1;
		ScaleTo(StarBlade.gameObject, 0.01f, 1f, 0.5f, 0.2f, iTween.EaseType.easeOutBack);
		ScaleTo(ChestIcon.gameObject, 0.01f, 1f, 0.5f, 0.2f, iTween.EaseType.easeOutBack);
		
		// Totals panel.
		MoveToY(TributeTotals.gameObject, -650.0f, -450.0f, 0.4f, 0f, iTween.EaseType.linear);
		
		// Count up the gold value.
		StartCoroutine(CountUpValue(TotalGold, 1.0f, 0, Data.HomeGoldToCollect + Data.OtherGoldToCollect, "+", "Sounds/FX/CollectGold"));

		// Kingdom gold.
		MoveToY(KingdomGold.gameObject, 180, 280, 0.4f, 0.45f, iTween.EaseType.easeOutQuad);
		FadeTo(KingdomGold.gameObject, 0, 1, 0.4f, 0.45f);
		
		// Other gold.
		MoveToY(OtherGold.gameObject, 130, 230, 0.4f, 0.5f, iTween.EaseType.easeOutQuad);
		FadeTo(OtherGold.gameObject, 0, 1, 0.4f, 0.5f);

		// Tribute!
		if(Data.Tribute) {
			float timer = 0.0f;
			// Input only shortens this wait. The flag is cleared afterwards so an earlier press is
			// not carried further.
			while(timer < TributeDelay && !SkipForward) {
				timer += Time.deltaTime;
				yield return null;
			}
			SkipForward = false;

			// Alphas are zeroed before the group is turned on, so the tribute parts do not show
			// for a frame before their fades start.
			TributeIcon.alpha = 0.0f;
			TributeAnd.alpha = 0.0f;
			TributeHeading.alpha = 0.0f;
			TributeText.alpha = 0.0f;
			TributeKingdom.alpha = 0.0f;
			
			TributeGroup.gameObject.SetActive(true);
			
			// Hide regular gold group, slow fade.
			FadeTo(IncomeGroup, 1, 0, 0.4f, 0f);
			
			StartCoroutine(ZoomOnText(TributeAnd, 0f, 0.6f));
			yield return new WaitForSeconds(TributeAndDelay);

			FadeTo(TributeAnd.gameObject, 1, 0.0f, 0.2f, 0f);
			yield return new WaitForSeconds(TributeHeadingDelay);

			FadeTo(TributeHeading.gameObject, 0, 1, 0.9f, 0f);
			MoveToY(TributeHeading.gameObject, 90, 320, 0.9f, 0f, iTween.EaseType.easeOutBack);
			
			FadeTo(TributeIcon.gameObject, 0, 1, 0.8f, 0.1f);
			ScaleTo(TributeIcon.gameObject, 0.01f, 1f, 0.8f, 0.1f, iTween.EaseType.easeOutBack);
			
			FadeTo(TributeText.gameObject, 0, 1, 0.8f, 0.1f);
			MoveToY(TributeText.gameObject, TributeText.transform.localPosition.y - 60.0f, TributeText.transform.localPosition.y, 0.8f, 0.2f, iTween.EaseType.easeOutBack);
			
			FadeTo(TributeKingdom.gameObject, 0, 1, 0.8f, 0.1f);
			MoveToY(TributeKingdom.gameObject, TributeKingdom.transform.localPosition.y - 60.0f, TributeKingdom.transform.localPosition.y, 0.8f, 0.2f, iTween.EaseType.easeOutBack);

			float delay = 0f;

			// The tribute gold continues the total from the already counted income, with no delay.
			// The other counts stagger by 0.1 s each after it. With gold, souls and keys, souls
			// start at 0.45 s and keys at 0.55 s. Without gold, the first of the others starts at
			// 0.1 s.
			if (Data.TributeGoldToCollect > 0) {
				delay = 0.35f;
				
				// Tribute gold.
				StartCoroutine(CountUpValue(TotalGold, 0.0f, Data.HomeGoldToCollect + Data.OtherGoldToCollect, Data.HomeGoldToCollect + Data.OtherGoldToCollect + Data.TributeGoldToCollect, "+"));
			}
			if (Data.TributeSoulsToCollect > 0) {
				delay += 0.1f;
				// Tribute souls.
				StartCoroutine(CountUpValue(TotalSouls, delay, 0, Data.TributeSoulsToCollect, "+"));
			}
			if (Data.TributeGemsToCollect > 0) {
				delay += 0.1f;
				// Tribute gems.
				StartCoroutine(CountUpValue(TotalGems, delay, 0, Data.TributeGemsToCollect, "+"));
			}
			if (Data.TributeGloryToCollect > 0) {
				delay += 0.1f;
				// Tribute glory.
				StartCoroutine(CountUpValue(TotalGlory, delay, 0, Data.TributeGloryToCollect, "+"));
			}
			if (Data.TributeKeysToCollect > 0) {
				delay += 0.1f;
				// Tribute keys.
				StartCoroutine(CountUpValue(TotalKeys, delay, 0, Data.TributeKeysToCollect, "+"));
			}
			
			SoundManager.Inst.PlayByPath("Sounds/FX/CollectGold");
		}
		
		// Wait a little longer for sanity, and then close.
		yield return new WaitForSeconds(0.5f);

		// Can close UI.
		CanCloseUI = true;

		// If the player does not close the screen, it closes by itself 3.5 s after closing becomes
		// allowed.
		yield return new WaitForSeconds(3.5f);
		StartCoroutine(CloseUI());	
	}
	
	private IEnumerator CloseUI() {
		// Cleared first so further presses during the fade-out do not start another close.
		CanCloseUI = false;
		
		FadeTo(gameObject, 1, 0, 0.5f, 0f);
		MoveToY(TributeTotals.gameObject, -450.0f, -650.0f, 0.4f, 0f, iTween.EaseType.linear);
		yield return new WaitForSeconds(0.5f);
		// The menu may no longer be on top by the time the fade ends, so it is popped from
		// wherever it is.
		if (MenuSystem.GetTopMenu() == this) {
			MenuSystem.PopActiveMenu(true);
		} else {
			MenuSystem.PopBackgroundMenu(this);
		}
	}
	
	#region Animation Helpers
	
	/// <summary>
	/// Scales to the specified endScale.
	/// </summary>
	/// <param name="gameObject">Game object to scale</param>
	/// <param name="startScale">Start scale (usually near-zero, I like 0.01)</param>
	/// <param name="endScale">End scale (usually 1)</param>
	/// <param name="duration">Time to easeOut</param>
	/// <param name="delay">Delay before easeOut</param>
	/// <param name="easeType">iTween easetype type.</param>
	private void ScaleTo(GameObject gameObject, float startScale, float endScale, float duration, float delay, iTween.EaseType easeType = iTween.EaseType.easeOutBack) {
		// The start scale is set before tweening because iTween animates from the object's current
		// scale.
		gameObject.transform.localScale = Vector3.one * startScale;
		iTween.ScaleTo(gameObject, iTween.Hash (
	 		"islocal", true,
	 		"scale", Vector3.one * endScale,	// local used so I can make things smaller than 1
	 		"time", duration,
	 		"easetype", easeType,
	 		"delay", delay
	 	));
	}
	
	/// <summary>
	/// Moves to the specified Y position.
	/// </summary>
	/// <param name="gameObject">Game object to move</param>
	/// <param name="startY">Start Y position</param>
	/// <param name="endY">End Y position</param>
	/// <param name="duration">Time to easeOut</param>
	/// <param name="delay">Delay before easeOut</param>
	/// <param name="easeType">iTween easetype type.</param>
	private void MoveToY(GameObject gameObject, float startY, float endY, float duration, float delay, iTween.EaseType easeType = iTween.EaseType.easeOutBack) {
		// Only y is replaced. x and z keep their current local values.
		Vector3 currentPosition = gameObject.transform.localPosition;
		currentPosition.y = startY;
		gameObject.transform.localPosition = currentPosition;
		
		iTween.MoveTo(gameObject, iTween.Hash (
	 		"islocal", true,
	 		"y", endY,	
	 		"time", duration,
	 		"easetype", easeType,
	 		"delay", delay
	 	));
	}
	
	/// <summary>
	/// Sets up fade-in/out.
	/// </summary>
	/// <param name="gameObject">Game object to fade in/out.</param>
	/// <param name="start">Start alpha.</param>
	/// <param name="end">End alpha.</param>
	/// <param name="duration">Time to easeOut.</param>
	/// <param name="delay">Delay before easeOut.</param>
	private void FadeTo(GameObject gameObject, float start, float end, float duration, float delay) {
		
		// Start alpha.
		UIWidget widget = gameObject.GetComponent<UIWidget>();
		// A label has its colour alpha set directly. Any other widget uses its alpha. An object
		// with neither only gets the tween.
		UILabel label = gameObject.GetComponent<UILabel>();
		
		if (label != null) {
			label.color = new Color(label.color.r, label.color.g, label.color.b, start);
		} else if (label == null && widget != null) {
			widget.alpha = start;
		}

		// Fade iTween to.
		iTween.FadeTo(gameObject, iTween.Hash (
	 		"alpha", end,
	 		"time", duration,
	 		"delay", delay
	 	));
	}
	
	/// <summary>
	/// Coroutine that counts up a label to the final value
	/// </summary>
	/// <returns>The up value.</returns>
	/// <param name="label">Label to count up</param>
	/// <param name="delay">Delay before beginning count up.</param>
	/// <param name="startValue">Start value of the count up.</param>
	/// <param name="endValue">End value of the count up.</param>
	/// <param name="prefix">Prefix to add to the value.</param>
	/// <param name="sound">Sound to play when counting up.</param>
	private IEnumerator CountUpValue(UILabel label, float delay, int startValue, int endValue, string prefix, string sound = null) {
		// With no sound the path is null. The count takes about one second, since progress grows
		// by frame time up to 1. For example, from 100 to 300 at progress 0.5 it shows 200. The
		// int cast truncates, and the exact end value is written afterwards.
		yield return new WaitForSeconds(delay);
		
		// Play sound.
		SoundManager.Inst.PlayByPath(sound);
		
		float progress = 0;
		while (progress < 1f) {
			progress = Mathf.Min(1, Time.deltaTime + progress);
			int curval = startValue + (int)(progress * (endValue - startValue));
			label.TextId(prefix + HelperFunctions.LocalizeInt(curval));
			yield return HelperFunctions.waitForEndOfFrame;
		}
		
		// make it's final value is correct.
		label.TextId(prefix + HelperFunctions.LocalizeInt(endValue));
	}
	
	/// <summary>
	/// The label starts transparent, 60 units below its current y, and rises back to that y while
	/// fading in.
	/// </summary>
	private IEnumerator ZoomOnText(UILabel label, float delay, float duration, string sound = null) {
		yield return new WaitForSeconds(delay);
		
		// Play sound (if any)
		SoundManager.Inst.PlayByPath(sound);
		
		label.alpha = 0.0f;
		MoveToY(label.gameObject, label.transform.localPosition.y - 60.0f, label.transform.localPosition.y, duration, 0f, iTween.EaseType.easeOutQuad);
		FadeTo(label.gameObject, 0.0f, 1.0f, duration, 0f);
	}
	
	#endregion
}
