/*
 * Creates a child SCMLEffect playing SpellReady from the PuzzleEffects1 atlas at 0.53 scale, with
 * a random time scale between 0.75 and 1.25. It forces looping, then gives every animation texture
 * the depth of the first one found.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SpellReadyEffect : MonoBehaviour
{
	public GameObject SCMLEffectPrefab;

	public UIWidget OutlineGroup;
	public SCMLEffect.Animation OutlineAnimation;
	public SCMLEffect SCMLEffect;

	public float ElapsedTime;

	public void Start ()
	{
		this.SCMLEffect = SCMLEffect.CreateEffect (this.transform, Vector3.zero);
		
		this.SCMLEffect.Init ("SpellReady", "PuzzleEffects1", 0.53F, UnityEngine.Random.Range (0.75F, 1.25F), 20);
		this.SCMLEffect.Looping = true;
		
		List<SCMLEffect.Animation> anims = SCMLEffect.Animations;
		if (anims != null)
		{
			// int.MinValue marks that no depth has been taken yet.
			int depth = int.MinValue;
			for (int i = 0; i < anims.Count; i++)
			{
				SCMLEffect.Animation anim = anims [i];
				if (anim != null)
				{
					if (anim.Texture != null)
					{
						UITexture uiTexture = anim.Texture;
						if (depth == int.MinValue)
						{
							depth = uiTexture.depth;
						}

						uiTexture.depth = depth;
					}
				}
			}
		}
	}
}
