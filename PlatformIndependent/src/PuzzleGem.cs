using System;
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

public class PuzzleGem : MonoBehaviour {

	/// <summary>
	/// The number of points of mana this gem is worth. Used for trades, and for announcing how much mana we have.
	/// </summary>
	private const int GEM_MANA_AMOUNT = 1;

	private static Vector3 PulseScaleLarge = new Vector3(1.2f, 1.2f);
	private static Vector3 GemScaleNormal = new Vector3(1f, 1f);
	
	/// <summary>
	/// What color to change to once all the other black gems are gone.
	/// </summary>
	public GemColor NewType = global::GemColor.None;

	public enum FestiveGem
	{
		None,

		Birthday,
		Cinco,
		Clown,
		Easter,
		Elf,
		Halloween,
		July4th,
		Leprechaun,
		NYE,
		Pirate,
		Reindeer,
		Santa,
		Snowman,
		Summer,
		Thanksgiving,

		Count,
	}

	public UISprite Icon;
	public UISprite Highlight;
	public GemColor GemColor;
	public FestiveGem FestiveGemType;
	public Point Grid;
	public UIAtlas[] Atlases;

	public LootPerGem LootData = null;
	private PuzzleUI PuzzleUI;

	/// <summary>
	/// The original position that the gem is positioned.
	/// </summary>
	private Vector3 Position;
	/// <summary>
	/// The amount that the gem has shook.
	/// </summary>
	private Vector2 ShakeAmount;
	public GemColor ReplaceWithType = global::GemColor.None;
	/// <summary>
	/// If we are currently checking whether the gem is the correct size or not.
	/// </summary>
	private bool isCheckingSize = false;
	/// <summary>
	/// If we should make animations that have a callback skip animating.
	/// </summary>
	private bool SkipAnimations = false;

	private Transform _cachedTransform;
	public Transform cachedTransform
	{
		get
		{
			if( _cachedTransform == null )
			{
				_cachedTransform = transform;
			}
			return _cachedTransform;
		}
	}
	
	public override string ToString()
	{
		return string.Format("PuzzleGem({0},{1}): {2} {3}", this.Grid.X, this.Grid.Y, this.GemColor, LootData == null ? string.Empty : " - " + LootData.ToString());
	}
	
	/// <summary>
	/// The color to pick from in PuzzleUI's IdleSizes list.
	/// </summary>
	public int ColorIndex
	{
		get
		{
			if (GemColor <= GemColor.Wildcard)
			{
				return (int)GemColor;
			}
			else
			{
				// Colours above Wildcard are offset by 10 so they index the same idle-size slots
				// as the base colours; a colour value of 13 gives index 3.
				return (int)GemColor - 10;
			}
		}
	}

	private bool _Shake;
	/// <summary>
	/// If the gem should shake.
	/// </summary>
	public bool Shake
	{
		get { return _Shake; }
		set
		{
			// Gems that cannot be selected ignore the change, so their shake state never changes
			// through this property.
			if (GemColorFunctions.IsSelectable(GemColor))
			{
				_Shake = value;
				if (_Shake == false)
				{
					// Stopping the shake returns the gem to its stored grid position, which
					// removes the last random offset.
					cachedTransform.localPosition = Position;
				}
			}
		}
	}
	
	/// <summary>
	/// A bool representing a pulsing gem.
	/// </summary>
	public bool Pulsing = false;
	public bool OverlayPulsing = false;

	public bool DoParticle = false;
	/// <summary>
	/// The time when we should destroy.
	/// </summary>
	public float DestroyAt = 0f;
	/// <summary>
	/// The time for a conversion.
	/// </summary>
	public float ConversionTime = 0;
	
	public int PriorityToConvert = 0;

	
	public bool ScaleUp { get; private set; }
	public float ScaleUpElapsed { get; private set; }

