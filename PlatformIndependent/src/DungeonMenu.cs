/*
 * Shows three dungeon opponent cards loaded through GWDungeonLoader, with left and right
 * navigation that wraps around, a help link and an offer popup. Start refreshes the backdrop and
 * runs RequestDungeonData, which loads behind a loading screen, creates the cards and passes the
 * data to UpdateDungeonDisplay. When no data comes back, the menu backs out as if East were
 * pressed. A bought offer calls UpdateDungeonDisplay again with the new data.
 */
using System.Collections;
using UnityEngine;

public class DungeonMenu : GWMenu {

    /// <summary>
    /// UpdateDungeonDisplay reads battles 0 to 2 and wires exactly three cards together, so this
    /// count and BattleArray must both cover three entries.
    /// </summary>
    public const int OPPONENT_BUTTON_AMOUNT = 3;

    public GameObject OpponentPrefab;
    public GameObject ButtonHolder;
    public UILabel HelpText;
    public UILabel TitleText;
    public DungeonOffer DungeonOfferPrefab;
    public SetKingdomBackdrop KingdomBackdropSetter;

    private DungeonOpponentCard[] OpponentButtons;
    private GWButton[] OpponentButtonGroups;
    /// <summary>
    /// Horizontal spacing between cards, which places them at x -520, 0 and 520.
    /// </summary>
    private float buttonDistanceIteration = 520;
    /// <summary>
    /// Blocks a second request from starting while one is still loading.
    /// </summary>
    private bool requestingDungeonData;

    void Start()
    {
        if (KingdomBackdropSetter != null)
        {
            KingdomBackdropSetter.Refresh();
        }
        StartCoroutine(RequestDungeonData());
    }

    IEnumerator RequestDungeonData()
    {
        if (requestingDungeonData)
        {
            yield break;
        }
        requestingDungeonData = true;

        GWDungeonLoader dungeonInfoLoader = GWDungeonLoader.Inst;
        yield return DoWithLoadingScreen(dungeonInfoLoader.Load());
        DungeonData dungeonData = dungeonInfoLoader.DungeonData;
        if (dungeonData != null)
        {
            OpponentButtons = new DungeonOpponentCard[OPPONENT_BUTTON_AMOUNT];
            OpponentButtonGroups = new GWButton[OPPONENT_BUTTON_AMOUNT];
            Vector3 refPoint = new Vector3(-buttonDistanceIteration, 0, 0);
            for (int i = 0; i < OpponentButtons.Length; i++)
            {
                int currentIndex = i;
                GameObject newButton = ButtonHolder.InstantiateChildGameObject(OpponentPrefab);
                newButton.transform.localScale = Vector3.one;
                newButton.transform.localPosition = refPoint;
                OpponentButtons[currentIndex] = newButton.GetComponent<DungeonOpponentCard>();
                OpponentButtons[currentIndex].InitialiseCard();
                refPoint.x += buttonDistanceIteration;
            }
            UpdateDungeonDisplay(dungeonData);
        }
        else
        {
            // Closes the menu through the back-button path when loading produced no data.
            OnBackButtonEvent(new ControllerEvent {Button = GameController.Buttons.East});
        }

        requestingDungeonData = false;
    }

    public void UpdateDungeonDisplay(DungeonData dungeonData)
    {
        // A BattleIndex above 2, the last card's index, switches the help text to the
        // come-back-tomorrow message.
        if (dungeonData.BattleIndex > 2)
        {
            HelpText.TextId("[DUNGEON_RETURN_TOMORROW]");
        }

        // Builds the title key from DayColor; for example, DayColor 3 gives "[DUNGEON_DAY3]".
        TitleText.TextId("[DUNGEON_DAY" + dungeonData.DayColor + "]");

        // Selection ends on the last card whose fight button is active, and stays null if none is
        // active.
        SelectedElement = null;
        for (int i = 0; i < OpponentButtons.Length; i++)
        {
            DungeonBattle battle = dungeonData.BattleArray[i];

            int currentIndex = i;
            OpponentButtons[currentIndex].SetCardData(battle, currentIndex);
            OpponentButtons[currentIndex].gameObject.SetActive(true);

            OpponentButtonGroups[currentIndex] = OpponentButtons[currentIndex].ButtonBack;

            if (OpponentButtons[currentIndex].FightButton.gameObject.activeInHierarchy)
            {
                SelectedElement = OpponentButtonGroups[currentIndex];
            }
        }

        // Links the three cards in a ring, so moving right from the last card returns to the first
        // and moving left from the first reaches the last.
        OpponentButtonGroups[0].LinkLeft = OpponentButtonGroups[2];
        OpponentButtonGroups[0].LinkRight = OpponentButtonGroups[1];
        OpponentButtonGroups[1].LinkLeft = OpponentButtonGroups[0];
        OpponentButtonGroups[1].LinkRight = OpponentButtonGroups[2];
        OpponentButtonGroups[2].LinkLeft = OpponentButtonGroups[1];
        OpponentButtonGroups[2].LinkRight = OpponentButtonGroups[0];
    }

    public void ShowOffer()
    {
        // Runs on GWGameState, so the coroutine is not stopped if this menu's object is
        // deactivated.
        GWGameState.Inst.StartCoroutine(OnShowOfferCoroutine());
    }

    private void OnOfferPurchased(DungeonData dungeonData)
    {
        UpdateDungeonDisplay(dungeonData);
    }

    public IEnumerator OnShowOfferCoroutine()
    {
        // Waits for the push to finish before fetching the top menu and giving it the callback
        // that refreshes these cards.
        yield return GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu(DungeonOfferPrefab);
        DungeonOffer offerMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu() as DungeonOffer;
        offerMenu.Init(OnOfferPurchased);
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // While input is blocked every event is consumed and ignored.
        if (InputBlocked) return true;

        if (controllerEvent.IsBackButton)
        {
            CloseMenu();
            return true;
        } 

        if (controllerEvent.Button == GameController.Buttons.North)
        {
            ShowOffer();
            return true;
        }

        // West toggles the help panel of the card whose button is currently selected.
        if (controllerEvent.Button == GameController.Buttons.West)
        {
            for (int i = 0; i < OpponentButtonGroups.Length; i++)
            {
                if (SelectedElement == OpponentButtonGroups[i])
                {
                    OpponentButtons[i].ToggleHelp();
                }
            }
            return true;
        }

        if (controllerEvent.IsPressedEvent)
        {
            // Pressing the left stick opens the dungeon help page in the web view menu.
            if (controllerEvent.Button == GameController.Buttons.LeftStickClick)
                ShowHelp();
        }

        return base.OnControllerEvent(controllerEvent);
    }

    public void ShowHelp()
    {
        GWMenuSuperSystem.Inst.LaunchWebViewMenu(GoWApplication.GetExternalLink("dungeon"));
    }
}
