/*
 * Extends StarBlade so the blades appear only once a color or color list is supplied, through Init
 * or a serialized transitionColors. It then cycles the blade colors through transitionColors in
 * order, blending over ColorTransitionTime and holding for ColorStayTime, wrapping back to the
 * first. Exactly one cycling coroutine is kept: each restart stops the previous one, OnEnable
 * restarts it and OnDisable stops it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StarBladeColored : StarBlade
{
	public Color[] transitionColors;
	public float ColorTransitionTime = 2.0f;
	public float ColorStayTime = 1.0f;

	bool hasLoaded;

	private Coroutine CycleColorsCoroutine;

	public void Init(Color color)
	{
		BaseSprite.color = color;
		hasLoaded = true;
		// If the blades already exist, base Start returns early and only the color cycle restarts.
		this.Start();
	}

	public void Init(Color[] colors)
	{
		transitionColors = colors;
		if (transitionColors != null && transitionColors.Length > 0)
		{
			BaseSprite.color = transitionColors[0];
		}
		hasLoaded = true;
		this.Start();
	}

	protected override void Start ()
	{
		if (transitionColors != null && transitionColors.Length > 0)
		{
			hasLoaded = true;
		}

		// Without colors this skips Unity's own Start call, so no blades are built until Init.
		if (hasLoaded)
		{
			base.Start ();			
			if (CycleColorsCoroutine != null)
			{
				StopCoroutine(CycleColorsCoroutine);
			}
			CycleColorsCoroutine = StartCoroutine (CycleColors ());
		}
	}


	protected IEnumerator CycleColors()
	{
		// At least two colors are needed to blend between.
		if (transitionColors == null || transitionColors.Length <= 1 || ColorTransitionTime == 0) // NOTE: Was getting issue with a DivideByZero before. Put this in to potentially fix it.
		{
			yield break;
		}

		Color currentColor = transitionColors[0];
		int currentIndex = 0;
		int nextIndex = 1;
		float currentTime = 0.0f;
		
		// Created once, so a changed ColorStayTime applies only after the coroutine restarts.
		WaitForSeconds stationaryTime = new WaitForSeconds(ColorStayTime);

		while (true)
		{
			while (currentTime < ColorTransitionTime)
			{
				currentTime += Time.deltaTime;
				// Color.Lerp clamps its fraction, so overshooting the transition time in the last
				// frame still ends exactly on the target.
				currentColor = Color.Lerp(transitionColors[currentIndex], transitionColors[nextIndex], ( currentTime/ColorTransitionTime ) );

				for (int i = 0; i < bladeSprites.Length; ++i)
				{
					bladeSprites[i].color = currentColor;
				}

				yield return null;
			}

			currentTime = 0.0f;
			currentIndex = nextIndex;
			// With three colors, the pairs run 0 to 1, 1 to 2, then 2 to 0.
			nextIndex = ( nextIndex+1 ) % transitionColors.Length;

			yield return stationaryTime;
		}
	}

	protected virtual void OnEnable()
	{
		if (hasLoaded)
		{
			if (CycleColorsCoroutine != null)
			{
				StopCoroutine(CycleColorsCoroutine);				
			}
			CycleColorsCoroutine = StartCoroutine (CycleColors ());
		}
	}

	protected virtual void OnDisable()
	{
		if (CycleColorsCoroutine != null)
		{
			StopCoroutine(CycleColorsCoroutine);				
		}
		CycleColorsCoroutine = null;
	}
}