	private bool _IsMoving;
	public bool IsMoving
	{ 
		set
		{
			_IsMoving = value;
			
			if (IsHighlighted)
			{
				// The highlight stays hidden while the gem moves and comes back once movement
				// ends, still only when controller input is in use.
				Highlight.gameObject.SetActive(CanHighlight && !_IsMoving);
			}
		}
		
		get
		{
			return _IsMoving;
		}
	}

	private bool _IsHighlighted;
	public bool IsHighlighted
	{
		set
		{
			_IsHighlighted = value;
			
			Highlight.gameObject.SetActive(CanHighlight && _IsHighlighted);
		}
		
		get
		{
			return _IsHighlighted;
		}
	}
	
	/// <summary>
	/// Not currently directly set anywhere. Controlled through PuzzleGem.Shake.
	/// </summary>
	public bool IsSelected
	{
		get
		{
			return Shake;
		}
		
		set
		{
			Shake = value;
		}
	}

	private enum Movements
	{
		None,
		Linear,
		Increasing,
		Bouncing,
	}
	
	public bool IsSwappable
	{
		get
		{
			return GemColorFunctions.IsSwappable(GemColor);
		}
	}
	
	/// <summary>
	/// The status if it is currently moving or not.
	/// </summary>
	private Movements MovementStatus = Movements.None;
	/// <summary>
	/// Whether the gem is marked to be destroyed.
	/// </summary>
	public bool MarkedForDestroy = false;
	/// <summary>
	/// If a destroy animation is happening.
	/// </summary>
	public bool DoingDestroyAnimation = false;
	/// <summary>
	/// If the gem matches another gem.
	/// </summary>
	public bool Matched = false;
	
	public void MakeAnotherType(GemColor gemType, int priority)
	{
		ReplaceWithType = gemType;
		PriorityToConvert = priority;
	}
	
	public bool Used { get; private set; }

	// Settings...
	public float DragTolerance = 40f;

	private Vector2 moveDistance = Vector2.zero;

	private bool CanHighlight
	{
		get
		{
			return GameController.PrimaryController.CurrentInputType == GameController.InputType.Controller;
		}
	}
	
	public void Init(PuzzleUI puzzleUI)
	{
		this.PuzzleUI = puzzleUI;
		this.FestiveGemType = puzzleUI.FestiveGemType;
		
		IsHighlighted = false;
		ReplaceWithType = GemColor.None;
		PulseIconOverlay.gameObject.SetActive(false);
	}
	
	public void SetupPuzzleGem(GemColor gemColor, bool animate = false, bool initialSetup = false)
	{
		// Support random setup.
		if (gemColor == GemColor.None)
		{
			// Get a color to use!
			gemColor = this.PuzzleUI.PickRandomGemColor(initialSetup);
		}
		
		// Setup...
		SetGemColor(gemColor);
		if (animate)
		{
			ScaleUp = true;
			ScaleUpElapsed = 0f;
			cachedTransform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
		}
	}
	
	private ParticleEffect IdleEffect = null;
	
	public void SetGemColor(GemColor color)
	{
		this.GemColor = color;
		Used = false;
		Matched = false;
		
		// Get the atlas.
		string gemIconSpriteName = null;
		if (this.PuzzleUI.IsTreasureMode)
		{
			Icon.atlas = Atlases[1];
			PulseIconOverlay.atlas = Atlases[1];
			// Treasure artwork is numbered from the colour value minus 10, the same offset
			// ColorIndex uses.
			gemIconSpriteName = string.Format("TreasureGem{0}", (int)this.GemColor - 10);
			Icon.spriteName = gemIconSpriteName;
		}
		else
		{
			Icon.atlas = Atlases[0];
			PulseIconOverlay.atlas = Atlases[0];
			// Sprite name is "PuzzleGem" plus the colour value plus an optional festive suffix, so
			// a festive variant needs a sprite named with that suffix in the first atlas.
			gemIconSpriteName = string.Format("PuzzleGem{0}{1}", (int)GemColor, GetFestiveGemSuffix() );
			Icon.spriteName = gemIconSpriteName;
		}
		
		// Get the pulsing image name.
		var pulseImageName = GetPulseSpriteImageName( color, gemIconSpriteName );
		// Turn off the overlay pulse until we see if this color has one
		if( string.IsNullOrEmpty( pulseImageName ) )
		{
			StopPrettyOverlayPulse();
			PulseIconOverlay.gameObject.SetActive( false );
		}
		else
		{
			PulseIconOverlay.gameObject.SetActive( true );
			// Set the correct sprite name for this color's pulsating overlay
			PulseIconOverlay.spriteName = pulseImageName;
			// Setup the pulse overlay to be pulsing now until the next color setup
			StartPrettyOverlayPulse();
		}
		
		// Check idle effect.
		var idleEffectPrefab = this.PuzzleUI.GetGemIdleEffectPrefab(color);
		// The effect is only rebuilt when the prefab changes, so setting the same colour again
		// keeps the running effect.
		if (idleEffectPrefab != IdleEffect)
		{
			RemoveIdleEffect();
			if (idleEffectPrefab)
			{
				IdleEffect = ParticleEffect.Create(idleEffectPrefab, cachedTransform, Icon, Icon.depth);
			}
		}
	}

