/*
 * Plays a one-shot gem burst: star, ring and symbol sprites are set to the gem's colour, scaled
 * and faded over FXDuration, and the object is then destroyed. Init(PuzzleGem) places the burst on
 * a gem's position, while Start plays it for the GemColor set on the component.
 */
using UnityEngine;
using System.Collections;

public class GemExplosion : MonoBehaviour
{
	public UISprite Star;
	public UISprite Ring;
	public UISprite Symbol;
	public GemColor GemColor;

	public float FXDuration = .5f;
	public float FXScale = .5f;
	
	public string GemColorString {
		// Brown gems use the "orange" sprite set, for example "orange_ring" after lowercasing.
		get { return GemColor == GemColor.Brown ? "Orange" : GemColor.ToString(); }
	}
	
	public void Start() {
		Init(GemColor);
	}
	
	public void Init(PuzzleGem gem)
	{
		transform.localPosition = gem.transform.localPosition;
		transform.localScale = Vector3.one;
		transform.localRotation = Quaternion.identity;
		Init(gem.GemColor);
	}

	private void Init(GemColor gemColor)
	{
		GemColor = gemColor;
		StartCoroutine(PlayEffect());
	}

	private IEnumerator PlayEffect()
	{
		if(Star != null) 
		{
			// Starts at 2 × FXScale (1 with the default 0.5) and hands 6 × FXScale to
			// ScaleTransform, fading out over the same FXDuration.
			Star.transform.localScale = new Vector3(2, 2) * FXScale;
			Star.alpha = 1;
			HelperFunctions.ScaleTransform(Star.cachedTransform, 6 * FXScale, FXDuration);
			HelperFunctions.FadeWidget(Star, Star.alpha, 0f, FXDuration);
		}
		
		if(Ring != null) 
		{
			Ring.spriteName = string.Format("{0}_ring", GemColorString).ToLower();
			Ring.MakePixelPerfect();
			Ring.transform.localScale = new Vector3(2, 2) * FXScale;
			Ring.alpha = 1;
			HelperFunctions.ScaleTransform(Ring.cachedTransform, 5.5f * FXScale, FXDuration);
			HelperFunctions.FadeWidget(Ring, Ring.alpha, 0f, FXDuration);
		}
		
		if(Symbol != null) 
		{
			Symbol.spriteName = string.Format("{0}_symbol", GemColorString).ToLower();
			Symbol.MakePixelPerfect();
			Symbol.transform.localScale = new Vector3(1, 1) * FXScale;
			Symbol.alpha = 1;
			HelperFunctions.ScaleTransform(Symbol.cachedTransform, 2 * FXScale, FXDuration);
			HelperFunctions.FadeWidget(Symbol, Symbol.alpha, 0f, FXDuration);
		}

		// Destroys the burst once the shared duration has elapsed.
		yield return new WaitForSeconds(FXDuration);
		gameObject.SafeDestroy();
	}
}
