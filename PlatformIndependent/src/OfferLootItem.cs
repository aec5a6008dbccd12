/*
 * Shows one reward slot of an offer: a heading, an icon and an amount for one of several shop
 * bundles, and it can be dragged. When more than one bundle is given, it fades between them in a
 * loop. A caller runs Init, which stores the bundles and works out a combined quantity across most
 * of them, then loads the first bundle's display. Only after that is HasLoaded set and cycling
 * started, so the loop never shows a half-loaded slot. CycleRewardItems moves currentIndex forward
 * and reuses SetAmount and SetIcon for each bundle. Controller or click input opens an info menu
 * for the bundle currently shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OfferLootItem : GWButtonDraggable
{
  public UILabel Title;
  public UITexture IconTexture;
  public UILabel Amount;
  public UISprite HeadingDecoration;
  public UISprite Collected;
  public UIWidget FadeGroup;
  public UILabel SingleQtyLabel;

  public GWShopBundle[] Rewards { get; set; }
  public bool IsCollected { get; private set; }

  /// <summary>
  /// Index into Rewards of the bundle on show. It is only moved by CycleRewardItems, and it wraps
  /// around.
  /// </summary>
  private int currentIndex;
  public int RewardItemIndex { get; private set; }

  /// <summary>
  /// True while a CycleRewardItems loop is running on this component. It stops OnEnable from
  /// starting a second loop.
  /// </summary>
  private bool isCycling;
  private bool shouldCycleItems = true;

  /// <summary>
  /// Set by InitCoroutine when more than one bundle adds to the combined total. When set,
  /// SingleQtyLabel shows each bundle's own amount next to the shared total.
  /// </summary>
  private bool showSingleQuantity;
  /// <summary>
  /// Text such as "x150" for the combined count of every bundle that is not a Troop, Weapon or
  /// RandomTroop. Every such bundle shows this same text in Amount.
  /// </summary>
  private string totalQuantity = string.Empty;
    public bool HasLoaded { get; set; }

    /// <summary>
    /// Returns null rather than throwing when Rewards is unset or currentIndex is out of range, so
    /// the getters below can run before Init.
    /// </summary>
    public GWShopBundle CurrentReward
  {
    get { return (Rewards != null && currentIndex >= 0 && currentIndex < Rewards.Length) ? Rewards[currentIndex] : null; }
  }

  public GWShopData.RewardTypes CurrentRewardType
  {
    get { return CurrentReward != null ? CurrentReward.GetRewardType() : GWShopData.RewardTypes.None; }
  }

  /// <summary>
  /// Only Troop, Weapon, Skin and Pet have an info menu that LaunchSelectedItem can open.
  /// </summary>
  public bool IsButtonSelectable
    { get { return CurrentRewardType == GWShopData.RewardTypes.Troop || CurrentRewardType == GWShopData.RewardTypes.Weapon || CurrentRewardType == GWShopData.RewardTypes.Skin || CurrentRewardType == GWShopData.RewardTypes.Pet; } }


    /// <summary>
    /// The coroutine runs on the global game state rather than on this item, so it keeps running if
    /// the item is inactive while its icon loads.
    /// </summary>
    public Coroutine Init(int index, string title, GWShopBundle[] rewards, bool collected, UIDragScrollView parentScrollView)
  {
    ParentDragScrollView = parentScrollView;
    return GWGameState.Inst.StartCoroutine(InitCoroutine(index, title, rewards, collected));
  }

  public IEnumerator InitCoroutine(int index, string title, GWShopBundle[] rewards, bool collected)
  {
    HasLoaded = false;
    Rewards = rewards;
    IsCollected = collected;
    Title.TextId(title);
    Collected.gameObject.SetActive(IsCollected);

    // Alternates the two banner sprites by position: index 1 gives 1, index 2 gives 2 and index 3
    // gives 1. C# keeps the sign in %, so index 0 gives (-1 % 2) + 1 = 0.
    int bannerIndex = (index - 1) % 2 + 1;
    HeadingDecoration.spriteName = "offer_banner_" + bannerIndex;

    if (rewards != null)
    {
      int totalAmount = 0;
      int itemCount = 0;
      // Troop-like bundles are left out of the total because SetAmount labels them by name and not
      // by total. For example, Gold 100 and Gems 50 give "x150" with itemCount 2.
      for (int i = 0; i < rewards.Length; i++)
      {
        switch (rewards[i].GetRewardType())
        {
          case GWShopData.RewardTypes.RandomTroop:
          case GWShopData.RewardTypes.Weapon:
          case GWShopData.RewardTypes.Troop:
            continue;
        }

        totalAmount+=rewards[i].Reward;
        itemCount++;
      }

      showSingleQuantity = itemCount > 1;
      totalQuantity = "x" + HelperFunctions.LocalizeInt(totalAmount);
    }

    SingleQtyLabel.gameObject.SetActive(showSingleQuantity);
    // Waits for the first icon to finish loading before the slot counts as loaded.
    if (CurrentReward != null)
      yield return SetDisplayValues(CurrentReward);
    HasLoaded = true;
    // Called by hand because Unity may already have fired OnEnable while HasLoaded was still
    // false, and in that case no cycle would have started.
    OnEnable();
  }

  private void OnEnable()
  {
    if (HasLoaded && gameObject.activeInHierarchy && shouldCycleItems && !isCycling)
      StartCoroutine(CycleRewardItems(1.0f, 0.15f));
  }

  /// <summary>
  /// Unity stops this component's coroutines when it is disabled, so the flag is cleared to let the
  /// next OnEnable start a new loop.
  /// </summary>
  protected override void OnDisable()
  {
    base.OnDisable();
    isCycling = false;
  }

  /// <summary>
  /// The amount text is set at once. The returned coroutine belongs only to the icon load, and
  /// callers wait on it.
  /// </summary>
  private Coroutine SetDisplayValues(GWShopBundle rewardDisplay)
  {
    SetAmount(rewardDisplay);
    return SetIcon(rewardDisplay);
  }

  /// <summary>
  /// Fades in first, even for a single bundle, and then exits when there is nothing to cycle. With
  /// several bundles, each pass waits intervalTime, fades out, moves to the next bundle, waits for
  /// its icon, then fades back in, so the swap is hidden at zero alpha.
  /// </summary>
  private IEnumerator CycleRewardItems(float intervalTime = 1.0f, float fadeDuration = 0.15f)
  {
    if (!shouldCycleItems)
      yield break;

    isCycling = true;
    yield return HelperFunctions.FadeWidget(FadeGroup, FadeGroup.alpha, 1.0f, fadeDuration);

    if (Rewards == null || Rewards.Length <= 1)
      yield break;

    WaitForSeconds intervalYield = new WaitForSeconds(intervalTime);

    while (true)
    {
      yield return intervalYield;
      yield return HelperFunctions.FadeWidget(FadeGroup, FadeGroup.alpha, 0f, fadeDuration);
      currentIndex = (currentIndex + 1) % Rewards.Length;
      yield return SetDisplayValues(CurrentReward);
      yield return HelperFunctions.FadeWidget(FadeGroup, FadeGroup.alpha, 1.0f, fadeDuration);
    }
  }

  /// <summary>
  /// Chooses the Amount text by reward type. Troop and RandomTroop show a name, plus a count on a
  /// second line when above one; for example, 1500 shows as "name\nx1,500" with culture-specific
  /// grouping. Weapon shows the spell name. Every other type shows the shared totalQuantity.
  /// </summary>
  private void SetAmount(GWShopBundle rewardDisplay)
  {
    string sTempString = string.Empty;
    switch (rewardDisplay.GetRewardType())
    {
      case GWShopData.RewardTypes.Troop:
      {
        string sTemp = string.Empty;
        int iQty = rewardDisplay.Reward;
        GWTroopData troop = GWGameState.Inst.TroopDataMgr.GetTroopData(rewardDisplay.RewardData);
        if (troop != null)
        {
          sTemp = troop.Name;
        }

        sTemp = LocalizationMgr.GetText(sTemp);
        sTempString = iQty > 1 ? string.Format("{0}\nx{1}", sTemp, iQty.ToString("N0")) : sTemp;
        break;
      }


      case GWShopData.RewardTypes.Weapon:
      {
        string sTemp = string.Empty;
        Weapon weapon = GWGameState.Inst.WorldData.GetWeapon(rewardDisplay.RewardData);
        if (weapon != null)
        {
          Spell spell = GWGameState.Inst.WorldData.GetSpell(weapon.SpellId);
          if (spell != null)
            sTemp = spell.Name;
        }

        sTempString = LocalizationMgr.GetText(sTemp);
        break;
      }

      case GWShopData.RewardTypes.RandomTroop:
      {
        // The localization key is built from RewardData, so each rarity value needs a matching
        // "[RARITY_n]" entry.
        string sTemp = LocalizationMgr.GetText("[RARITY_" + rewardDisplay.RewardData + "]");
        int iQty = rewardDisplay.Reward;
        sTempString = iQty > 1 ? string.Format("{0}\nx{1}", sTemp, iQty.ToString("N0")) : sTemp;

        break;
      }

      default:
      {
        sTempString = totalQuantity;
        break;
      }
    }

    Amount.text = sTempString;
    
    // The per-bundle count is shown next to the shared total only when the total combines several
    // bundles.
    if (showSingleQuantity)
    {
      SingleQtyLabel.TextId("x" + HelperFunctions.LocalizeInt(rewardDisplay.Reward));
    }
  }

  /// <summary>
  /// Turns the icon back on, since SetTextureImage may have hidden it. It then maps the shop reward
  /// type to the generic RewardType and id that IconTextureHelper expects.
  /// </summary>
  private Coroutine SetIcon(GWShopBundle rewardDisplay)
  {
    if (rewardDisplay == null)
      return null;

    IconTexture.gameObject.SetActive(true);

    RewardTypeConverters.RewardTypeContainer rewardContainer = RewardTypeConverters.ConvertRewardTypesToRewardType(rewardDisplay.GetRewardType(), rewardDisplay.RewardData);

    return IconTextureHelper.SetTextureFromType(rewardContainer.RewardType, rewardContainer.Id, IconTexture);
  }

  /// <summary>
  /// Currency types use "collection_" plus the lowercased enum name, so Gold gives
  /// "collection_gold". Each key type has its own numbered "unlock_key" sprite, and any type not
  /// listed gives an empty string.
  /// </summary>
  private string GetSpriteName(GWShopBundle rewardDisplay)
  {
    GWShopData.RewardTypes rewardType = rewardDisplay.GetRewardType();

    switch (rewardType)
    {
      case GWShopData.RewardTypes.Glory:
      case GWShopData.RewardTypes.Gems:
      case GWShopData.RewardTypes.Gold:
      case GWShopData.RewardTypes.Souls:
      case GWShopData.RewardTypes.TreasureMaps:
      {
        return "collection_" + rewardType.ToString().ToLower();
      }

      case GWShopData.RewardTypes.GoldKeys:
      {
        return "unlock_key0";
      }

      case GWShopData.RewardTypes.GloryKeys:
      {
        return "unlock_key1";
      }

      case GWShopData.RewardTypes.GemKeys:
      {
        return "unlock_key2";
      }

      case GWShopData.RewardTypes.EventKeys:
      {
        return "unlock_key3";
      }

      case GWShopData.RewardTypes.VIPKeys:
      {
        return "unlock_key4";
      }

      case GWShopData.RewardTypes.GuildKeys:
      {
        return "unlock_key5";
      }

      case GWShopData.RewardTypes.GuildSeals:
      {
        return "unlock_seals";
      }

      case GWShopData.RewardTypes.RandomTroop:
      {
        return "random_troop";
      }

      case GWShopData.RewardTypes.Race:
      {
        return "race";
      }
    }

    return string.Empty;
  }

  /// <summary>
  /// Starts a type-specific image load on this component and returns its coroutine. Types with no
  /// image hide the icon and return null.
  /// </summary>
  private Coroutine SetTextureImage(GWShopBundle rewardDisplay)
  {
    switch (rewardDisplay.GetRewardType())
    {
      case GWShopData.RewardTypes.Troop:
      {
        return StartCoroutine(SetTroopImage(rewardDisplay));
      }

      case GWShopData.RewardTypes.TraitStones:
      {
        return StartCoroutine(IconTextureHelper.SetRuneImage(IconTexture, rewardDisplay.RewardData, new IconTextureOptions()
        {
          TrimEmptyEdges = true
        }));
      }

      case GWShopData.RewardTypes.Weapon:
      {
        return StartCoroutine(SetWeaponImage(rewardDisplay));
      }

      case GWShopData.RewardTypes.Skin:
      {
        return StartCoroutine(SetSkinImage(rewardDisplay));
      }

      case GWShopData.RewardTypes.Jewels:
      {
        return StartCoroutine(IconTextureHelper.SetJewelImage(IconTexture, rewardDisplay.RewardData));
      }

      case GWShopData.RewardTypes.Diamonds:
      {
        return StartCoroutine(IconTextureHelper.SetDiamondImage(IconTexture));
      }

      case GWShopData.RewardTypes.Shards:
      {
        return StartCoroutine(IconTextureHelper.SetShardImage(IconTexture));
      }


      default:
      {
        IconTexture.gameObject.SetActive(false);
        break;
      }
    }

    return null;
  }

    
    /// <summary>
    /// The West button always counts as handled, even when the bundle shown has no info menu.
    /// </summary>
    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        if (controllerEvent.Button == GameController.Buttons.West)
        {
            LaunchSelectedItem();
            return true;
        }

        return base.OnControllerEvent(controllerEvent);
    }


    /// <summary>
    /// Uses whichever bundle the cycle is showing at that moment. Troop and Weapon bundles fall to
    /// the default branch, which opens the troop info menu with RewardData.
    /// </summary>
    public void LaunchSelectedItem()
  {
    if (IsButtonSelectable && CurrentReward != null)
    {
      switch (CurrentRewardType)
      {
        case GWShopData.RewardTypes.Skin:
          GWMenuSuperSystem.Inst.LaunchArmourBonusMenu(CurrentReward.RewardData);
          break;

        case GWShopData.RewardTypes.Pet:
          GWMenuSuperSystem.Inst.LaunchPetInfoMenu(CurrentReward.RewardData, PetCard.CardStyles.Pet);
          break;

        default:
          GWMenuSuperSystem.Inst.LaunchTroopInfoMenu(CurrentReward.RewardData, TroopInfoMenu.ButtonFlags.Inspecting);
          break;
      }
    }
  }

  public void SetItemSelected(bool currentSelection)
  {
    Selected = currentSelection;
  }


  /// <summary>
  /// Exits quietly when RewardData matches no troop. The card is first loaded with a fixed crop,
  /// and once the load completes that crop is replaced with the troop-specific offset.
  /// </summary>
  public IEnumerator SetTroopImage(GWShopBundle rewardDisplay)
  {
    GWTroopData troopData = GWTroopDataMgr.Inst.GetTroopData(rewardDisplay.RewardData);
    if (troopData == null)
      yield break;

    String troopImageName = HelperFunctions.GetTroopCardTextureFilePath(troopData.FileBase);
    Rect uvRect = new Rect(0.3f, 0.5f, 0.6f, 0.3f);

    yield return IconTexture.SetTextureName(troopImageName, false, false, uvRect);
    IconTexture.uvRect = HelperFunctions.GetTroopOffsetPosition(ref troopData, ref IconTexture);
  }

  public IEnumerator SetWeaponImage(GWShopBundle rewardDisplay)
  {
    Weapon weaponData = GWGameState.Inst.WorldData.GetWeapon(rewardDisplay.RewardData);
    Spell weaponSpell = GWGameState.Inst.WorldData.GetSpell(weaponData.SpellId);
    String weaponImageName = HelperFunctions.GetSpellCardTextureFilePath(weaponSpell.Id.ToString());
    Rect uvRect = new Rect(0.3f, 0.5f, 0.6f, 0.3f);

    yield return IconTexture.SetTextureName(weaponImageName, false, false, uvRect);
  }


  /// <summary>
  /// Picks a sprite from the Runes atlas at the current asset quality. Jewels pad RewardData to two
  /// digits, so 3 becomes "Jewel03". Any other type hides the icon.
  /// </summary>
  public IEnumerator SetJewelImage(GWShopData.RewardTypes type, GWShopBundle rewardDisplay)
  {
    string atlasImageName = null;
    switch (type)
    {
      // Diamonds
      case GWShopData.RewardTypes.Diamonds:
      {
        atlasImageName = "JewelDiamond";
        break;
      }

      // Shards
      case GWShopData.RewardTypes.Shards:
      {
        atlasImageName = "JewelShard";
        break;
      }

      // Jewels
      case GWShopData.RewardTypes.Jewels:
      {
        atlasImageName = string.Format("Jewel{0:D2}", rewardDisplay.RewardData);
        break;
      }
    }

    if (!string.IsNullOrEmpty(atlasImageName))
    {
      bool alterTextureSize = false;
      bool alterRotation = true;
      string filePath = string.Format("Graphics/{0}/Runes.png", GWAssetManager.ASSETS_QUALITY);

      yield return IconTexture.SetTextureName(filePath, atlasImageName, alterTextureSize, alterRotation);
      IconTexture.FitInWidget(filePath, atlasImageName);
    }
    else
    {
      IconTexture.gameObject.SetActive(false);
    }
  }

  /// <summary>
  /// Loads the skin picture by id from the quality-specific Skins folder with a fixed crop.
  /// </summary>
  public IEnumerator SetSkinImage(GWShopBundle rewardDisplay)
  {
    Rect uvRect = new Rect(0.24f, 0.45f, 0.45f, 0.45f);
    yield return IconTexture.SetTextureName(string.Format("Graphics/{0}/Skins/Skin{1}.png", GWAssetManager.ASSETS_QUALITY, rewardDisplay.RewardData), null, false, false, uvRect);
  }
}