	private string GetPulseSpriteImageName(GemColor color, string spriteName)
	{
		if ( color == GemColor.Doomskull )
		{
			return (spriteName + "_Pulse");
		}
		return null;
	}
	
	private void RemoveIdleEffect()
	{
		if (IdleEffect)
		{
			ParticleEffect.Destroy(IdleEffect);
			IdleEffect = null;
		}
	}

	public void SetGrid(Point grid)
	{
		Grid = grid;
		name = string.Format("{0}{1} - {2}", Grid.X, Grid.Y, this.GemColor);
	}

	public Point GetGrid()
	{
		return Grid;
	}

	public int GetManaAmount(bool ignoreUsedFlag=false)
	{
		if( GemColor == GemColor.Doomskull )
		{
			// A Doomskull is worth the economy's skull damage value instead of one mana point, and
			// the Used flag has no effect on the result.
			return GWGameState.Inst.EconomyModel.Doomskull_Damage;
		}

		return GEM_MANA_AMOUNT;
	}

	public void UpdatePosition(bool shouldSkipAnimations = true)
	{
		// Check if the animations should be skipped.
		if (shouldSkipAnimations)
		{
			// Set the skip animations to true...
			SkipAnimations = true;
			// Then do an action at the end of the frame, to set it to false again!
			HelperFunctions.DoActionAtEndOfFrame(() =>
			{
				SkipAnimations = false;
			});
		}
		
		Position = this.PuzzleUI.GridToWorld(Grid);

		if (cachedTransform.parent != this.PuzzleUI.PlayArea.transform)
		{
			// When the gem has been moved under another parent, the play-area position is carried
			// through world space so it stays at the same place on screen.
			var worldPosition = this.PuzzleUI.PlayArea.transform.TransformPoint(Position);
			Position = cachedTransform.parent.InverseTransformPoint(worldPosition);
		}

		cachedTransform.localPosition = Position;

		if (isCheckingSize == false)
		{
			isCheckingSize = true;
			HelperFunctions.DoActionAtEndOfFrame(EnsureGemCorrectSize);
		}
	}

	public void Update()
	{
		if (Shake)
		{
			// Every frame the gem jitters up to 2 units on each axis around its stored grid
			// position.
			ShakeAmount = new Vector2(Random.Range(-2.0f, 2.0f), Random.Range(-2.0f, 2.0f));
			cachedTransform.localPosition = new Vector3(Position.x + ShakeAmount.x, Position.y + ShakeAmount.y);
		}
		
		if (ScaleUp)
		{
			ScaleUpElapsed += Time.deltaTime;
			if (ScaleUpElapsed > 0.25f)
			{
				ScaleUpElapsed = 0.25f;
				ScaleUp = false;
			}
			// The scale goes from 0 to 1 over 0.25 seconds, since 0.25 times 4 is 1.
			cachedTransform.localScale = Vector3.one * (ScaleUpElapsed * 4f); // As a fraction of time that has passed.
		}
	}
	
