/*
 * Drives a pick-one-of-three card screen that steps through arena draft stages in the order Hero,
 * Common, Uncommon, Rare. On Start it records the saved hero weapon into slot 0 without offering a
 * choice, then advances to the Common stage. Each Init call fills three cards with ids for the
 * current stage and highlights the middle one. Confirming a card opens the troop info menu for the
 * slot that matches the current stage, and blocks further confirms until OnEnter runs again.
 * GetNextTroop moves to the next stage, or pops the menu after Rare.
 */
using UnityEngine;
using System.Collections.Generic;

public class ArenaTroopSelect : GWMenu
{
    public UIWidget ParentWidget;
    public UILabel Message;
    public GameObject[] TroopCardLocs;
    public List<TroopCard> TroopCards;
    public TroopRarity CurrentRarity;
    /// <summary>
    /// Guards against repeat confirms. It is cleared once a card's info menu is launched and set
    /// again in OnEnter, so a second confirm press cannot open another info menu in between.
    /// </summary>
    bool CanSelect = true;

    // Use this for initialization
    void Start ()
    {
        // Runs the hero-weapon stage at once, so the first stage the player sees is Common.
        InitUserWeapon();
    }

    public override void OnEnter()
    {
        base.OnEnter();
        // Re-arms the confirm that OnControllerEvent disabled.
        CanSelect = true;
    }

    public void Init(TroopRarity rarity)
    {
        TroopCard.CardStyles troopMode = TroopCard.CardStyles.LargeTroop;
        CurrentRarity = rarity;
        // Each stage change restarts a half-second fade-in from fully transparent.
        ParentWidget.alpha = 0f;
        iTween.FadeTo(ParentWidget.gameObject, 1f, 0.5f);
        int[] ids = GetTroopIds(rarity);
        // The three cards are created only on the first call. Later stages reuse them and only
        // re-initialise their content, so TroopCardLocs must hold at least three anchors.
        if(TroopCards.Count == 0)
        {
            for (int i = 0; i < 3; i++)
            {
                GameObject troopCardObj = TroopCardMgr.InitTroopCardGameObject(troopMode, TroopCardLocs[i].transform, "TroopCard_" + i, false);
                troopCardObj.transform.localPosition = Vector3.zero;
                // Copies the prefab's own scale onto the instance, so the card keeps the prefab's
                // size under its anchor.
                troopCardObj.transform.localScale = TroopCardMgr.GetTroopCardPrefab(troopMode).transform.localScale;
                troopCardObj.SetActive(true);
                TroopCard temp = troopCardObj.GetComponent<TroopCard>();
                temp.Init(this);
                TroopCards.Add(temp);
            }
        }
        GWUserData uds = GWGameState.Inst.UserData;
        for (int i = 0; i < 3; i++)
        {
            GWTroopDataProgress progress = uds.GetArenaTroop(ids[i]);
            // Ids below the troop minimum are treated as hero weapon ids, which the Hero stage
            // supplies. Other ids use the arena troop progress fetched above.
            if (ids[i] < GWDataConstants.TroopData.MIN_TROOP_NUMBER)
            {
                TroopCards[i].InitHeroWeapon(this, ids[i]);
            }
            else
            {
                // Clears any weapon override left from an earlier stage, because the cards are
                // reused.
                TroopCards[i].WeaponIdOverride = -1;
                TroopCards[i].Init((GWMenu)this, progress, TroopCard.CardStyles.LargeTroop, i, false, true);
                TroopCards[i].DisableProfileUpdates();
            }
        }
        // Links the cards for D-pad navigation (0 <-> 1 <-> 2) and starts on the middle card.
        TroopCards[0].LinkRight = TroopCards[1];
        TroopCards[1].LinkLeft = TroopCards[0];
        TroopCards[1].LinkRight = TroopCards[2];
        TroopCards[2].LinkLeft = TroopCards[1];
        SelectedElement = TroopCards[1];
        UpdateMessage(rarity);
    }

    void UpdateMessage(TroopRarity rarity)
    {
        switch (rarity)
        {
            case TroopRarity.Hero:
                Message.TextId("[WEAPON]");
                break;
            case TroopRarity.Common:
                Message.TextId("[ARENA_SELECT_TROOP_HELP_1]");
                break;
            case TroopRarity.Uncommon:
                Message.TextId("[ARENA_SELECT_TROOP_HELP_2]");
                break;
            case TroopRarity.Rare:
                Message.TextId("[ARENA_SELECT_TROOP_HELP_3]");
                break;
        }
    }

