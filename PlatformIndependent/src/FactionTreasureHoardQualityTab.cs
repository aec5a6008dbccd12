/*
 * Previews the chest rewards and the delve chest bonus at a chosen target quality, compared with
 * the hoard's current quality. The target starts from the parent menu's TargetQuality. D-pad
 * left/right or the add/remove buttons then step it, wrapping within 1..TreasureHoardMaxQuality,
 * and each step redraws the stat rows and the arc bar. Activate draws once instantly. It then
 * calls base.Activate, which runs the overridden RefreshData; that wraps the target and redraws
 * with the freshly read quality.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FactionTreasureHoardQualityTab : FactionTreasureHoardMenuTab
{
  public enum StatValues
  {
    Gold = 0,
    Souls,
    Glory,
    Ingots,
    DelveChest,

    Count
  }

  [System.Serializable]
  public class QualityStat
  {
    public UILabel Value;
    public UITexture StatBackground;
    public UITexture Background;

    public Coroutine Init(float xOffset = 0.5f, float yOffset = 0.5f)
    {
      // The returned Coroutine completes only after every texture load started in InitAsync has
      // been yielded.
      return GWGameState.Inst.StartCoroutine(InitAsync(xOffset, yOffset));
    }

    protected IEnumerator InitAsync(float xOffset, float yOffset)
    {
      List<Coroutine> runningCoroutines = new List<Coroutine>();

      runningCoroutines.Add(StatBackground.SetTextureName(string.Format("Graphics/{0}/MasteryCards.png", GWAssetManager.ASSETS_QUALITY), "spell_mastery_circle_big", false, true, default(Rect), null, false));

      // Yielding each load in turn makes the routine end only when all of them have finished.
      for (int i = 0; i < runningCoroutines.Count; ++i)
      {
        yield return runningCoroutines[i];
      }
    }
  }

  public QualityStat[] Stats;
  public UIWidget StatHolderWidget;
  public UITexture CurrentQualityBackground;

  public GWArcProgressBar ProgressBar;

  protected int CurrentTargetQuality;

  public override void Init(GWMenuElement parent)
  {
    base.Init(parent);

    // The row backgrounds are gathered so one cutout of the lab background can be applied across
    // all rows once that texture loads.
    UITexture[] statBackgrounds = new UITexture[Stats.Length];

    for (int i = 0; i < Stats.Length; ++i)
    {
      // The returned Coroutine is not awaited, so the row textures finish loading in the
      // background.
      Stats[i].Init();

      statBackgrounds[i] = Stats[i].Background;
    }

    string backgroundFilePath = HelperFunctions.GetBackgroundTextureFilePath("AlchemyLab");
    string backgroundFileBase = "AlchemyLab";
    GWTextureManager.Inst.LoadTexture(backgroundFilePath, null, null, false, false, default(Rect), delegate
    {
      GWTextureManager.Entry textureEntry;
      GWTextureAtlas.Entry atlasEntry;
      // If the texture or atlas entry cannot be found after loading, the cutout is skipped and the
      // rows keep their own backgrounds.
      if (!GWTextureManager.Inst.GetTextureAndAtlasEntries(backgroundFilePath, backgroundFileBase, out textureEntry, out atlasEntry))
      {
        return;
      }

      HelperFunctions.SetTextureCutout(statBackgrounds, StatHolderWidget, backgroundFilePath, backgroundFileBase);
    }, true);

    HelperFunctions.SetTextureAndOffset(CurrentQualityBackground, HelperFunctions.GetBackgroundTextureFilePath("Vault"), "Vault", 0.85f, 0.3f);
  }

  public override void Activate()
  {
    // The draw here uses quality values from the last refresh. The RefreshData run by
    // base.Activate redraws with fresh values.
    CurrentTargetQuality = ParentFactionHoardMenu.TargetQuality;

    SetBonusesStats(CurrentTargetQuality, isInit: true);

    base.Activate();
  }

  public override void RefreshData()
  {
    base.RefreshData();

    // A refresh wraps the stored target into 1..max, and a negative target becomes the current quality.
    UpdateCurrentTargetQuality(CurrentTargetQuality < 0 ? CurrentTreasureHoardQuality : CurrentTargetQuality);
  }

  public void SetBonusesStats(int targetQuality = -1, bool isInit = false)
  {
    if (targetQuality < 0)
    {
      targetQuality = CurrentTreasureHoardQuality;
    }

    // Values at the current quality are the baseline each target value is coloured against. Both
    // arrays follow StatValues order, so Stats must be laid out in that order.
    float[] checkValues = new float[]
    {
      EconomyModel.GetTreasureHoardQualityChestRewardsData("gold", CurrentTreasureHoardQuality),
      EconomyModel.GetTreasureHoardQualityChestRewardsData("soul", CurrentTreasureHoardQuality),
      EconomyModel.GetTreasureHoardQualityChestRewardsData("glory", CurrentTreasureHoardQuality),
      EconomyModel.GetTreasureHoardQualityChestRewardsData("ingot", CurrentTreasureHoardQuality),
      EconomyModel.GetTreasureHoardQualityBonusChestLevel(CurrentTreasureHoardQuality),
    };

    float[] displayValues = new float[]
    {
      EconomyModel.GetTreasureHoardQualityChestRewardsData("gold", targetQuality),
      EconomyModel.GetTreasureHoardQualityChestRewardsData("soul", targetQuality),
      EconomyModel.GetTreasureHoardQualityChestRewardsData("glory", targetQuality),
      EconomyModel.GetTreasureHoardQualityChestRewardsData("ingot", targetQuality),
      EconomyModel.GetTreasureHoardQualityBonusChestLevel(targetQuality),
    };

    for (int i = 0; i < Stats.Length; ++i)
    {
      // The DelveChest row shows the bonus chest level in localized text. The other rows are
      // multipliers floored at 1, so a reward value of 0 displays as "x1".
      if (i == (int)StatValues.DelveChest)
      {
        Stats[i].Value.TextId("[TREASURE_HOARD_DELVE_CHEST_BONUS]", GetNumberCompareWithColorToString(displayValues[i], checkValues[i]));
      }
      else
      {
        float currentMult = Mathf.Max(displayValues[i], 1f);
        float previousMult = Mathf.Max(checkValues[i], 1f);
        Stats[i].Value.text = GetNumberCompareWithColorToString(currentMult, previousMult, stringFunction: "x{0}");
      }
    }

    string valueText = GetNumberCompareWithColorToString(targetQuality, CurrentTreasureHoardQuality);
    // The bar is empty when the target is above the current quality and full otherwise. With
    // current 3 and target 5, the bar shows a green "5" and an empty bar; target 2 shows a grey
    // "2" and a full bar.
    float valueFill = targetQuality > CurrentTreasureHoardQuality ? 0f : 1f;
    ProgressBar.SetLabels(valueText);
    // During init the fill snaps instantly; later changes animate over 0.25 seconds.
    ProgressBar.AnimateFill(valueFill, (isInit ? 0f : 0.25f), iTween.EaseType.linear);
  }

  public override bool OnControllerEvent(ControllerEvent controllerEvent)
  {
    // Any event on these two buttons steps the target; the code does not check whether it is a
    // press.
    if (controllerEvent.Button == GameController.Buttons.DPadLeft || controllerEvent.Button == GameController.Buttons.DPadRight)
    {
      int dir = (controllerEvent.Button == GameController.Buttons.DPadLeft) ? -1 : 1;
      IncrementCurrentTargetQuality(dir);

      return true;
    }

    return base.OnControllerEvent(controllerEvent);
  }

  public void OnClickRemoveCurrentTargetQuality()
  {
    IncrementCurrentTargetQuality(-1);
  }

  public void OnClickAddCurrentTargetQuality()
  {
    IncrementCurrentTargetQuality(1);
  }

  protected void IncrementCurrentTargetQuality(int dir)
  {
    UpdateCurrentTargetQuality(CurrentTargetQuality + dir);
  }

  protected void UpdateCurrentTargetQuality(int value)
  {
    int newQuality = LoopedValue(value, 1, EconomyModel.TreasureHoardMaxQuality);
    CurrentTargetQuality = newQuality;

    SetBonusesStats(CurrentTargetQuality);
  }

  /// <summary>
  /// Wraps val into min..max inclusive. C# % keeps the sign of the dividend, so negative offsets
  /// get the range added. With min 1 and max 5, a value of 6 wraps to 1 and a value of 0 wraps to
  /// 5.
  /// </summary>
  private int LoopedValue(int val, int min, int max)
  {
    int range = max - min + 1;
    int offset = (val - min) % range;
    if (offset < 0)
    {
      offset += range;
    }

    return min + offset;
  }
}