	/// <summary>
	/// Stops the pulsing gem(s).
	/// </summary>
	public void StopPulse()
	{
		Pulsing = false;
	}

	public void MarkForDestroy(float delay = 0f, bool showParticle = false)
	{
		this.DoParticle = showParticle;
		MarkedForDestroy = true;
		// The first call fixes the destroy time; later calls with another delay do not move it, so
		// DestroyAt must be reset to zero before it can be rescheduled.
		if (DestroyAt <= 0)
		{
			DestroyAt = Time.time + delay;
		}
	}

	public void ConvertGem(GemColor newColor = GemColor.None)
	{
		// Check whether to set the color from the parameter or the variable set ahead of time.
		if (newColor == GemColor.None)
		{
			newColor = NewType;
		}
		
		// The coroutine runs up to its first yield before SetGemColor below, so the icon switches
		// straight away and is set once more after the shrink.
		StartCoroutine(OnConvertGem(newColor));
		SetGemColor(newColor);
	}

	private IEnumerator OnConvertGem( GemColor newColor, float duration = 0.2f )
	{
		// The effect name is "GemConvert" followed by the enum name of the new colour, so each
		// convertible colour needs a matching effect entry.
		var effect = this.PuzzleUI.CreateEffect(this.PuzzleUI.GetObjectPosition(this.gameObject), this.PuzzleUI.transform);
		effect.Init("GemConvert" + newColor, "PuzzleEffects1", 1.2f, .6f, 95);

		var animationCompleted = false;
		HelperFunctions.ScaleTransform(
			cachedTransform,
			0.001f,
			duration,
			-1f,
			iTween.EaseType.linear,
			null,
			() => { return SkipAnimations; },
			() => { animationCompleted = true; }
		);

		// Wait for animation to be completed or skipped!
		while(animationCompleted == false && SkipAnimations == false)
		{
			yield return null;
		}

		// Set the color back to normal.
		SetGemColor(newColor);
		animationCompleted = false;
		HelperFunctions.ScaleTransform(
			cachedTransform,
			GemScaleNormal,
			duration,
			-1f,
			iTween.EaseType.linear,
			null,
			() => { return SkipAnimations; },
			() => { animationCompleted = true; }
		);

		// Wait for animation to be completed or skipped!
		while(animationCompleted == false && SkipAnimations == false)
		{
			yield return null;
		}
	}
	
	public void Deselect()
	{
		Shake = false;
		IsSelected = false;
	}
	
	public Coroutine DropToGridPos(Point grid, int gridsDropped, bool callback, float delay)
	{
		return StartCoroutine(OnDropToGridPos(grid, gridsDropped, callback, delay));
	}
	
