/*
 * Cycles Label through DisplayStrings: each string is shown at full alpha for DisplayTime seconds,
 * faded out over FadeTime with iTween, replaced by the next string and faded back in. Enabling
 * restarts from the first string and disabling stops it.
 */
using UnityEngine;
using System.Collections;

public class CycleLabel : MonoBehaviour
{
	/// <summary>
	/// How long to display a label for. This is waited on in between the in and out tweens.
	/// </summary>
	public float DisplayTime = 5.0f;
	
	/// <summary>
	/// How long the fade in / out animations are for.
	/// </summary>
	public float FadeTime = 0.25f;
    
    public UILabel Label;
    public string[] DisplayStrings;
	
	/// <summary>
	/// Built once in Awake, so later changes to DisplayTime or FadeTime do not change the timing.
	/// </summary>
	private WaitForSeconds waitYield;
	private WaitForSeconds fadeYield;
	private Coroutine fadeCoroutine;
	
	void Awake ()
	{
		waitYield = new WaitForSeconds(DisplayTime);
		fadeYield = new WaitForSeconds(FadeTime);
	}
	
	void OnEnable ()
	{
		StartCycle();
	}
	
	void OnDisable ()
	{
		StopCycle();
	}
	
	public Coroutine StartCycle ()
	{
		// Stopping first keeps at most one cycle running.
		StopCycle();
		fadeCoroutine = StartCoroutine(StartCycleCoroutine());
		return fadeCoroutine;
	}
	
	void StopCycle ()
	{
		if (fadeCoroutine != null)
		{
			StopCoroutine(fadeCoroutine);
			fadeCoroutine = null;
		}
	}
	
	IEnumerator StartCycleCoroutine ()
	{
        // Nothing to show: the coroutine ends and the label is left unchanged.
        if (Label == null || DisplayStrings == null || DisplayStrings.Length < 1)
        {
            yield break;
        }
        
        Label.TextId(DisplayStrings[0]);
        
        GameObject labelObject = Label.gameObject;
        
        int currentIndex = 0;
        
        while (true)
        {
            Label.alpha = 1.0f;
            
            yield return waitYield;
            
            iTween.FadeTo(labelObject, 0.0f, FadeTime);
            
            yield return fadeYield;
            
            Label.alpha = 0.0f;
            
            // With three strings the index runs 0, 1, 2, 0.
            currentIndex = (currentIndex + 1) % DisplayStrings.Length;
            
            Label.TextId(DisplayStrings[currentIndex]);
            
            iTween.FadeTo(labelObject, 1.0f, FadeTime);
            
            yield return fadeYield;
        }
	}
}
