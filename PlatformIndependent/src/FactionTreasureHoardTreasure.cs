/*
 * A button card for one troop that can be fed into the hoard. It shows the troop's art,
 * rarity-coloured borders, name, XP gain and upgrade chance, and tracks how many of the player's
 * owned copies are allocated. Init stores a callback and runs the loading on the game state's
 * coroutine host. The increase and decrease presses only report +1 or -1 to that callback; the
 * count changes only through IncrementQuantity or UpdateQuantity. Selection changes and control
 * scheme changes toggle the controller help icon.
 */
using UnityEngine;
using Dalnorex;
using System.Collections;
using System.Collections.Generic;

public class FactionTreasureHoardTreasure : GWButton
{
  public UITexture Image;
  public UILabel UsingQuantity;
  public UILabel TroopName;
  public UILabel XPIncrease;
  public UILabel ChestChanceIncrease;
  public GWButton RemoveQuantityButton;
  public GameObject QuantityHolder;
  public QuantityContainer QuantityContainerPrefab;

  public UISprite[] CardBorders;

  public ControllerIcon HelpButtonIcon;

  protected QuantityContainer RemainingQuantity;

  public GWEconomyModel.TreasureValueData TreasureData { get; protected set; }
  public int TroopId { get; protected set; }
  public GWTroopData TroopData { get; protected set; }
  public GWTroopDataProgress TroopDataProgress { get; protected set; }

  public System.Action<FactionTreasureHoardTreasure, int> OnUpdateQualityCallback { get; protected set; }

  public int MaxQuantity { get; protected set; }
  public int CurrentQuantity { get; protected set; }

  public override void Init(GWMenuElement parent)
  {
    base.Init(parent);

    // The remove button is initialised with this card's parent rather than with the card itself.
    RemoveQuantityButton.Init(parent);
  }

  public Coroutine Init(int troopId, GWEconomyModel.TreasureValueData treasureData, System.Action<FactionTreasureHoardTreasure, int> onUpdateQuantity)
  {
    OnUpdateQualityCallback = onUpdateQuantity;

    return GWGameState.Inst.StartCoroutine(InitAsync(troopId, treasureData));
  }

  protected IEnumerator InitAsync(int troopId, GWEconomyModel.TreasureValueData treasureData)
  {
    TroopId = troopId;
    TreasureData = treasureData;

    // The XP and chance labels are filled before the troop lookup, so they show even when the
    // troop is unknown and the routine stops early.
    UpdateDisplayData();

    TroopData = GWTroopDataMgr.Inst.GetTroopData(TroopId);
    if (TroopData == null)
    {
      yield break;
    }

    List<Coroutine> runningCoroutines = new List<Coroutine>();

    // The remaining-quantity container is created only once and reused when the card is
    // initialised again.
    if (RemainingQuantity == null)
    {
      RemainingQuantity = QuantityHolder.InstantiateChild<QuantityContainer>(QuantityContainerPrefab);
    }

    Color rarityColor = HelperFunctions.RarityToColor(TroopData.GetRarityIndex());
    for (int i = 0; i < CardBorders.Length; ++i)
    {
      CardBorders[i].color = rarityColor;
      CardBorders[i].ClearAnchors();
    }

    TroopName.TextId(TroopData.Name);

    string cardName = HelperFunctions.GetTroopCardTextureFilePath(TroopData.FileBase);
    runningCoroutines.Add(Image.SetTextureName(cardName, TroopData.FileBase, false, false, default(Rect), null, true));

    CurrentQuantity = 0;
    RefreshData();

    for (int i = 0; i < runningCoroutines.Count; ++i)
    {
      yield return runningCoroutines[i];
    }
  }

  public void RefreshData()
  {
    TroopDataProgress = GWGameState.Inst.UserData.GetTroopProgress(TroopId);
    // The cap is the number of copies the player owns, or 0 when there is no progress entry.
    MaxQuantity = TroopDataProgress != null ? TroopDataProgress.Amount : 0;
    CurrentQuantity = 0;
    // A step of 0 runs the clamp and redraw with nothing allocated, which also disables the card
    // when none are owned.
    IncrementQuantity(0);

    UpdateDisplayData();
  }

  public override bool OnControllerEvent(ControllerEvent controllerEvent)
  {
    // The button shown on the help icon removes one copy.
    if (controllerEvent.Button == ControllerIconMapper.ConvertIconToGameControllerButton(HelpButtonIcon.IconType))
    {
      OnDecreaseButtonPressed();
      return true;
    }
    else if (controllerEvent.IsConfirmButton && !Disabled && OnClick != null)
    {
      // When the card is enabled, confirm runs every OnClick handler directly.
      for (int i = 0; i < OnClick.Count; ++i)
      {
        OnClick[i].Execute();
      }
      return true;
    }

    return base.OnControllerEvent(controllerEvent);
  }

  public void OnIncreaseButtonPressed()
  {
    if (OnUpdateQualityCallback != null)
    {
      OnUpdateQualityCallback(this, 1);
    }
  }

  public void OnDecreaseButtonPressed()
  {
    if (OnUpdateQualityCallback != null)
    {
      OnUpdateQualityCallback(this, -1);
    }
  }

  public void IncrementQuantity(int dir)
  {
    UpdateQuantity(CurrentQuantity + dir);
  }

  public void UpdateQuantity(int quantity)
  {
    // The count is clamped to the owned copies. With MaxQuantity 3 and a request of 5,
    // CurrentQuantity becomes 3, remaining is 0, and the card is disabled.
    CurrentQuantity = Mathf.Clamp(quantity, 0, MaxQuantity);
    int remainingQuantity = MaxQuantity - CurrentQuantity;

    Disabled = (remainingQuantity <= 0);

    RemainingQuantity.UpdateQuantity(remainingQuantity);
    UsingQuantity.text = HelperFunctions.LocalizeInt(CurrentQuantity);
    RemoveQuantityButton.gameObject.SetActive(CurrentQuantity > 0);
  }

  protected void UpdateDisplayData()
  {
    XPIncrease.TextId("[XP_GAIN]", HelperFunctions.LocalizeInt(TreasureData.XP));
    ChestChanceIncrease.text = string.Format("+{0}%", HelperFunctions.LocalizeInt(TreasureData.UpgradeChance));
  }

  protected void OnControlSchemeChanged(GameController.InputType newInputType)
  {
    EnableHelpIcon(newInputType == GameController.InputType.Controller);
  }

  public void SetSelected(bool isSelected)
  {
    EnableHelpIcon(isSelected);
  }

  public void EnableHelpIcon(bool enabled)
  {
    if (HelpButtonIcon)
    {
      // The icon shows only when the caller enables it, the card is Selected, and the primary
      // controller is in controller mode. A switch to controller mode therefore still leaves
      // unselected cards without an icon.
      HelpButtonIcon.gameObject.SetActive(enabled && Selected && GameController.PrimaryController.CurrentInputType == GameController.InputType.Controller);
    }
  }

  void Start()
  {
    // The handler is added in Start and removed in OnDestroy, so the static event stops calling
    // the card once it is destroyed.
    GameController.OnPrimaryControlMethodChanged += OnControlSchemeChanged;
  }

  void OnDestroy()
  {
    GameController.OnPrimaryControlMethodChanged -= OnControlSchemeChanged;
  }
}