	IEnumerator OnDropToGridPos(Point grid, int gridsDropped, bool callback, float delay)
	{
		IsMoving = true;

		var destPosition = this.PuzzleUI.GridToWorld(grid);

		float timeScalar = 1.0f / 24;
		// Fall time grows with the square root of distance, as under constant gravity: dropping 6
		// cells takes sqrt(6/24) = 0.5 seconds and dropping 1 cell takes about 0.2 seconds.
		float duration = Mathf.Sqrt(gridsDropped * timeScalar);
		
		// Animate the gem drop down...
		if (MovementStatus == Movements.None) // We should animate the drop down.
		{
			var animationCompleted = false;
			HelperFunctions.WaitForDelayWithSkip(
				delay, 
				-1f, 
				null, 
				() => { return SkipAnimations; }, 
				() => { animationCompleted = true; }
			);

			// Wait for the delay to finish. We don't count this time as part of the gravity calculation because it represents the time of the original explosion animation.
			while(animationCompleted == false && SkipAnimations == false)
			{
				yield return null;
			}
			
			MovementStatus = Movements.Linear;
			// The time to fall is a function of the number of spaces to fall.
			
			// The actual drop down...
			animationCompleted = false;
			HelperFunctions.MoveToTransform(
				cachedTransform,
				destPosition,
				duration,
				-1f,
				iTween.EaseType.easeOutQuad,
				null,
				() => { return SkipAnimations; },
				() => { animationCompleted = true; }
			);

			// Wait for animation to be completed or skipped!
			while (animationCompleted == false && SkipAnimations == false)
			{
				yield return null;
			}
			
			// The throw up series... rising a little above the destPosition
			animationCompleted = false;
			// The bounce rises 12 units above the destination over 15% of the fall time, then
			// rests 12% and 3% around the bounce sound before settling back over another 15%.
			HelperFunctions.MoveToTransform(
				cachedTransform,
				new Vector3(destPosition.x, destPosition.y + 12f),
				duration * 0.15f,
				-1f,
				iTween.EaseType.easeInQuad,
				null,
				() => { return SkipAnimations; },
				() => { animationCompleted = true; }
			);

			// Wait for animation to be completed or skipped!
			while(animationCompleted == false && SkipAnimations == false)
			{
				yield return null;
			}
			
			// Stop for a tiny bit...
			animationCompleted = false;
			HelperFunctions.WaitForDelayWithSkip(
				duration * 0.12f,
				-1f,
				null,
				() => { return SkipAnimations; },
				() => { animationCompleted = true; }
			);

			// Wait for the delay to finish.
			while(animationCompleted == false && SkipAnimations == false)
			{
				yield return null;
			}
			
			
			this.PuzzleUI.PlayBounceGemSound();
			
			// Stop for a tiny bit...
			animationCompleted = false;
			HelperFunctions.WaitForDelayWithSkip(
				duration * 0.03f,
				-1f,
				null,
				() => { return SkipAnimations; },
				() => { animationCompleted = true; }
			);

			// Wait for the delay to finish.
			while(animationCompleted == false && SkipAnimations == false)
			{
				yield return null;
			}
			
			// The actual drop down...
			animationCompleted = false;
			HelperFunctions.MoveToTransform(
				cachedTransform,
				destPosition,
				duration * 0.15f,
				-1f,
				iTween.EaseType.easeOutQuad,
				null,
				() => { return SkipAnimations; },
				() => { animationCompleted = true; }
			);

			// Wait for animation to be completed or skipped!
			while(animationCompleted == false && SkipAnimations == false)
			{
				yield return null;
			}
			// IsMoving is cleared before DropFinished so the board sees this gem as settled when
			// it checks whether all drops are done.
			IsMoving = false;

			if (callback)
			{
				this.PuzzleUI.DropFinished(this);
			}

			MovementStatus = Movements.None;
		}
		
		IsMoving = false;
		
		// Set the update position right away then call it again at the end of the frame.
		UpdatePosition();
	}

	public bool MatchesColor(GemColor otherGemColor)
	{
		return GemColorFunctions.MatchesColor(this.GemColor, otherGemColor);
	}

	public Coroutine MoveToGridPosition(Point grid, PuzzleUI.TweenCallback callback = null, float duration = 0.3f)
	{
		return StartCoroutine(OnMoveToGridPosition(grid, callback, duration));
	}

	IEnumerator OnMoveToGridPosition(Point grid, PuzzleUI.TweenCallback callback, float duration)
	{
		IsMoving = true;
		var destPosition = this.PuzzleUI.GridToWorld(grid);

		var animationCompleted = false;
		HelperFunctions.MoveToTransform(
			cachedTransform,
			destPosition,
			duration,
			-1f,
			iTween.EaseType.easeOutQuad,
			null,
			() => { return SkipAnimations; },
			() => { animationCompleted = true; }
		);

		// Wait for animation to be completed or skipped!
		while(animationCompleted == false && SkipAnimations == false)
		{
			yield return null;
		}
		
		if (callback != null)
		{
			callback();
		}
		
		// Set the position to the new position!
		Position = destPosition;
		cachedTransform.localPosition = destPosition;
		
		IsMoving = false;
	}

	public void DoDestroyAnimation(float duration = 0.4f)
	{
		StartCoroutine(OnDestroyAnimation(duration));
	}