    /// <summary>
    /// The Hero stage draws three distinct weapons by rejection: random indices repeat until three
    /// different weapons are collected, so the arena weapon list needs at least three entries.
    /// Other stages read the stored selection for that rarity.
    /// </summary>
    int[] GetTroopIds(TroopRarity rarity)
    {
        if(rarity == TroopRarity.Hero)
        {
            List<Weapon> allWeapons = Hero.GetArenaWeapons();
            List<Weapon> usedWeapons = new List<Weapon>();
            while (usedWeapons.Count < 3)
            {
                int randomIndex = UnityEngine.Random.Range(0, allWeapons.Count);
                Weapon tempWeapon = allWeapons[randomIndex];
                if (usedWeapons.Contains(tempWeapon) == false)
                {
                    usedWeapons.Add(tempWeapon);
                }
            }
            return new int[] { usedWeapons[0].Id, usedWeapons[1].Id, usedWeapons[2].Id };
        }
        // The rarity's enum value indexes TroopSelectionData directly, and Init reads three ids
        // from each entry.
        return GWGameState.Inst.UserData.ProgressArena.TroopSelectionData[(int)rarity];
    }

    /// <summary>
    /// Advances Hero -&gt; Common -&gt; Uncommon -&gt; Rare. From Rare, or any other value, it pops
    /// this menu instead.
    /// </summary>
    public void GetNextTroop()
    {
        switch (CurrentRarity)
        {
            case TroopRarity.Hero:
                Init(TroopRarity.Common);
                break;
            case TroopRarity.Common:
                Init(TroopRarity.Uncommon);
                break;
            case TroopRarity.Uncommon:
                Init(TroopRarity.Rare);
                break;
            default:
                GWMenuSuperSystem.Inst.PrimaryMenuSystem.PopActiveMenu(true);
                break;
        }
    }

    /// <summary>
    /// Maps the stage to a team slot: Hero 0, Common 1, Uncommon 2, Rare 3. Any other value falls
    /// back to slot 1.
    /// </summary>
    int GetSlotIndex()
    {
        switch (CurrentRarity)
        {
            case TroopRarity.Hero:
                return 0;
            case TroopRarity.Common:
                return 1;
            case TroopRarity.Uncommon:
                return 2;
            case TroopRarity.Rare:
                return 3;
        }
        return 1;
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // Confirm opens the highlighted card's troop info in recruiting mode for the current
        // stage's slot, then blocks further confirms.
        if (controllerEvent.IsConfirmButton && CanSelect)
        {
            TroopCard card = SelectedElement.GetComponent<TroopCard>();
            GWMenuSuperSystem.Inst.LaunchTroopInfoMenu(card.TroopProgress, TroopInfoMenu.ButtonFlags.Recruiting, GetSlotIndex());
            CanSelect = false;
        }
        else if (controllerEvent.IsPressedEvent && controllerEvent.Button == GameController.Buttons.LeftStickClick)
        {
            ShowHelp();
        }
        else if (controllerEvent.IsDPadButton)
        {
            base.OnControllerEvent(controllerEvent);
        }

        // Returns true for every event, including ones ignored here, so each is reported as
        // handled.
        return true;
    }


    void InitUserWeapon()
    {
        CurrentRarity = TroopRarity.Hero;
        GWUserData uds = GWGameState.Inst.UserData;
        int weaponId = uds.GetSavedArenaWeaponId();
        // A saved id outside the weapon id range falls back to the first owned weapon.
        if (weaponId < GWDataConstants.Weapon_ID_Min || weaponId > GWDataConstants.Weapon_ID_Max)
        {
            weaponId = uds.WeaponsOwned[0];
        }

        // CurrentRarity was set to Hero above, so this recruits into slot 0.
        GWGameState.Inst.AttackingTeam.RecruitTroop(GetSlotIndex(), weaponId);

        // The intro menu is found by type and used without a check, so it must be present in this
        // menu system.
        PuzzleIntroMenu introMenu = MenuSystem.FindMenuByType(typeof(PuzzleIntroMenu)) as PuzzleIntroMenu;
        introMenu.ArenaTroopAdded();
        GetNextTroop();
    }

    public void ShowHelp()
    {
        GWMenuSuperSystem.Inst.LaunchWebViewMenu(GoWApplication.GetExternalLink("arena"));
    }
}
