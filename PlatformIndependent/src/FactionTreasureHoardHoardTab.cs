/*
 * Shows a faction treasure hoard tab where the player steps a target level, which wraps between 1
 * and the maximum, with buttons or DPad left/right. For that target level, each stat shows its
 * bonus compared with the current level's bonus, and an arc bar shows XP progress toward the next
 * level. Activate copies the parent menu's target level, and every change goes through
 * UpdateCurrentTargetLevel into SetBonusesStats.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class FactionTreasureHoardHoardTab : FactionTreasureHoardMenuTab 
{
	[Serializable]
	public class StatDisplay 
	{
		public UILabel Value;
		public UITexture StatBackground;
		public UITexture Background;
		public string BackgroundFileBase;

		/// <summary>
		/// StatDisplay is a plain serializable class, not a MonoBehaviour, so its loading coroutine
		/// runs on GWGameState.Inst.
		/// </summary>
		public Coroutine Init(float xOffset = 0.5f, float yOffset = 0.5f)
		{
			return GWGameState.Inst.StartCoroutine(InitAsync(xOffset, yOffset));
		}

		protected IEnumerator InitAsync(float xOffset, float yOffset)
		{
			// Both texture loads start before any yield, so they run together, and the loop then
			// waits for each.
			var runningCoroutines = new List<Coroutine>();

			runningCoroutines.Add(StatBackground.SetTextureName(String.Format("Graphics/{0}/MasteryCards.png", GWAssetManager.ASSETS_QUALITY), "spell_mastery_circle_big"));

			runningCoroutines.Add(Background.SetTextureAndOffset(
                HelperFunctions.GetBackgroundTextureFilePath(BackgroundFileBase), BackgroundFileBase, xOffset, yOffset));

			for (var i = 0; i < runningCoroutines.Count; i++)
			{
				yield return runningCoroutines[i];
			}
		}

	}

	public StatDisplay[] Stats;
	
	public UITexture CurrentLevelBackground;
	public int CurrentTargetLevel;

	public GWArcProgressBar ProgressBar;

	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);

		for (var i = 0; i < Stats.Length; i++)
		{
			Stats[i].Init();
		}

		CurrentLevelBackground.SetTextureAndOffset(
            HelperFunctions.GetBackgroundTextureFilePath("Vault"), "Vault", 0.85F, 0.3F, 
			true, HelperFunctions.ImageRatio.Automatic, 1.2f);
	}

	public override void Activate()
	{
		CurrentTargetLevel = ParentFactionHoardMenu.TargetLevel;
		SetBonusesStats(CurrentTargetLevel, true);

		base.Activate();
	}

	public override void Deactivate()
	{
		base.Deactivate();
	}

	public override void RefreshData()
	{
		base.RefreshData();

		// A negative target level means the current hoard level.
		UpdateCurrentTargetLevel(CurrentTargetLevel < 0 ? CurrentTreasureHoardLevel : CurrentTargetLevel);
	}

	public void SetBonusesStats(int targetLevel = -1, bool isInit = false)
	{
		if (targetLevel < 0)
		{
			targetLevel = CurrentTreasureHoardLevel;
		}
		// Missing or short bonus arrays leave the affected stats at 0.
		var currentStats = EconomyModel.CalculateSkillBonusesForTreasureHoardLevel(CurrentTreasureHoardLevel);
		var desiredStats = EconomyModel.CalculateSkillBonusesForTreasureHoardLevel(targetLevel);

		for (var i = 0; i < Stats.Length; ++i)
		{
			var currentStatVal = 0;
			var desiredStatVal = 0;
			if (desiredStats != null && i < desiredStats.Length)
			{
				desiredStatVal = desiredStats[i];
			}
			if (currentStats != null && i < currentStats.Length)
			{
				currentStatVal = currentStats[i];
			}

			Stats[i].Value.text = GetNumberCompareWithColorToString(desiredStatVal, currentStatVal, "+{0}");
		}


		// For example, XP 1200 with the level starting at 1000 and the next at 1500 gives 200/500
		// and a fill of 0.4. XP below the level's start clamps to 0, and at max level the span is
		// 0, so the fill is 0.
		int xpLevelBegan = GetXPForLevel(targetLevel);
		int xpLevelEnded = GetXPForLevel(Mathf.Min(EconomyModel.TreasureHoardMaxLevel, targetLevel + 1));
		int levelXp = xpLevelEnded - xpLevelBegan;
		int currentLevelXp = Mathf.Clamp(CurrentTreasureHoardXP - xpLevelBegan, 0, levelXp);
		float percentToNextLevel = levelXp != 0 ? (float)currentLevelXp / (float)levelXp : 0f;

        string outOfString = string.Format("{0}/{1}", HelperFunctions.LocalizeInt(currentLevelXp), HelperFunctions.LocalizeInt(levelXp));

		if (targetLevel >= EconomyModel.TreasureHoardMaxLevel)
		{
			outOfString = "[MAX_LEVEL]";
			targetLevel = EconomyModel.TreasureHoardMaxLevel;
		}

		string levelString = GetNumberCompareWithColorToString(targetLevel, CurrentTreasureHoardLevel);


		ProgressBar.SetLabels(levelString, outOfString);
		// The first fill after activation is set without animation.
		ProgressBar.AnimateFill(percentToNextLevel, (isInit ? 0f : 0.25f));
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		if (controllerEvent.Button == GameController.Buttons.DPadLeft || controllerEvent.Button == GameController.Buttons.DPadRight)
		{
			var dir = controllerEvent.Button == GameController.Buttons.DPadLeft ? -1 : 1;
			IncrementCurrentTargetLevel(dir);
			return true;
		}
		else
		{
			return base.OnControllerEvent(controllerEvent);
		}
	}

	public void OnClickRemoveCurrentTargetLevel()
	{
		IncrementCurrentTargetLevel(-1);
	}

	public void OnClickAddCurrentTargetLevel()
	{
		IncrementCurrentTargetLevel(1);
	}

	protected void IncrementCurrentTargetLevel(int dir)
	{
		UpdateCurrentTargetLevel(CurrentTargetLevel + dir);
	}

	protected void UpdateCurrentTargetLevel(int value)
	{
		int loopedValue = LoopedValue(value, 1, EconomyModel.TreasureHoardMaxLevel);
		
		CurrentTargetLevel = loopedValue;
		
		SetBonusesStats(CurrentTargetLevel);
	}

	/// <summary>
	/// Wraps val into [min, max] and corrects C#'s negative remainder; with 1 to 10, 0 becomes 10
	/// and 11 becomes 1.
	/// </summary>
	private int LoopedValue(int val, int min, int max)
	{
		int range = max - min + 1;
		int ret = (val - min) % range;
		if (ret < 0) ret += range;
		return min + ret;
	}
}
