/*
 * Displays one reward tier of a progress event as a button: its point target, an icon, an amount
 * or name line, and a status text reading complete, collect or in progress. Init starts
 * InitCoroutine, which sets the status and labels, waits for the icon texture chosen by the
 * reward's type string, then fills in the amount and claimed tick and sets HasLoaded. Troop and
 * weapon rewards can be inspected through ShowMoreInfo, which is reached from a controller button
 * mapped from the icon passed to init. Type strings not listed in the switches fall back to a
 * plain count, with the texture hidden.
 */
using System.Collections;
using UnityEngine;

public class ProgressEventResource : GWButton
{
    public UITexture IconTexture;
    public UILabel PointTarget;
    public UILabel Amount;
    public UILabel ProgressText;
    public ControllerIcon ButtonPrompt;
    public UISprite claimedTick;

    /// <summary>
    /// Set only by init; it also decides whether the claimed tick is shown.
    /// </summary>
    public bool IsCollected { get; private set; }

    public EventData.RewardDisplay Reward { get; private set; }
    public int RewardItemIndex { get; private set; }

    public bool HasLoaded { get; set; }

    /// <summary>
    /// Set only when init gets a real controller icon. Otherwise it keeps its earlier value, and
    /// OnControllerEvent still compares against it.
    /// </summary>
    public GameController.Buttons ControllerButton { get; set; }

    public Coroutine Init(EventData.RewardDisplay reward, bool collected, bool canCollect, ControllerIconMapper.Icons controllerIcon = ControllerIconMapper.Icons.Count)
    {
        return StartCoroutine(InitCoroutine(reward, collected, canCollect, controllerIcon));
    }

    public IEnumerator InitCoroutine(EventData.RewardDisplay reward, bool collected, bool canCollect, ControllerIconMapper.Icons controllerIcon)
    {
        HasLoaded = false;
        Reward = reward;
        IsCollected = collected;

        // Icons.Count means no prompt, and in that case the prompt object is hidden.
        bool showControllerIcon = controllerIcon != ControllerIconMapper.Icons.Count;
        if (showControllerIcon)
        {
            ControllerButton = ControllerIconMapper.ConvertIconToGameControllerButton(controllerIcon);
            ButtonPrompt.SetIcon(controllerIcon);
        }
        ButtonPrompt.gameObject.SetActive(showControllerIcon);

        // Collected takes priority over collectable, so a collected tier that also has canCollect
        // still reads as complete.
        if (collected)
        {
            ProgressText.color = Chat.GetFontColorForMessageType(NewChat.MessageType.Special);
            ProgressText.TextId("[COMPLETE]");
        }
        else if (canCollect)
        {
            ProgressText.color = Chat.GetFontColorForMessageType(NewChat.MessageType.Mythic);
            ProgressText.TextId("[COLLECT]");
        }
        else
        {
            ProgressText.color = Color.white;
            ProgressText.TextId("[IN_PROGRESS]");
        }

        PointTarget.text = HelperFunctions.LocalizeInt(Reward.Points);

        // The amount and tick are set only after the icon coroutine finishes, and HasLoaded stays
        // false until then.
        yield return SetIcon();

        SetAmount();
        if(collected)
        {
            claimedTick.gameObject.SetActive(true);
        }
        else
        {
            claimedTick.gameObject.SetActive(false);
        }
        HasLoaded = true;
    }