	IEnumerator OnDestroyAnimation(float duration)
	{
		IsMoving = true;
		// Clearing the mark and DestroyAt keeps the board from starting the destroy animation a
		// second time for this gem.
		MarkedForDestroy = false;
		DestroyAt = 0f;

		DoingDestroyAnimation = true;
		
		RemoveIdleEffect();

		if (!this.PuzzleUI.IsShowingLootReward)
		{
			var exp = this.PuzzleUI.GetGemExplosionPrefab(GemColor, false);
			if (exp)
			{
				var p = ParticleEffect.Create(exp, cachedTransform.parent.transform, 150);
				p.transform.localPosition = cachedTransform.localPosition;
			}
		}

		// Waits for the shrink to finish before the board callback, so the board is told only
		// after the gem has visibly gone.
		yield return HelperFunctions.ScaleTransform(cachedTransform, 0f, duration, -1f, iTween.EaseType.linear);
		
		this.PuzzleUI.DestroyGemCallback(this);
		
		IsMoving = false;
		gameObject.SafeDestroy();
	}
	
	public void HintPulse(bool keepPulsing, bool doCallback, float duration = 0.5f, int pulseRepeats = 3)
	{
		StartCoroutine(OnHintPulse(keepPulsing, doCallback, duration, pulseRepeats));
	}

	IEnumerator OnHintPulse(bool keepPulsing, bool doCallback, float duration, int pulseRepeats)
	{
		Pulsing = true;
		var animationCompleted = false;

		var numPulses = 0;

		// The loop also stops when the gem is selected, the pulse is stopped, or the gem starts
		// its destroy animation; with keepPulsing it runs until one of those happens.
		while ( (numPulses < pulseRepeats || keepPulsing) && false == this.Shake && Pulsing && false == this.DoingDestroyAnimation )
		{
			yield return HelperFunctions.ScaleTransform(
				cachedTransform,
				PulseScaleLarge,
				duration,
				-1f,
				iTween.EaseType.linear,
				null,
				() => { return SkipAnimations || DoingDestroyAnimation; },
				() => { animationCompleted = true; }
			);

			// Wait for animation to be completed or skipped!
			while (false == animationCompleted && false == SkipAnimations && false == DoingDestroyAnimation)
			{
				yield return null;
			}

			yield return HelperFunctions.ScaleTransform(
				cachedTransform,
				GemScaleNormal,
				duration,
				-1f,
				iTween.EaseType.linear,
				null,
				() => { return SkipAnimations || DoingDestroyAnimation; },
				() => { animationCompleted = true; }
			);

			// Wait for animation to be completed or skipped!
			while (false == animationCompleted && false == SkipAnimations && false == DoingDestroyAnimation)
			{
				yield return null;
			}

			numPulses++;

			// A pulse skipped in the frame the gem was placed (SkipAnimations) ends at once, so the next one waits
			// for the frame after: a pulse that keeps going does not run round within one frame.
			if (SkipAnimations)
				yield return null;
		}

		if (doCallback)
		{
			PuzzleUI.OnStopHintPulse();
		}
	}

	const float PULSE_OVERLAY_FADE_TIME = 0.6f;
	const float PULSE_FULL_ALPHA_HOLD_TIME = 1.0f;
	const float PULSE_NO_ALPHA_HOLD_TIME = 2.5f;

