/*
 * Keeps a pool of Shield objects and colour lookups for their parts. Awake registers Inst, and
 * Start fills the pool with 25 inactive shields and fixed part counts. A coroutine on
 * GWGameState.Inst then waits for GWAssetManager's initial assets, reads the real counts from
 * asset bundles and atlases, and tops the pool up. GetGuildShieldFromStack pops a shield,
 * activates it and reparents it, and ReturnGuildShield reverses those steps. The colour methods
 * pick a palette by part, reject blocked indexes and scale brightness by PartBrightnessPercent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GuildShieldMgr : MonoBehaviour
{
	public static GuildShieldMgr Inst;

	/// <summary>
	/// Holds only inactive shields parented under this object; shields handed out are not tracked.
	/// </summary>
	protected Stack<Shield> GuildShieldPool;
	private const int INITIAL_GUILD_SHIELD_POOL_SIZE = 25;

	public Shield GuildShieldPrefab;
	protected GameObject ShieldHolder;

	public Color[] ShieldColors;
	public Color[] ShieldForegroundColors;

	public int[] BaseBlockColorIndex;
	public int[] MaskBlockColorIndex;
	public int[] EmblemBlockColorIndex;
	public int[] FrameBlockColorIndex;

	/// <summary>
	/// One brightness factor per part, in ShieldType order. Count sizes the array at 4.
	/// </summary>
	public float[] PartBrightnessPercent = new float[ (int)ShieldType.Count ] { 1.0f, 1.0f, 1.0f, 1.0f };

	public enum ShieldType
	{
		Base = 0,
		Mask = 1,
		Emblem = 2,
		Frame = 3,

		/// <summary>
		/// Not a part; used only as the number of parts.
		/// </summary>
		Count
	}

	public int ColorsAvailable { get; protected set; }
	public int ShieldsAvailable { get; protected set; }
	public int MasksAvailable { get; protected set; }
	public int EmblemsAvailable { get; protected set; }
	public int FramesAvailable { get; protected set; }

	void Awake()
	{
		Inst = this;
		ShieldHolder = gameObject;
	}

	void Start()
	{
		InitialisePools();
	}

	private void InitialisePools()
	{
		GuildShieldPool = new Stack<Shield>(INITIAL_GUILD_SHIELD_POOL_SIZE);
		for (int i = 0; i < INITIAL_GUILD_SHIELD_POOL_SIZE; i++)
		{
			CreateNewShield();
		}

		// ColorsAvailable is the longer palette's length, so some indexes can exceed the shorter
		// palette. GetColorForPart returns white for those.
		ColorsAvailable = Mathf.Max(ShieldColors.Length, ShieldForegroundColors.Length);
		// These counts hold until CollectShieldInformation overwrites them once assets load.
		ShieldsAvailable = 1;
		MasksAvailable = 12;
		EmblemsAvailable = 16;
		FramesAvailable = 3;

		// Requires GWGameState.Inst to exist by the time Start runs.
		GWGameState.Inst.StartCoroutine(CollectShieldInformation());
	}

	protected void CreateNewShield()
	{
		Shield newShield = ShieldHolder.gameObject.InstantiateChild(GuildShieldPrefab);
		newShield.gameObject.SetActive(false);
		GuildShieldPool.Push(newShield);
	}

	protected IEnumerator CollectShieldInformation()
	{
		while (GWAssetManager.Inst == null || GWAssetManager.Inst.InitialAssetsLoaded == false)
		{
			yield return null;
		}
		List<Coroutine> runningCoroutines = new List<Coroutine>(2);

		ColorsAvailable = Mathf.Max(ShieldColors.Length, ShieldForegroundColors.Length);
		ShieldsAvailable = HelperFunctions.GetNumAtlasesFromAssetBundles(HelperFunctions.GetGuildShieldBasePath());
		MasksAvailable = HelperFunctions.GetNumAtlasesFromAssetBundles(HelperFunctions.GetGuildShieldMaskPath());

		string emblemFilePath = HelperFunctions.GetGuildShieldEmblemPath();
		// Emblem and frame counts are set inside the load callbacks. The loop below yields on both
		// coroutines, so both counts are in place before the pool grows.
		runningCoroutines.Add(GWTextureManager.Inst.LoadTexture(emblemFilePath, null, null, false, false, new Rect(), () =>
		{
			EmblemsAvailable = HelperFunctions.GetNumSpritesInsideAtlas(emblemFilePath, "Sigil_{0}");
		}));

		string frameFilePath = HelperFunctions.GetGuildShieldFramePath(0);
		runningCoroutines.Add(GWTextureManager.Inst.LoadTexture(frameFilePath, null, null, false, false, new Rect(), () =>
		{
			FramesAvailable = HelperFunctions.GetNumSpritesInsideAtlas(frameFilePath, "Frame_{0}");
		}));
		for(int i = 0; i < runningCoroutines.Count; i++)
		{
			yield return runningCoroutines[i];
		}

		// Grows the pool to one more than the largest part count, counting only shields still in
		// the pool. With counts 1, 12, 16 and 3 the target is 17. If 20 of 25 shields are handed
		// out, 5 remain, so 12 are created.
		int maxValues = Mathf.Max(new int[] { ShieldsAvailable, MasksAvailable, EmblemsAvailable, FramesAvailable }) + 1;
		int currentStackLength = GuildShieldPool.Count;
		for (int i = currentStackLength; i < maxValues; i++)
		{
			CreateNewShield();
		}
	}

	public Shield GetGuildShieldFromStack(Transform parent = null)
	{
		// An empty pool grows by one, so this never fails for lack of shields.
		if (GuildShieldPool.Count <= 0)
		{
			CreateNewShield();
		}

		Shield tempShield = GuildShieldPool.Pop();
		tempShield.gameObject.SetActive(true);
		// A null parent puts the shield at the scene root. The local transform is reset after
		// reparenting so its position, rotation and scale are identity relative to the new parent.
		tempShield.transform.parent = parent;
		ResetGuildShieldTransform(tempShield.transform);
		return tempShield;
	}

	public void ReturnGuildShield(Shield shield)
	{
		if (shield == null)
		{
			return;
		}

		// Moves the shield back under the pool object before it is deactivated and reset.
		shield.transform.parent = ShieldHolder.transform;
		ResetGuildShieldTransform(shield.transform);

		shield.gameObject.SetActive(false);
		shield.ResetShield();
		GuildShieldPool.Push(shield);
	}

	public Color[] GetColorArrayForPart(ShieldType shieldType)
	{
		switch(shieldType)
		{
			case ShieldType.Emblem:
			case ShieldType.Frame:
				return ShieldForegroundColors;
			// Any other value, including Count, falls back to the main palette.
			default:
			case ShieldType.Base:
			case ShieldType.Mask:
				return ShieldColors;
		}
	}

	public Color GetColorForPart(int index, int partIndex, ShieldType shieldType)
	{
		Color[] colors = GetColorArrayForPart(shieldType);
		// An index outside the palette gives white rather than throwing.
		if (index < 0 || index >= colors.Length)
		{
			return Color.white;
		}

		// partIndex is checked against the part's block list, and a blocked index also gives
		// white.
		if (!IsValidColorForPart(partIndex, shieldType))
		{
			return Color.white;
		}
		return TintColorForPart(colors[index], shieldType);
	}

	protected Color TintColorForPart(Color color, ShieldType shieldType)
	{
		float percentChange = 1.0f;
		int shieldIndex = (int)shieldType;
		if (PartBrightnessPercent != null && (shieldIndex >= 0 && shieldIndex < PartBrightnessPercent.Length))
		{
			percentChange = PartBrightnessPercent[(int)shieldType];
		}
		return TintColorValueByPercent(color, percentChange);
	}

	protected Color TintColorValueByPercent(Color color, float percentChange)
	{
		// A factor of 1 returns the colour unchanged and skips the HSV round trip.
		if (Mathf.Approximately(percentChange, 1.0f))
		{
			return color;
		}

		float hue, saturation, value;
		Color.RGBToHSV(color, out hue, out saturation, out value);
		// Only brightness is scaled. For example, 0.8 turns a value of 0.5 into 0.4 while hue and
		// saturation stay the same. The converted colour has alpha 1 whatever the input was.
		value = value * percentChange;
		return Color.HSVToRGB(hue, saturation, value);
	}

	public bool IsValidColorForPart(int partIndex, ShieldType shieldType)
	{
		int[] currentArray = null;
		switch(shieldType)
		{
			case ShieldType.Base:
				currentArray = BaseBlockColorIndex;
				break;

			case ShieldType.Mask:
				currentArray = MaskBlockColorIndex;
				break;

			case ShieldType.Emblem:
				currentArray = EmblemBlockColorIndex;
				break;

			case ShieldType.Frame:
				currentArray = FrameBlockColorIndex;
				break;
		}
		// A part without a block list, or a ShieldType with no case, allows every index.
		if (currentArray == null)
		{
			return true;
		}

		for (int i = 0; i < currentArray.Length; i++)
		{
			if (partIndex == currentArray[i])
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Does nothing when no manager exists, so the shield is left as it is.
	/// </summary>
	public static void ReturnShieldToPool(Shield shield)
	{
		if (Inst == null)
		{
			return;
		}
		Inst.ReturnGuildShield(shield);
	}

	/// <summary>
	/// Resets only local values, so the result depends on the transform's current parent.
	/// </summary>
	public static void ResetGuildShieldTransform(Transform targetTransform)
	{
		targetTransform.localPosition = Vector3.zero;
		targetTransform.localRotation = Quaternion.identity;
		targetTransform.localScale = Vector3.one;
	}
}
