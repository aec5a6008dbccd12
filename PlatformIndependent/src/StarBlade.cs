/*
 * Spreads NumBlades copies of BaseSprite around a circle, fades and scales each in with iTween,
 * and spins them continuously according to Movement. BaseSprite itself becomes the last blade
 * rather than a clone. Start runs once, guarded by initialised, so the public setters can call it
 * lazily without duplicating blades.
 */
using UnityEngine;

/// <summary>
/// The StarBlade class works in tandem with a sprite to create spinning starbursts such
/// as those behind the Character select.
/// </summary>
public class StarBlade : MonoBehaviour
{
	public enum MovementType
	{
		Clockwise,
		AntiClockwise,
		BiDirectional,
		None
	}

	public int NumBlades = 12;
	public float RotationsPerMinute = 0.25f;
	public MovementType Movement;
	public UISprite BaseSprite;

	protected UISprite[] bladeSprites;
	protected bool initialised = false;

	protected virtual void Start ()
	{
		if (NumBlades < 0 || initialised)
		{
			return;
		}

		float animTime = 0.4f;
		string easeType = "EaseOutBack";
		// For 12 blades each step is 30 degrees.
		float radianStep = (Mathf.PI*2)/(float)NumBlades;
		float rotValue = GetMovementMultiplier ();	

		bladeSprites = new UISprite[NumBlades];



		Vector3 origLocalScale = BaseSprite.transform.localScale;
		for (int i=0; i < NumBlades; ++i)
		{
			// The original sprite is reused for the final blade, so NumBlades objects exist in
			// total.
			GameObject blade = i == NumBlades - 1 ? BaseSprite.gameObject : Instantiate(BaseSprite.gameObject);
			blade.name = "Blade" + i;
			blade.transform.parent = transform;
			blade.transform.position = Vector3.zero;
			blade.transform.localPosition = new Vector3 (0, 0);


			// Min(i,4)/4 is integer division, giving 0 for the first four blades and 1 after.
			// Blades 0 to 3 sit exactly on their steps; later ones gain a random extra of up to
			// one step, so with 12 blades, blade 5 lies between 150 and 180 degrees.
			float angle = (radianStep * i + Mathf.Floor(Mathf.Min(i, 4)/4) * (radianStep * UnityEngine.Random.value)) * Mathf.Rad2Deg;
			UISprite sprite = blade.GetComponent<UISprite>();
			
			sprite.alpha = 0.0f;
			blade.transform.localEulerAngles = new Vector3(0,0,angle);


			//Create the references array
			bladeSprites[i] = sprite;
			iTween.FadeTo(blade.gameObject, iTween.Hash("alpha", 1.0f, "time", animTime, "easetype", easeType));
			// Inactive blades skip the grow-in tween and are set straight to scale one.
			if (blade.activeInHierarchy)
			{				
				blade.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
				iTween.ScaleTo(blade.gameObject, iTween.Hash("islocal", true, "scale", origLocalScale, "time", animTime, "easetype", easeType));
			}
			else
			{
				blade.transform.localScale = Vector3.one;
			}



			if (Movement != MovementType.None)
			{
				// iTween multiplies the amount by 360, so each cycle is one full turn taking
				// 60/RotationsPerMinute seconds; 0.25 gives 240 seconds.
				iTween.RotateBy(blade.gameObject, iTween.Hash("amount", new Vector3(0,0,rotValue*1), "time", 60/RotationsPerMinute, "delay", 0.2f, "looptype", iTween.LoopType.loop, "easetype", iTween.EaseType.linear));
	
				if( Movement == MovementType.BiDirectional)
				{
					// Flips the sign after each blade so neighbouring blades turn in opposite
					// directions.
					rotValue *= -1;
				}
			}
		}

		initialised = true;
	}

	protected float GetMovementMultiplier()
	{
		// Indexed by MovementType order, so the array must stay in step with the enum.
		float[] movementMultipliers = { 1.0f, -1.0f, 1.0f, 0.0f }; // NOTE: Kind of a shit way to do this, but allows for flexibility in the future
		return movementMultipliers[(int)Movement];
	}

	public void SetBladeSpriteName(string newSpriteName)
	{
		// Builds the blades first if Start has not run yet.
		if (!initialised) Start();
		if (bladeSprites == null) return;

		for (int i = 0; i < bladeSprites.Length; ++i)
		{
			if (bladeSprites[i] == null) continue;
			bladeSprites[i].spriteName = newSpriteName;
		}
	}
	public void SetBackgroundSpriteColor(Color spriteColor)
	{
		if (!initialised) Start();
		if (bladeSprites == null) return;

		for (int i = 0; i < bladeSprites.Length; ++i)
		{
			if (bladeSprites[i] == null) continue;
			bladeSprites[i].color = spriteColor;
		}
	}
}