    private void SetAmount()
    {
        string amount = string.Empty;

        // Matches on the reward's type string.
        switch (Reward.Type)
        {
            case "troop":
                {
                    string troopName = string.Empty;
                    GWTroopData troopdata = GWGameState.Inst.TroopDataMgr.GetTroopData(Reward.DataInt);
                    if (troopdata != null)
                    {
                        troopName = troopdata.Name;
                    }

                    // A troop id with no data leaves an empty name to localise.
                    troopName = LocalizationMgr.GetText(troopName);
                    // Amounts above 1 add a second line; for example, amount 3 gives the name, a
                    // line break, then "x3". An amount of 1 shows the name alone.
                    amount = (Reward.Amount > 1)
                        ? string.Format("{0}\nx{1}", troopName, Reward.Amount.ToString("N0"))
                        : troopName;
                    break;
                }
            case "weapon":
                {
                    string spellName = string.Empty;
                    Weapon weapon = GWGameState.Inst.WorldData.GetWeapon(Reward.DataInt);
                    if (weapon != null)
                    {
                        Spell weaponSpell = GWGameState.Inst.WorldData.GetSpell(weapon.SpellId);
                        if (weaponSpell != null)
                            spellName = weaponSpell.Name;
                    }

                    // Weapons show the name of their spell. A missing weapon or spell leaves an
                    // empty name to localise.
                    amount = LocalizationMgr.GetText(spellName);

                    break;
                }
            default:
                // Every other type shows the count after an 'x'; for example, 250 gives "x250" in
                // the player's number format.
                amount = 'x' + HelperFunctions.LocalizeInt(Reward.Amount);
                break;
        }

        Amount.text = amount;
    }

    private Coroutine SetIcon()
    {
        IconTexture.gameObject.SetActive(true);
        // Icon is the inherited button sprite; it is hidden so only the texture shows.
        Icon.gameObject.SetActive(false);

        return SetTextureImage();
    }

    /// <summary>
    /// Currency types map to "collection_" plus the type, so "gold" gives "collection_gold". Maps,
    /// keys and race have fixed names, and unknown types give an empty string.
    /// </summary>
    private string GetSpriteName(EventData.RewardDisplay reward)
    {
        switch (reward.Type)
        {
            case "souls": return "collection_" + reward.Type;
            case "xp": return "collection_" + reward.Type;
            case "glory": return "collection_" + reward.Type;
            case "gems": return "collection_" + reward.Type;
            case "gold": return "collection_" + reward.Type;
            case "maps": return "collection_treasuremaps";
            case "keys0": return "unlock_key0";
            case "keys1": return "unlock_key1";
            case "keys2": return "unlock_key2";
            case "keys3": return "unlock_key3";
            case "keys4": return "unlock_key4";
            case "keys5": return "unlock_key5";
            case "race": return "race";
        }

        return string.Empty;
    }

    private Coroutine SetTextureImage()
    {
        // Each case returns the started coroutine so SetIcon's caller can wait for the texture.
        // "race" returns null and leaves the texture as it is.
        switch (Reward.Type)
        {
            case "troop": return StartCoroutine(SetTroopImage());
            case "runes": return StartCoroutine(IconTextureHelper.SetRuneImage(IconTexture, Reward.DataInt, new IconTextureOptions { TrimEmptyEdges = true }));
            case "weapon": return StartCoroutine(SetWeaponImage());
            case "skin": return StartCoroutine(SetSkinImage());
            case "souls": return StartCoroutine(IconTextureHelper.SetSoulsImage(IconTexture, new IconTextureOptions { TrimEmptyEdges = true }));
            case "xp": return StartCoroutine(IconTextureHelper.SetXPImage(IconTexture, new IconTextureOptions { TrimEmptyEdges = true }));
            case "glory": return StartCoroutine(IconTextureHelper.SetGloryImage(IconTexture, new IconTextureOptions { TrimEmptyEdges = true }));
            case "gems": return StartCoroutine(IconTextureHelper.SetGemsImage(IconTexture, new IconTextureOptions { TrimEmptyEdges = true }));
            case "gold": return StartCoroutine(IconTextureHelper.SetGoldImage(IconTexture, new IconTextureOptions { TrimEmptyEdges = true }));
            case "maps": return StartCoroutine(IconTextureHelper.SetTreasureMapImage(IconTexture, new IconTextureOptions { TrimEmptyEdges = true }));
            case "keys0": return StartCoroutine(IconTextureHelper.SetKeysImage(IconTexture, RewardKeyType.GoldKeys, new IconTextureOptions { TrimEmptyEdges = true }));
            case "keys1": return StartCoroutine(IconTextureHelper.SetKeysImage(IconTexture, RewardKeyType.GloryKeys, new IconTextureOptions { TrimEmptyEdges = true }));
            case "keys2": return StartCoroutine(IconTextureHelper.SetKeysImage(IconTexture, RewardKeyType.GemKeys, new IconTextureOptions { TrimEmptyEdges = true }));
            case "keys3": return StartCoroutine(IconTextureHelper.SetKeysImage(IconTexture, RewardKeyType.EventKeys, new IconTextureOptions { TrimEmptyEdges = true }));
            case "keys4": return StartCoroutine(IconTextureHelper.SetKeysImage(IconTexture, RewardKeyType.VIPKeys, new IconTextureOptions { TrimEmptyEdges = true }));
            case "keys5": return StartCoroutine(IconTextureHelper.SetKeysImage(IconTexture, RewardKeyType.GuildKeys, new IconTextureOptions { TrimEmptyEdges = true }));
            case "race": return null;
            // Unknown types hide the texture and return null, so InitCoroutine's yield waits only
            // one frame.
            default:
                IconTexture.gameObject.SetActive(false);
                break;
        }

        return null;
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // The mapped button opens the info menu and consumes the event; other buttons go to the
        // base button handling.
        if (controllerEvent.Button == ControllerButton)
        {
            ShowMoreInfo();
            return true;
        }

        return base.OnControllerEvent(controllerEvent);
    }