	// If a gem (like doomskull) has an overlay with PulseIcon prefix, these vars/fuctions
	// control the pulsation of that extra image.
	public UISprite PulseIconOverlay;
	public void StartPrettyOverlayPulse()
	{
		StartCoroutine( OnPrettyOverlayPulse() );
	}
	public void StopPrettyOverlayPulse()
	{
		OverlayPulsing = false;
	}
	IEnumerator OnPrettyOverlayPulse()
	{
		// Start at alpha 0, corresponding to the yellow My Turn style glow going full alpha
		PulseIconOverlay.alpha = 0;
		// Stagger delay
		yield return new WaitForSeconds( Random.value * PULSE_NO_ALPHA_HOLD_TIME );

		// Start the loop
		OverlayPulsing = true;
		// The loop ends once the overlay is hidden or disabled, which SetGemColor does for colours
		// that have no pulse sprite.
		while( OverlayPulsing && !DoingDestroyAnimation && PulseIconOverlay.isActiveAndEnabled )
		{
			// Fade to full alpha
			HelperFunctions.FadeWidget( PulseIconOverlay,
										PulseIconOverlay.alpha,
										1,
										PULSE_OVERLAY_FADE_TIME );
			// Hold at full
			yield return new WaitForSeconds( PULSE_FULL_ALPHA_HOLD_TIME );
			// The gem may have started its destroy animation during the hold, so the fade back out
			// is skipped.
			if( DoingDestroyAnimation ) // Safety check
			{
				break;
			}

			// Full to no alpha
			HelperFunctions.FadeWidget( PulseIconOverlay,
										PulseIconOverlay.alpha,
										0,
										PULSE_OVERLAY_FADE_TIME );
			// Hold at 0 alpha
			yield return new WaitForSeconds( PULSE_NO_ALPHA_HOLD_TIME );
		}
	}
	
	
	
	/// <summary>
	/// Make sure the gem is correct size.
	/// </summary>
	public void EnsureGemCorrectSize()
	{
		isCheckingSize = false;

		// Do not re-scale special gems... at least for now.
		if (GemColor >= GemColor.Wildcard)
		{
			return;
		}

		// Only update if it isn't the right scale and shouldn't be deleted.
		if (transform.localScale != Vector3.one &&
			transform.localScale != PuzzleGem.GemScaleNormal &&
			MarkedForDestroy == false)
		{
			HelperFunctions.ScaleTransform(
				cachedTransform,
				GemScaleNormal,
				0.1f,
				-1f,
				iTween.EaseType.linear,
				null,
				() => { return SkipAnimations; }
			);
		}
	}
	
	/// <summary>
	/// Check if the other gem is neighbouring this gem.
	/// </summary>
	public bool IsNeighbouringGem(PuzzleGem otherGem)
	{
		var result = false;
		if (IsSwappable && otherGem.IsSwappable)
		{
			result = ( ( otherGem.Grid.X == Grid.X - 1 || otherGem.Grid.X == Grid.X + 1 ) && otherGem.Grid.Y == Grid.Y ) ||
						( ( otherGem.Grid.Y == Grid.Y + 1 || otherGem.Grid.Y == Grid.Y - 1 ) && otherGem.Grid.X == Grid.X );
		}
		
		return result;
	}
	
	public void MarkUsed()
	{
		Used = true;
	}
	
	public void OnPress(bool isDown)
	{
		// If the input doesn't match any of the possibilities to tap the gem, do nothing.
		if (IsMoving || PuzzleUI.IsBusy || (UICamera.currentTouchID == -2 && GoWApplication.CHEATS == false) || UICamera.currentTouchID == -3)
		{
			return;
		}
		
		if (isDown && // is the press down?
			PuzzleUI.AreGemsMoving() == false &&
			PuzzleUI.AreGemsWaitingForDestroy() == false &&
			PuzzleUI.AreGemsWaitingForConversion() == false)
		{
			if (this.PuzzleUI.CheatButtonsPuzzle && this.PuzzleUI.CheatButtonsPuzzle.State == CheatButtonsPuzzle.CheatState.ChangeGemMode || 
			    this.PuzzleUI.CheatButtonsTreasure && this.PuzzleUI.CheatButtonsTreasure.State == CheatButtonsTreasure.CheatState.ChangeGemMode)
			{
				this.PuzzleUI.DebugChangeGemColor(this);
				return;
			}
			
			PuzzleGem previousGem = this.PuzzleUI.GetSelectedGem();
			
			// A tapped neighbour of a selected gem keeps the previous selection, so the click can swap them.
			if (previousGem == null || // nothing is selected yet so it must be valid.
				previousGem == this || // gem has been double tapped on the same gem, so it is valid.
				previousGem.Shake == false || // It was not selected anyway so it doesn't matter that it was tapped.
				!IsNeighbouringGem(previousGem)) // tapping a gem that isn't a neighbour selects it instead.
			{
				this.PuzzleUI.SetSelectedGem(this);
			}
		}
	}
	
