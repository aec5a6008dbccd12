/*
 * Base class for the hoard menu tabs. Init caches the economy model and the parent menu. While a
 * tab is active, it re-reads the current kingdom's hoard level, quality and XP on every user data
 * change. Activate subscribes and Deactivate unsubscribes, so these two calls must stay paired.
 * Static helpers give the triangular XP curve and colour a value against a baseline.
 */
using UnityEngine;

public class FactionTreasureHoardMenuTab : GWTabPanel
{
  /// <summary>
  /// The integer value of TabType is returned as TabIndex.
  /// </summary>
  public FactionTreasureHoardMenu.FactionTreasureTabs TabType;

  protected FactionTreasureHoardMenu ParentFactionHoardMenu;

  protected GWEconomyModel EconomyModel;

  protected int CurrentTreasureHoardLevel;
  protected int CurrentTreasureHoardQuality;
  protected int CurrentTreasureHoardXP;

  protected override int TabIndex
  {
    get
    {
      return (int)TabType;
    }
  }

  public bool IsBusy { get; protected set; }

  public override void Init(GWMenuElement parent)
  {
    EconomyModel = GWGameState.Inst.EconomyModel;

    base.Init(parent);

    ParentFactionHoardMenu = parent as FactionTreasureHoardMenu;
  }

  public override void Activate()
  {
    base.Activate();

    RefreshData();

    GWGameState.Inst.OnUserDataChanged += RefreshData;
  }

  public override void Deactivate()
  {
    base.Deactivate();

    GWGameState.Inst.OnUserDataChanged -= RefreshData;
  }

  public virtual void RefreshData()
  {
    EconomyModel = GWGameState.Inst.EconomyModel;

    GWProgress progressData = GWGameState.Inst.UserData.GetKingdomProgressData(GWGameState.Inst.UserData.CurrentKingdomId);
    // With no progress data the previous values are kept, which are 0 before any successful read.
    if (progressData != null)
    {
      CurrentTreasureHoardLevel = progressData.TreasureHoardLevel;
      CurrentTreasureHoardQuality = progressData.TreasureHoardQuality;
      CurrentTreasureHoardXP = progressData.TreasureHoardXP;
    }
  }

  public static int GetXPForLevel(int checkLevel)
  {
    // Total XP for a level is the triangular number n(n+1)/2, so level 4 needs 10 XP. The product
    // of two consecutive integers is even, so the integer division is exact.
    return Mathf.RoundToInt(checkLevel * (checkLevel + 1) / 2);
  }

  public static int GetLevelForXP(int XP)
  {
    // Inverse of GetXPForLevel, rounded down: XP 10 gives sqrt(81)=9, then (9-1)/2=4. XP 12 gives
    // sqrt(97)≈9.85, which floors to level 4.
    return Mathf.FloorToInt((Mathf.Sqrt((8 * XP) + 1) - 1) / 2);
  }

  protected string GetNumberCompareWithColorToString(float displayValue, float checkValue, string stringFunction = "{0}", Color? defaultColor = null)
  {
    Color currentColor = GetColorFromDifference(displayValue, checkValue, defaultColor);
    return HelperFunctions.ColourString(currentColor, string.Format(stringFunction, displayValue));
  }

  /// <summary>
  /// Returns defaultColor (or white) when the values are approximately equal, green when
  /// displayValue is higher, and grey when it is lower. For example, 3 against 2 is green.
  /// </summary>
  protected Color GetColorFromDifference(float displayValue, float checkValue, Color? defaultColor = null)
  {
    if (Mathf.Approximately(checkValue, displayValue))
    {
      return defaultColor ?? Color.white;
    }
    else
    {
      return displayValue > checkValue ? Color.green : Color.grey;
    }
  }
}
