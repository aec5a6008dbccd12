/*
 * Drives a filled UISprite as an arc-shaped progress bar whose ends are trimmed by
 * StartAngleDegrees and EndAngleDegrees. Awake sets the sprite up as a filled sprite and turns
 * those angles into fractions of a full turn. FillAmountPercent then maps a 0–1 progress value
 * into the span left between the trimmed ends. AnimateFill eases that value over time on a
 * coroutine hosted by GWGameState.Inst. AnimateLoopsToTargetPercent builds on it to sweep the bar
 * once per level before settling on a final percent. It keeps its targets in fields, so calls made
 * during the sweeps update the running coroutine instead of starting another.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(UISprite))]
public class GWArcProgressBar: MonoBehaviour
{
	public UILabel Title;
	public UILabel Value;

	/// <summary>
	/// Degrees left unfilled at the start and end of the arc. They are read only in Awake, so
	/// changing them later has no effect on the mapping.
	/// </summary>
	public float StartAngleDegrees = 29.3f;
	public float EndAngleDegrees = 29.3f;
	public bool InvertFlipDirection = true;

	public UIBasicSprite.Flip Flip = UIBasicSprite.Flip.Vertically;
	public UIBasicSprite.FillDirection FillDirection = UIBasicSprite.FillDirection.Radial360;

	/// <summary>
	/// Fractions of a full 360° turn, set in Awake. For example, 29.3 / 360 ≈ 0.0814 for each end.
	/// </summary>
	public float StartPercent { get; protected set; }
	public float EndPercent { get; protected set; }

	public Color Color
	{
		get { return FillSprite.color; }
		set { FillSprite.color = value; }
	}

	/// <summary>
	/// Filled on first access from the UISprite that RequireComponent guarantees.
	/// </summary>
	private UISprite _fillSprite;
	public UISprite FillSprite
	{
		get
		{
			if (_fillSprite == null)
			{
				_fillSprite = GetComponent<UISprite>();
			}

			return _fillSprite;
		}
	}

	private float _fillAmountPercent = 0.0f;
	public float FillAmountPercent
	{
		get
		{
			return _fillAmountPercent;
		}
		set
		{
			// Out-of-range input is stored clamped, so the getter never returns less than 0 or
			// more than 1.
			_fillAmountPercent = Mathf.Clamp(value, 0.0f, 1.0f);

			// The clamped progress is scaled into the span between the trimmed ends. With both
			// ends at 0.0814 the span is 0.8372, so 0 maps to 0.0814, 0.5 maps to 0.5 and 1 maps
			// to 0.9186. If this is set before Awake, both offsets are still 0.
			FillSprite.fillAmount = (_fillAmountPercent * (1.0f - StartPercent - EndPercent)) + StartPercent;
		}
	}

	public void Awake()
	{
		UISprite fillSprite = GetComponent<UISprite>();
		fillSprite.type = UIBasicSprite.Type.Filled;
		fillSprite.fillDirection = FillDirection;
		fillSprite.invert = InvertFlipDirection;
		fillSprite.flip = Flip;

		StartPercent = StartAngleDegrees / 360.0f;
		EndPercent = EndAngleDegrees / 360.0f;
	}

	public void SetLabels(string value)
	{
		SetLabels(null, value);
	}

	public void SetLabels(string title, string value)
	{
		if (Title != null)
		{
			Title.TextId(title);
		}

		if (Value != null)
		{
			Value.TextId(value);
		}
	}

	public Coroutine AnimateFill(float fillTarget, float duration = 0.25f, iTween.EaseType fillEaseType = iTween.EaseType.linear)
	{
		// Coroutines need an active object, so an inactive bar jumps straight to the target and
		// returns null. A caller yielding on null waits one frame.
		if (gameObject.activeInHierarchy)
		{
			return GWGameState.Inst.StartCoroutine(AnimateFillAsync(fillTarget, duration, fillEaseType));
		}
		FillAmountPercent = fillTarget;
		return null;
	}

	private IEnumerator AnimateFillAsync(float fillTarget, float duration, iTween.EaseType fillEaseType = iTween.EaseType.linear)
	{
		float startFill = FillAmountPercent;
		// Nothing to animate, so the method exits at once with the value unchanged.
		if (startFill == fillTarget)
		{
			FillAmountPercent = startFill;
			yield break;
		}
		iTween.EasingFunction FillEasingFunction = iTween.GetEasingFunction(fillEaseType);

		float time = duration;
		while (time > 0.0f)
		{
			time -= Time.deltaTime;
			time = Mathf.Max(0.0f, time);

			// time runs down from duration to 0, so time/duration goes from 1 to 0. The start and
			// end arguments are passed swapped so the value moves from startFill to fillTarget.
			// For easing curves that are not symmetric, this plays the curve mirrored in time.
			FillAmountPercent = FillEasingFunction(fillTarget, startFill, time / duration);
			yield return null;
		}
		// Lands exactly on the target even when duration is 0 or below and the loop never ran.
		FillAmountPercent = fillTarget;
	}

	/// <summary>
	/// currentAnimationLevel is the level the bar currently shows. It starts at 0 and persists
	/// across calls. The other fields hold the latest request that the running coroutine reads.
	/// </summary>
	protected int currentAnimationLevel = 0;
	protected int currentTargetRotation = 0;
	protected float currentFinalPercent = 0.0f;
	protected int maxRotations = 0;

	protected Coroutine animatingFillCoroutine = null;
	protected bool fillTypeAnimating = false;

	protected System.Action<int> OnLoopCompleteCallback = null;

	/// <summary>
	/// Divisor in the sweep-time formula. Each level still to go shortens a full sweep, and at 15
	/// or more levels away a sweep takes 0.01 s.
	/// </summary>
	private const float rotationAnimationTimeModifierPower = 15.0f;

	public Coroutine AnimateLoopsToTargetPercent(int targetRotationIndex, float targetFinalPercent, int maxLoops = -1, System.Action<int> loopCompleteCallback = null, float duration = 0.25f)
	{
		currentTargetRotation = targetRotationIndex;
		currentFinalPercent = targetFinalPercent;
		// A value of zero or less means no cap on the level.
		maxRotations = maxLoops <= 0 ? int.MaxValue : maxLoops;
		OnLoopCompleteCallback = loopCompleteCallback;
		if (animatingFillCoroutine == null)
		{
			animatingFillCoroutine = GWGameState.Inst.StartCoroutine(AnimateLoopsToTargetPercentAsync(duration));
		}
		return animatingFillCoroutine;
	}

	protected IEnumerator AnimateLoopsToTargetPercentAsync(float duration)
	{
		// Delay 1 frame to make sure all the state values are set
		yield return HelperFunctions.waitForEndOfFrame;

		// Someone else is still animating this ArcProgressBar, wait for them to finish
		while (fillTypeAnimating)
		{
			yield return null;
		}

		fillTypeAnimating = true;

		while(currentAnimationLevel != currentTargetRotation)
		{
			bool isIncrease = currentAnimationLevel < currentTargetRotation;
			int direction = isIncrease ? 1 : -1;

			bool isFillPercentAtEdge = Mathf.Approximately(0.0f, FillAmountPercent) || Mathf.Approximately(1.0f, FillAmountPercent);
			float targetFill = isIncrease ? 1.0f : 0.0f;

			// When the current or next level hits the cap, the level steps once in the current
			// direction and the loop ends. That step plays no sweep and makes no per-loop
			// callback.
			bool isMaxLevel = currentAnimationLevel == maxRotations || (currentAnimationLevel + direction) == maxRotations;
			if (isMaxLevel)
			{
				currentAnimationLevel += direction;
				break;
			}

			// Skips the sweep only when the bar already sits at the edge it is heading for.
			if (!isFillPercentAtEdge || !Mathf.Approximately(targetFill, FillAmountPercent))
			{
				// Just animate the bar to the end, this is because if you were already animating from 0 - 30% and you get a notification to animate from 0-80%
				// we have to finish the animation from 0-30% first before we can animate it from 0-100%
				if (duration > 0.0f)
				{
					float currentDurationTime = duration;
					if (isFillPercentAtEdge)
					{
						// Starting from an edge, the time shrinks with the number of levels left.
						// With duration 0.25 and 5 levels left, Lerp(0.25, 0.01, 5/15) gives 0.17
						// s. Lerp clamps, so 15 or more levels give 0.01 s.
						currentDurationTime = Mathf.Lerp(duration, 0.01f, Mathf.Abs(currentAnimationLevel - currentTargetRotation) / rotationAnimationTimeModifierPower);
					}
					else
					{
						// A partly filled bar gets time in proportion to the distance left.
						// Increasing from 0.4 gives Lerp(0.01, 0.25, 0.6) = 0.154 s.
						currentDurationTime = Mathf.Lerp(0.01f, duration, Mathf.Abs((isIncrease ? 1.0f : 0.0f) - FillAmountPercent));
					}
					// Yielding the returned Coroutine waits until that fill finishes.
					yield return AnimateFill(targetFill, currentDurationTime);
				}
			}

			currentAnimationLevel += direction;
			// Wraps to the opposite edge so the next level starts from empty when rising, or from
			// full when falling.
			FillAmountPercent = isIncrease ? 0.0f : 1.0f;
			if (OnLoopCompleteCallback != null)
			{
				OnLoopCompleteCallback(currentAnimationLevel);
			}

		}

		// Cleared before the final fill, so a new call during it starts a fresh coroutine. That
		// coroutine waits on fillTypeAnimating.
		animatingFillCoroutine = null;
		yield return AnimateFill(currentFinalPercent, duration);

		fillTypeAnimating = false;

		// Called once more after the final fill, with the level the bar ended on.
		if (OnLoopCompleteCallback != null)
		{
			OnLoopCompleteCallback(currentAnimationLevel);
		}
	}
}