	// When a gem is clicked, set it as the currently selected gem.
	public void OnClick()
	{
		// Right and middle clicks never create board input here, even with cheats on.
		if (UICamera.currentTouchID == -2 || UICamera.currentTouchID == -3)
		{
			return;
		}
		
		var input = GameController.Buttons.South;
		
		// If a gem is already selected, try changing things to a gem on the correct side.
		var selectedGem = this.PuzzleUI.GetSelectedGem();
		if (selectedGem != null && selectedGem != this && selectedGem.Shake && IsNeighbouringGem(selectedGem))
		{
			// The direction is the side the selected gem lies on as seen from this gem: a selected
			// gem one column to the left gives DPadRight, and the reverse direction for the other
			// sides.
			if (selectedGem.Grid.X == Grid.X - 1)
			{
				input = GameController.Buttons.DPadRight;
			}
			else if (selectedGem.Grid.X == Grid.X + 1)
			{
				input = GameController.Buttons.DPadLeft;
			}
			else if (selectedGem.Grid.Y == Grid.Y - 1)
			{
				input = GameController.Buttons.DPadUp;
			}
			else if (selectedGem.Grid.Y == Grid.Y + 1)
			{
				input = GameController.Buttons.DPadDown;
			}
		}
		
		PuzzleUI.OnControllerEvent(new ControllerEvent(input));
	}
	
	public void OnDragStart()
	{
		if (IsMoving || PuzzleUI.IsPlayerTurn == false || IsSwappable == false)
		{
			return;
		}
		
		moveDistance = Vector2.zero;
	}
	
	public void OnDrag(Vector2 dragDelta)
	{
		// Drags only count on the gem that is currently selected; other gems ignore them.
		if (IsMoving || PuzzleUI.IsPlayerTurn == false || IsSwappable == false || PuzzleUI.GetSelectedGem() != this)
		{
			return;
		}
		
		// moveDistance is not reset after an event is sent, so a drag past the tolerance sends one
		// event for every further drag update until the next drag start.
		moveDistance += dragDelta;
		
		// Check if the mouse has dragged far enough.
		if (moveDistance.magnitude > DragTolerance)
		{
			
			var input = GameController.Buttons.RStickDown;
			// The larger axis picks the direction; a tie goes to the vertical branch, so the
			// initial RStickDown value is always overwritten.
			if (Mathf.Abs(moveDistance.x) > Mathf.Abs(moveDistance.y))
			{
				input = moveDistance.x > 0 ? GameController.Buttons.DPadRight : GameController.Buttons.DPadLeft;
			}
			else
			{
				input = moveDistance.y > 0 ? GameController.Buttons.DPadUp : GameController.Buttons.DPadDown;
			}
			
			var controllerEvent = new ControllerEvent(input);
			PuzzleUI.OnControllerEvent(controllerEvent);
		}
	}

	public string GetFestiveGemSuffix()
	{
		if (this.PuzzleUI.EnableFestiveGems && GemSupportsFestiveGem(FestiveGemType, GemColor))
		{
			// The suffix is "_" plus the lower-case enum name of the festive type.
			return string.Format("_{0}", FestiveGemType.SafeToString().ToLowerInvariant() );
		}

		return string.Empty;
	}

	public static bool GemSupportsFestiveGem(FestiveGem festiveGem, GemColor color)
	{
		if (festiveGem == FestiveGem.None)
		{
			return false;
		}
		// Skull supports every festive type, Green supports only Leprechaun, and every other
		// colour has no festive artwork.
		switch (color)
		{
		case GemColor.Skull:
			return true;
		case GemColor.Green:
			switch (festiveGem)
			{
			case FestiveGem.Leprechaun:
				return true;
			}
			break;
		}
		return false;
	}
}