    public void ShowMoreInfo()
    {
        // Only troop and weapon rewards open the troop info menu, showing a troop card or a spell
        // card; other types do nothing.
        switch (Reward.Type)
        {
            case "troop":
                GWMenuSuperSystem.Inst.LaunchTroopInfoMenu(Reward.DataInt, TroopInfoMenu.ButtonFlags.Inspecting, -1, false,
                    TroopInfoMenu.CardStates.Troop, TutorialMenu.TutorialStep.Unset, string.Empty, null);
                break;
            case "weapon":
                GWMenuSuperSystem.Inst.LaunchTroopInfoMenu(Reward.DataInt, TroopInfoMenu.ButtonFlags.Inspecting, -1, false,
                    TroopInfoMenu.CardStates.Spell, TutorialMenu.TutorialStep.Unset, string.Empty, null);
                break;
        }
    }

    public IEnumerator SetTroopImage()
    {
        GWTroopData troopData = GWTroopDataMgr.Inst.GetTroopData(Reward.DataInt);
        // A missing troop ends the coroutine and leaves the texture unchanged.
        if (troopData == null) yield break;

        string troopImageName = HelperFunctions.GetTroopCardTextureFilePath(troopData.FileBase);
        Rect uvRect = new Rect(0.3f, 0.5f, 0.6f, 0.3f);
        yield return IconTexture.SetTextureName(troopImageName, false, false, uvRect, null, false);
        // Once the texture has loaded, the first UV rect is replaced by the offset computed from
        // the troop data.
        IconTexture.uvRect = HelperFunctions.GetTroopOffsetPosition(ref troopData, ref IconTexture, 200, 1f, 0f, 0f);
    }

    public IEnumerator SetWeaponImage()
    {
        Weapon weaponData = GWGameState.Inst.WorldData.GetWeapon(Reward.DataInt);
        // The weapon's spell id picks the spell card image.
        Spell weaponSpell = GWGameState.Inst.WorldData.GetSpell(weaponData.SpellId);
        string weaponImageName = HelperFunctions.GetSpellCardTextureFilePath(weaponSpell.Id.ToString());
        Rect uvRect = new Rect(0.3f, 0.5f, 0.6f, 0.3f);
        yield return IconTexture.SetTextureName(weaponImageName, false, false, uvRect, null, false);
    }

    public IEnumerator SetSkinImage()
    {
        Rect uvRect = new Rect(0.24f, 0.45f, 0.45f, 0.45f);
        // The path uses the asset quality folder and the skin id, so id 12 gives a file named
        // Skin12.png under Skins.
        string skinImageName = string.Format("Graphics/{0}/Skins/Skin{1}.png", GWAssetManager.ASSETS_QUALITY, Reward.DataInt);
        yield return IconTexture.SetTextureName(skinImageName, null, false, false, uvRect, null, false);
    }
}
