/*
 * Each time the object is enabled, shows its panel at full alpha, waits DelayBeforeFadeOut
 * seconds, then fades the panel to zero over FadeOutTime seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShowOnEnable : MonoBehaviour
{
	public UIPanel ParentPanel;
	
	public float DelayBeforeFadeOut = 3.0f;
	public float FadeOutTime = 0.5f;
	
    void OnEnable()
	{
		// With no panel assigned and none on this object, nothing happens.
		if (ParentPanel == null)
		{
			ParentPanel = gameObject.GetComponent<UIPanel>();
			if (ParentPanel == null)
			{
				return;
			}
		}
		
		StartCoroutine(OnEnableAsync());
    }

	private IEnumerator OnEnableAsync()
	{
		ParentPanel.alpha = 1.0f;

		yield return new WaitForSeconds(DelayBeforeFadeOut);
		
		if (FadeOutTime > 0.0f)
		{
			// The fade uses realtimeSinceStartup and ignores time scale, unlike the WaitForSeconds
			// delay before it; a FadeOutTime of 0 skips straight to alpha 0.
			float fadeStartTime = Time.realtimeSinceStartup;
			float timeSinceFade = 0.0f;

			float pct = 0.0f;
			while (timeSinceFade < FadeOutTime)
			{
				timeSinceFade = Time.realtimeSinceStartup - fadeStartTime;
				pct = Mathf.Clamp(timeSinceFade / FadeOutTime, 0.0f, 1.0f);
				ParentPanel.alpha = 1 - pct;
				yield return HelperFunctions.waitForEndOfFrame;
			}
		}

		ParentPanel.alpha = 0;
	}
}
