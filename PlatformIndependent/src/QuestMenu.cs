/*
 * Drives the quest screen: it picks the active quest and its current objective, then moves through
 * conversation steps, the objective list, a roar intro and the battle launch, and finally submits
 * the quest as complete. A single ShowStates value picks which UI group is visible, and RefreshUI
 * redraws the common elements, the elements for that state and the group visibility from it.
 * OnEnter loads quest data, chooses a starting state and loads textures before the first refresh
 * and entry animation. Input stays locked while InputTimer is positive, and the entry and exit
 * animations add time to that timer. Several coroutines are started on GWGameState or GWMaster
 * rather than on this menu, so they keep running after the menu deactivates, and they must also be
 * stopped through the component that started them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Purchasing;
using UnityEngine;
using System.Linq;

public class QuestMenu : GWMenu
{
    public UILabel Title;
    public GameObject CloseButtonGroup;
    public UIPanel ThisPanel;
    public GWButton SettingsButton;

    //Show
    public CutsceneElements Cutscene;
    public DialogueElements Dialogue;
    public ObjectiveListElements ObjectiveList;
    public MonsterRoarElements MonsterRoar;
    public BossRoarElements BossRoar;
    public TutorialDialogueElements TutorialDialogue;
    public BlankElements Blank;

    public PuzzleIntroMenu PuzzleIntroPrefab;
    public PuzzleUI PuzzleUIPrefab;

    /// <summary>
    /// Set for the whole length of a battle launch. InputBlocked includes it, so no other button
    /// can fire while the battle is being set up.
    /// </summary>
    private bool BattleStarted = false;

    // BUTTON ACTION
    public GameObject SkipButton;
    public UISprite ChatButton;
    public GameObject ChatButtonGroup;


    //Debug
    public bool UseDebugData = false;
    public int DebugQuestID = 1;
    public bool DebugSkipToQuestEnd = false;

    //Coroutine
    private Coroutine SkipRoarDelay;
    private Coroutine SubmitQuestCompleteRequest;
    /// <summary>
    /// True once a completion request has been sent, either early from SetQuestID or from EndQuest.
    /// It stops EndQuest from sending a second request, and EndQuest clears it again at the end.
    /// </summary>
    private bool submittedQuestComplete = false;
    /// <summary>
    /// Re-entry guard for EndQuest. Several paths can start EndQuest (skip, last conversation step,
    /// debug skip), and without this guard a second call would submit again and open the results
    /// menu twice.
    /// </summary>
    private bool endQuestRunning = false;
    /// <summary>
    /// Makes OnEnter run its setup only once per activation. OnDisable and EndQuest clear it so the
    /// next entry rebuilds the screen.
    /// </summary>
    private bool hasInitializedQuestMenu = false;

    //Variables:
    private ShowStates ShowState = ShowStates.Dialogue;
    /// <summary>
    /// Holds one root GameObject for each ShowStates value. The list index must equal the enum's
    /// integer value, because UpdateShowGroupVisibility activates only the group whose index
    /// matches (int)ShowState.
    /// </summary>
    private List<GameObject> ShowGroups = new List<GameObject>();
    /// <summary>
    /// Index into Quest.Objectives of the objective in progress. SetQuestID sets it to -1 when
    /// progress exists but no objective is marked 1, and the objective list and tutorial dialogue
    /// then treat every objective as done.
    /// </summary>
    private int CurrentObjectiveIndex = 0;
    /// <summary>
    /// The Data value of the current objective, used as the battle id for KingdomData.GetBattle. It
    /// keeps its last value when CurrentObjectiveIndex is -1.
    /// </summary>
    private int BattleID = 0;
    private QuestData Quest;
    /// <summary>
    /// Index into CurrentConversation.StepCharacters, StepTexts and StepActions. A value equal to
    /// NumSteps means the conversation is finished.
    /// </summary>
    private int ConversationStep = 0;

    //Input locking
    public float BlockInputTime = 0.3f;
    /// <summary>
    /// Counts down in Update and blocks input while above zero. The step animations set it to
    /// BlockInputTime or add slide and fade times to it, so input stays locked through each
    /// transition.
    /// </summary>
    float InputTimer = 0.3f;

    /// <summary>
    /// Set by Init. RefreshUI uses it to build ShowGroups and the chat button state once, on the
    /// first refresh.
    /// </summary>
    private bool Initted = false;
    /// <summary>
    /// Optional data passed in through InitialiseMenuData. When present, its QuestID takes priority
    /// over the kingdom's current quest, unless debug data is on.
    /// </summary>
    private QuestInitData InitData;

    /// <summary>
    /// True when every objective up to the first objective of type "None" has a progress value of 2
    /// or more. For example, types [Battle, Battle, None] with progress [2, 2, 0] give true because
    /// the loop stops at the "None" entry. Progress [2, 1, 0] gives false at index 1. A missing
    /// quest or missing progress data gives false.
    /// </summary>
    public bool QuestComplete
    {
            get
            {
                if (Quest == null)
                {
                    return false;
                }
                if (QuestProgress == null)
                {
                        return false;
                }
                for(int i = 0; i < QuestProgress.Progress.Length; i++)
                {
                    if (Quest.Objectives[i].Type == "None")
                    {
                        break;
                    }
                    else if (QuestProgress.Progress[i] < 2)
                    {
                        return false;
                    }
                }
                return true;
            }
    }

    /// <summary>
    /// Looks up the player's saved progress for the active quest each time it is read, so it
    /// reflects server updates without caching. It is null when no quest is set or the quest has
    /// not been started.
    /// </summary>
    private GWProgressQuest QuestProgress
    {
        get
        {
            if (Quest == null)
            {
                return null;
            }
            return GWGameState.Inst.UserData.GetQuestProgressData(Quest.Id);
        }
    }
    // the number of quests in this quest's kingdom
    private int QuestCount
    {
        get
        {
            return GWGameState.Inst.WorldData.GetKingdomQuestData(Quest.KingdomId).Count;
        }
    }

    /// <summary>
    /// Picks the conversation that matches the quest's state: the end conversation once
    /// QuestComplete holds, and otherwise the start conversation, which is also used when there is
    /// no progress data yet.
    /// </summary>
    private QuestConversation CurrentConversation
    {
        get
        {
            if (Quest == null)
            {
                return null;
            }
            if (QuestProgress == null)
            {
                return Quest.StartConversation;
            }
            return this.QuestComplete ? Quest.EndConversation : Quest.StartConversation;
        }
    }

    /// <summary>
    /// Resolves the character id of the current step through WorldData. ConversationStep must be
    /// below NumSteps, or the StepCharacters index is out of range.
    /// </summary>
    private ConversationCharacter CurrentConversationCharacter
    {
        get
        {
            if (CurrentConversation == null)
            {
                return null;
            }
            return GWGameState.Inst.WorldData.GetConversationCharacter(CurrentConversation.StepCharacters[ConversationStep]);
        }
    }

    /// <summary>
    /// A step counts as a cutscene when its character id is -2. Such a step uses the cutscene
    /// group, with narration and a kingdom emblem, in place of the character dialogue. A finished
    /// conversation never counts as a cutscene.
    /// </summary>
    private bool IsCutscene
    {
        get
        {
            if (CurrentConversation == null || this.ConversationStep >= this.CurrentConversation.NumSteps)
            {
                return false;
            }
            return this.CurrentConversation.StepCharacters[this.ConversationStep] == -2;
        }
    }

    /// <summary>
    /// Coroutine arrays for the parallel tweens of each animation. Each slot is cleared by its
    /// tween's completion callback, so a non-null slot means a tween is still running and can be
    /// stopped by SkipConversation or the Reset methods.
    /// </summary>
    Coroutine[] monsterRoarCoroutines = new Coroutine[2] { null, null };
    Coroutine[] cutsceneAnimationCoroutines = new Coroutine[2] { null, null };
    public Coroutine[] dialogCoroutines = new Coroutine[2] { null, null };
    Coroutine[] bossRoarCoroutines = new Coroutine[3] { null, null, null };
    /// <summary>
    /// The converser portrait slide. GoToNextConversationStep stops it so a half-finished slide
    /// does not fight the next step's animation.
    /// </summary>
    public Coroutine animateConverserCoroutine;
    /// <summary>
    /// Records that the progress gem groups have been built. Later showings reset and update the
    /// existing groups instead of building new ones.
    /// </summary>
    bool QuestProgressInitialized = false;

    /// <summary>
    /// Adds this menu's own locks to the base check: the post-transition timer and a battle launch
    /// in progress.
    /// </summary>
    public override bool InputBlocked
    {
        get
        {
            return base.InputBlocked || this.InputTimer > 0f || BattleStarted;
        }
    }

    private const int DEFAULT_LEVEL_FOR_DIFFICULTY = 15;

    public static int DEFAULT_LEVEL_FOR_DIFFICULTY1
    {
        get
        {
            return QuestMenu.DEFAULT_LEVEL_FOR_DIFFICULTY;
        }
    }

    /// <summary>
    /// Called lazily from RefreshUI. The add order below must match the ShowStates values 0 to 6.
    /// It reads Quest.Id, so a quest must be set before the first refresh.
    /// </summary>
    void Init()
    {
        ShowGroups.Add(Cutscene.Group);
        ShowGroups.Add(Dialogue.Group);
        ShowGroups.Add(ObjectiveList.Group);
        ShowGroups.Add(MonsterRoar.Group);
        ShowGroups.Add(BossRoar.Group);
        ShowGroups.Add(TutorialDialogue.Group);
        ShowGroups.Add(Blank.Group);

        // The chat button is switched off, along with its collider so it cannot be tapped, until
        // the tutorial is complete and for quests 9000 and 9001.
        if (!GWGameState.Inst.UserData.IsTutorialComplete() ||
            Quest.Id == 9000 ||
            Quest.Id == 9001)
        {
            this.ChatButton.enabled = false;
            if (this.ChatButton.GetComponent<BoxCollider>() != null)
            {
                this.ChatButton.GetComponent<BoxCollider>().enabled = false;
            }
            this.ChatButtonGroup.SetActive(false);
        }

        Initted = true;
    }

    /// <summary>
    /// Only stores the data. UpdateQuestData reads it on the next OnEnter or ResetData.
    /// </summary>
    public override void InitialiseMenuData(GWMenuData menuData = null)
    {
        if (menuData != null)
        {
            QuestInitData pInitData = menuData as QuestInitData;
            this.InitData = pInitData;
        }
    }

    /// <summary>
    /// The timer stops being decremented once it drops below zero, so it settles at a small
    /// negative value. InputBlocked tests for greater than zero, so that still counts as unlocked.
    /// </summary>
    void Update()
    {
        if (InputTimer >= 0 )
        {
            InputTimer -= Time.deltaTime;
        }
    }

    /// <summary>
    /// Loads the textures the coming screens need while a loading screen covers them. The current
    /// state is saved and Blank is shown meanwhile, then the state is restored. With a callback,
    /// the callback alone decides what happens next, for example ShowRoar from InitiateRoar.
    /// Without one, the restored state is refreshed and animated in.
    /// </summary>
    public IEnumerator LoadAssets(System.Action onComplete)
    {
        QuestMenu.ShowStates previousShowState = ShowState;
        ShowState = QuestMenu.ShowStates.Blank;

        // Hides every group while loading. The texture loads below are skipped entirely during any
        // of the tutorial battles.
        RefreshUI();
        //for monster roars, boss roars, objectivelists, etc with no conversation characters
        if (GWGameState.Inst.UserData != null
            && !GWGameState.Inst.UserData.IsBattleTutorial()
            && !GWGameState.Inst.UserData.IsFirstTutorialBattle()
            && !GWGameState.Inst.UserData.IsSecondTutorialBattle())
        {
            int tKingdomId = GWGameState.Inst.UserData.CurrentKingdomId;
            KingdomData questKingdomData = KingdomDataMgr.Inst.GetKingdomData(tKingdomId);
            if (questKingdomData != null)
            {
                Coroutine texLoader = GWTextureManager.Inst.LoadTexture(HelperFunctions.GetBackgroundTextureFilePath(questKingdomData.FileBase), null);
                if (texLoader != null)
                {
                    yield return GWMenuSuperSystem.Inst.DoWithLoadingScreen(texLoader);
                }

                // Waits each frame until a quest is set, because the objective and conversation
                // lookups below need it.
                while (Quest == null)
                {
                    yield return null;
                }

                // Loads the current objective's troop card. The bounds check skips it when
                // CurrentObjectiveIndex is -1 or past the end of the objective array.
                if (Quest.Objectives != null && Quest.Objectives.Length > CurrentObjectiveIndex && CurrentObjectiveIndex >= 0)
                {
                    GWTroopData troop = GWTroopDataMgr.Inst.GetTroopData(Quest.Objectives[this.CurrentObjectiveIndex].PortraitMsg);
                    if (troop != null)
                    {
                        texLoader = GWTextureManager.Inst.LoadTexture(HelperFunctions.GetTroopCardTextureFilePath(troop.FileBase), null);
                        if (texLoader != null)
                        {
                            yield return GWMenuSuperSystem.Inst.DoWithLoadingScreen(texLoader);
                        }
                    }

                    // Preloads a portrait for every character in the current conversation, not
                    // only the current step, so later steps do not stall on a texture load.
                    if (CurrentConversation != null && CurrentConversation.StepCharacters != null)
                    {
                        int[] tCharactersIds = CurrentConversation.StepCharacters;
                        ConversationCharacter tCharacter = null;
                        for (int i = 0; i < tCharactersIds.Length; i++)
                        {
                            tCharacter = GWGameState.Inst.WorldData.GetConversationCharacter(tCharactersIds[i]);
                            if (tCharacter != null)
                            {
                                texLoader = GWTextureManager.Inst.LoadTexture(string.Format("Graphics/{0}/Conversation/{1}.png", GWAssetManager.ASSETS_QUALITY,  tCharacter.FileBase), null);
                                if (texLoader != null)
                                {
                                    yield return GWMenuSuperSystem.Inst.DoWithLoadingScreen(texLoader);
                                }
                            }
                        }
                    }
                }
            }
        }

        // Restores the state that was active before Blank, for example Dialogue chosen by OnEnter.
        ShowState = previousShowState;
        if (onComplete != null)
        {
            onComplete.Invoke();
        }
        else
        {
            RefreshUI();
            ShowStepBeginAnimations();
        }
    }

    /// <summary>
    /// Clears the setup guard so the next activation runs the full OnEnter setup again.
    /// </summary>
    void OnDisable()
    {
        this.hasInitializedQuestMenu = false;
    }

    /// <summary>
    /// The order matters here: quest data must be loaded before the show state is chosen, the state
    /// must be chosen before the asset load, and the parts must be reset before they are animated
    /// in.
    /// </summary>
    public override void OnEnter()
    {
        if (hasInitializedQuestMenu)
        {
            return;
        }

        // Debug path: with DebugSkipToQuestEnd set, the quest goes straight to completion without
        // any UI setup.
        UpdateQuestData();
        //Test skip to end
        if (UseDebugData && DebugSkipToQuestEnd)
        {
            StartCoroutine(EndQuest());
            return;
        }

        // The battle tutorial always starts from the conversation. Other quests show the
        // conversation only when their progress calls for it, and otherwise show the objective
        // list.
        if (GWGameState.Inst.UserData.IsBattleTutorial())
        {
            SetShowStateFromCurrentConversation();
        }
        else
        {
            UpdateShowStateFromQuestProgress();
        }

        ResetCutsceneParts();
        ResetDialogueParts();

        // Runs on GWGameState, so the load is owned by that component and not by this menu.
        GWGameState.Inst.StartCoroutine(
            LoadAssets(() =>
            {
                this.RefreshUI();
                ShowStepBeginAnimations();
            }));

        GWMusicStateManager.Inst.State = GWMusicStateManager.eState.EVENT_CONVERSATION;
        this.endQuestRunning = false;

        // Fades the panel back in, for example after EndQuest has faded it to zero.
        if (this.Panel.alpha < 1.0f)
        {
            HelperFunctions.FadePanel(this.Panel, this.Panel.alpha, 1.0f, 0.3f);
        }

        this.hasInitializedQuestMenu = true;
        base.OnEnter();
    }

    /// <summary>
    /// Returns true to consume the event. A locked menu swallows every input, and with nothing
    /// selected any event that was not handled is swallowed too and not passed to the base menu.
    /// </summary>
    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        if (this.InputBlocked)
        {
            return true;
        }

        // West skips the conversation. When SkipConversation returns false, the event continues to
        // the selection checks below.
        if (controllerEvent.Button == GameController.Buttons.West)
        {
            if (this.SkipConversation())
            {
                return true;
            }
        }
        else if (controllerEvent.IsBackButton)
        {
            this.CloseMenu();
            return true;
        }

        if (this.SelectedElement == null)
        {
            return true;
        }
        return base.OnControllerEvent(controllerEvent);
    }

    /// <summary>
    /// Back is ignored in the battle tutorial and in quests 9000 and 9001.
    /// </summary>
    public override void CloseMenu()
    {
        if (GWGameState.Inst.UserData.IsBattleTutorial() ||
            Quest.Id == 9000 ||
            Quest.Id == 9001)
        {
            //DISABLE BACK BUTTON ON THIS MENU IN TUTORIAL
            return;
        }

        // Once completion has been requested, back does not close the menu. It first tries a skip,
        // and if that does not start the end flow, it sends a South press to the selected element,
        // so back acts like the confirm button on it.
        if (this.SubmitQuestCompleteRequest != null || this.submittedQuestComplete)
        {
            if (!SkipConversation() && SelectedElement != null)
            {
                ControllerEvent ce = new ControllerEvent(GameController.Buttons.South);
                SelectedElement.OnControllerEvent(ce);
            }
            return;
        }

        // SkipRoarDelay was started on GWGameState, so it is stopped there, because Unity only
        // stops coroutines from the component that started them.
        if (SkipRoarDelay != null)
        {
            GWGameState.Inst.StopCoroutine(SkipRoarDelay);
            SkipRoarDelay = null;
        }

        base.CloseMenu();
    }

    /// <summary>
    /// Handler for the on-screen skip button, which does the same as the West button.
    /// </summary>
    public void OnSkipButtonPress()
    {
        this.SkipConversation();
    }

    /// <summary>
    /// Skip is unavailable for quests 9012, 9000 and 9001. UpdateShowGroupVisibility also hides the
    /// button for them.
    /// </summary>
    private bool IsSkipButtonHiddenForTutorial()
    {
        return Quest.Id == 9012 ||
            Quest.Id == 9000 ||
            Quest.Id == 9001;
    }

    /// <summary>
    /// Returns true only when the skip started EndQuest. Every other path, including a skipped
    /// roar, returns false, so OnControllerEvent still passes the event on.
    /// </summary>
    private bool SkipConversation()
    {
        if (IsSkipButtonHiddenForTutorial())
            return false;

        switch (ShowState)
        {
            case ShowStates.CutScene:
            case ShowStates.Dialogue:
                // Jumping the step to NumSteps marks the conversation as finished, so
                // SetShowStateFromCurrentConversation falls through to the objective list, or to
                // TutorialDialogue in the battle tutorial.
                this.ConversationStep = this.CurrentConversation.NumSteps;
                if (this.QuestComplete)
                {
                    StartCoroutine(EndQuest());
                    return true;
                }
                SetShowStateFromCurrentConversation();
                this.RefreshUI();
                ShowStepBeginAnimations();
                break;
            case ShowStates.MonsterRoar:
            case ShowStates.BossRoar:
                // A roar can be skipped only while its delayed battle launch is still pending. The
                // delay is stopped on GWGameState, the roar's slide tweens are stopped on this
                // menu, and the battle is launched at once.
                if (SkipRoarDelay != null)
                {
                    GWGameState.Inst.StopCoroutine(SkipRoarDelay);
                    SkipRoarDelay = null;
                    if (ShowState == ShowStates.BossRoar)
                    {
                        for (int i = 0; i < bossRoarCoroutines.Length; i++)
                        {
                            if (bossRoarCoroutines[i] != null)
                            {
                                this.StopCoroutine(this.bossRoarCoroutines[i]);
                                this.bossRoarCoroutines[i] = null;
                            }
                        }
                    }
                    else if (ShowState == ShowStates.MonsterRoar)
                    {
                        for (int i = 0; i < monsterRoarCoroutines.Length; i++)
                        {
                            if (monsterRoarCoroutines[i] != null)
                            {
                                this.StopCoroutine(this.monsterRoarCoroutines[i]);
                                this.monsterRoarCoroutines[i] = null;
                            }
                        }
                    }
                    GWGameState.Inst.StartCoroutine(LaunchBattle());
                }
                break;
            case ShowStates.TutorialDialogue:
            default:
                break;
        }
        return false;
    }

    private void UpdateShowGroupVisibility()
    {
        for (int i = 0; i < this.ShowGroups.Count; i++)
        {
            // For example, ShowState Dialogue (1) activates only ShowGroups[1], the dialogue
            // group.
            ShowGroups[i].SetActive(i == (int)this.ShowState);
        }
        // The skip button shows only in the conversation and roar states, and not for the tutorial
        // quests that hide it.
        SkipButton.SetActive((ShowState == ShowStates.Dialogue || ShowState == ShowStates.CutScene || ShowState == ShowStates.MonsterRoar || ShowState == ShowStates.BossRoar) && !IsSkipButtonHiddenForTutorial());
    }

    /// <summary>
    /// Full redraw for the current ShowState. It must run after every state change, because the
    /// visibility of the groups is derived here and nowhere else.
    /// </summary>
    public void RefreshUI()
    {
        if (!Initted)
        {
            Init();
        }
        this.UpdateCommonElements();
        this.UpdateCurrentElements();
        this.UpdateShowGroupVisibility();
    }

    private void UpdateCurrentElements()
    {
        switch (ShowState)
        {
            case ShowStates.CutScene:
                this.UpdateCutsceneElements();
                break;
            case ShowStates.Dialogue:
                this.UpdateDialogueElements();
                break;
            case ShowStates.ObjectiveList:
                this.UpdateObjectiveListElements();
                break;
            case ShowStates.MonsterRoar:
                this.UpdateMonsterRoarElements();
                break;
            case ShowStates.BossRoar:
                this.UpdateBossRoarElements();
                break;
            case ShowStates.TutorialDialogue:
                this.UpdateTutorialDialogueElements();
                break;
        }
    }

    /// <summary>
    /// Restarts the quest from the first step and first objective, then reloads the quest data and
    /// redraws.
    /// </summary>
    public void ResetData()
    {
        ConversationStep = 0;
        CurrentObjectiveIndex = 0;
        GWMusicStateManager.Inst.State = GWMusicStateManager.eState.EVENT_CONVERSATION;
        this.endQuestRunning = false;
        UpdateQuestData();
        RefreshUI();
    }

    /// <summary>
    /// Priority order for the quest id: debug id, then the id from InitData, then the quest
    /// assigned to the player's current kingdom.
    /// </summary>
    public void UpdateQuestData()
    {
        if (UseDebugData)
        {
            SetQuestID(DebugQuestID);
            return;
        }
        else if (this.InitData != null)
        {
            SetQuestID(this.InitData.QuestID);
            return;
        }
        int curKingdom = GWGameState.Inst.UserData.CurrentKingdomId;
        int questID = GWGameState.Inst.UserData.GetKingdomQuestId(curKingdom);
        SetQuestID(questID);
    }

    /// <summary>
    /// Besides storing the quest, this mirrors the quest id and objective index into UserData. It
    /// picks the first objective whose progress is exactly 1. For example, progress [2, 1, 0] gives
    /// index 1 and BattleID Objectives[1].Data. Progress [2, 2, 2] has no 1, so the index stays -1
    /// and BattleID keeps its previous value.
    /// </summary>
    public void SetQuestID(int questID)
    {
        this.Quest = GWGameState.Inst.QuestDataMgr.GetQuestData(questID);
        GWGameState.Inst.UserData.CurrentQuestId = questID;
        // Starts at -1 so that a quest that has been started but has no objective marked 1 is
        // treated as having no current objective.
        CurrentObjectiveIndex = -1;
        GWGameState.Inst.UserData.CurrentObjectiveIndex = -1;
        if (QuestProgress == null) //IF quest not started
        {
            CurrentObjectiveIndex = 0;
            GWGameState.Inst.UserData.CurrentObjectiveIndex = 0;
        }
        else //if questprogress exists
        {
            for (int i = 0; i < QuestProgress.Progress.Length; i++)
            {
                if (QuestProgress.Progress[i] == 1) //if user is in progress of an objective
                {
                    CurrentObjectiveIndex = i;
                    GWGameState.Inst.UserData.CurrentObjectiveIndex = i;
                    break;
                }
            }
        }

        if (CurrentObjectiveIndex >= 0)
        {
            this.BattleID = Quest.Objectives[CurrentObjectiveIndex].Data;
        }

        // A quest that is already complete when it is loaded has its completion request sent
        // immediately. The flag is set only if a request coroutine came back, so EndQuest can send
        // it again when this call returned null.
        if (this.QuestComplete && !submittedQuestComplete)
        {
            this.SubmitQuestCompleteRequest = GWCompleteQuestLoader.DoRequest(Quest.Id);
            submittedQuestComplete = this.SubmitQuestCompleteRequest != null;
        }
    }

    /// <summary>
    /// Defaults to the objective list. The conversation is shown only while steps remain and the
    /// quest is not started, was just accepted (Status 0), or is quest 9000 with its second
    /// objective still at 0.
    /// </summary>
    void UpdateShowStateFromQuestProgress()
    {
        ShowState = ShowStates.ObjectiveList;

        if (CurrentConversation != null && ConversationStep < CurrentConversation.NumSteps)
        {
            if (QuestProgress == null ||
                QuestProgress.Status == 0 ||    // Recently accepted quest
                (QuestProgress.QuestData != null &&
                QuestProgress.QuestData.Id == 9000 &&    //Hello World Quest
                QuestProgress.Progress != null &&
                QuestProgress.Progress.Length > 1 &&     //Hello World Quest has two objectives, with second last to be complete       
                QuestProgress.Progress[1] == 0))
            {
                SetShowStateFromCurrentConversation();
                ShowStepBeginAnimations();
            }
        }
    }

    /// <summary>
    /// Picks the state for the current conversation position. Once the conversation is finished,
    /// the battle tutorial goes to TutorialDialogue, except for quests 9000 and 9001, and
    /// everything else goes to ObjectiveList. Otherwise the step's character decides between
    /// CutScene and Dialogue.
    /// </summary>
    private void SetShowStateFromCurrentConversation()
    {
        if (GWGameState.Inst.UserData.IsBattleTutorial() &&
            Quest.Id != 9000 &&
            Quest.Id != 9001)
        {
            if (CurrentConversation == null || ConversationStep >= CurrentConversation.NumSteps)
            {
                ShowState = ShowStates.TutorialDialogue;
                return;
            }
        }
        else
        {
            if (CurrentConversation == null || ConversationStep >= CurrentConversation.NumSteps)
            {
                ShowState = ShowStates.ObjectiveList;
                return;
            }
        }
            
        ShowState = IsCutscene ? ShowStates.CutScene : ShowStates.Dialogue;
    }

    /// <summary>
    /// Starts the entry animation for the current state. Conversation and tutorial states lock
    /// input for BlockInputTime, and the objective list unlocks it at once. Roar states leave the
    /// timer unchanged.
    /// </summary>
    public void ShowStepBeginAnimations()
    {
        if (ShowState == ShowStates.Dialogue || ShowState == ShowStates.CutScene)
        {
            InputTimer = BlockInputTime;
        }
        else if (ShowState == ShowStates.ObjectiveList)
        {
            InputTimer = 0;
        }
        else if (ShowState == ShowStates.TutorialDialogue)
        {
            InputTimer = BlockInputTime;
        }

        // The progress gem animation plays once per quest visit. ProgressAlreadyShown is set by
        // AnimateQuestProgress and cleared by EndQuest. It is never played in the battle tutorial.
        if (ShowState == ShowStates.Dialogue || ShowState == ShowStates.CutScene)
        {
            StartCoroutine(AnimateNextConversationStepIn());
        }
        else if (ShowState == ShowStates.TutorialDialogue)
        {
            StartCoroutine(AnimateTutorialStepIn());
        }
        else if (ShowState == ShowStates.ObjectiveList && 
                !ObjectiveList.ProgressAlreadyShown && 
                !GWGameState.Inst.UserData.IsBattleTutorial())    //If The player is at the start of the ObjectiveList, play the intro animation
        {
            StartCoroutine(AnimateQuestProgress());
        }
    }

    /// <summary>
    /// Title, close button and chat button. The last two share one visibility rule.
    /// </summary>
    void UpdateCommonElements()
    {
        Title.TextId(Quest.Name);

        // Both groups stay hidden through the tutorial, the tutorial battles and quests 9000 and
        // 9001.
        bool tShowCloseGroup =   !GWGameState.Inst.UserData.IsBattleTutorial()
                              && GWGameState.Inst.UserData.IsTutorialComplete()
                              && !GWGameState.Inst.UserData.IsFirstTutorialBattle() 
                              && !GWGameState.Inst.UserData.IsSecondTutorialBattle()
                              && Quest.Id != 9000
                              && Quest.Id != 9001;
        CloseButtonGroup.SetActive(tShowCloseGroup);
        ChatButtonGroup.SetActive(tShowCloseGroup);
    }

    /// <summary>
    /// Splits the step's localized text into narration (before the split token) and action text
    /// (after it), then loads the current kingdom's shield and centres it in the emblem widget once
    /// it arrives.
    /// </summary>
    void UpdateCutsceneElements()
    {
        // Assumes the current step is valid. The callers reach this state only when the step is a
        // cutscene step.
        var conversationText = CurrentConversation.StepTexts[this.ConversationStep];
        Cutscene.Narration.TextId(GetFirstPartOfConversation(LocalizationMgr.Inst.GetEntry(conversationText)));

        Cutscene.ActionText.TextId(GetSecondPartOfConversation(LocalizationMgr.Inst.GetEntry(conversationText)));

            //Get current kingdom
            KingdomData tKingdomData = GWGameState.Inst.KingdomDataMgr.GetKingdomData(GWGameState.Inst.UserData.CurrentKingdomId);
            string kingdomFileBase = tKingdomData.FileBase;

            // The fit runs in the load callback because the widget can only be fitted once the
            // texture exists.
            Cutscene.KingdomEmblem.SetTextureName(HelperFunctions.GetShieldTextureFilePath(false, tKingdomData.MapIndex), kingdomFileBase, false, true, default(Rect), (() => {
                Cutscene.KingdomEmblem.FitInWidget(HelperFunctions.GetShieldTextureFilePath(false, tKingdomData.MapIndex), kingdomFileBase, GWTextureManager_UITextureExtensions.HorizontalAnchor.Center, GWTextureManager_UITextureExtensions.VerticalAnchor.Center);
            }));

    }

    /// <summary>
    /// Converser line and player reply come from one localized string split around the token. With
    /// no token in the text, the reply is the localized "[OK]" entry.
    /// </summary>
    void UpdateDialogueElements()
    {
        if (CurrentConversation == null || ConversationStep >= CurrentConversation.NumSteps)
        {
            return;
        }

        var conversationText = LocalizationMgr.Inst.GetEntry(CurrentConversation.StepTexts[this.ConversationStep]);
        Dialogue.ConverserName.TextId(LocalizationMgr.Inst.GetEntry(CurrentConversationCharacter.Name));

        Dialogue.ConverserDialogue.TextId(GetFirstPartOfConversation(conversationText));


        Dialogue.SelfDialogue.TextId(GetSecondPartOfConversation(conversationText));

        Dialogue.SelfDialogue.cachedGameObject.SetActive(true);
        UpdateConversationPortrait();
    }

    /// <summary>
    /// Exactly one of fight and reward is shown: fight while an objective is current, and reward
    /// when CurrentObjectiveIndex is -1. The -1 case also selects the fallback text in the last
    /// branch.
    /// </summary>
    void UpdateTutorialDialogueElements()
    {
        TutorialDialogue.TutorialFightButton.gameObject.SetActive(CurrentObjectiveIndex >= 0);
        TutorialDialogue.TutorialRewardButton.gameObject.SetActive(CurrentObjectiveIndex < 0);

        if (CurrentObjectiveIndex == 0)  //Intro -> Do quest 1 objective 1
        {
            TutorialDialogue.ConverserDialogue.TextId("[QUEST_TUTORIAL_SPEECH0]");
        }
        else if (CurrentObjectiveIndex == 1) //Do quest 1 objective 2
        {
            TutorialDialogue.ConverserDialogue.TextId("[QUEST_TUTORIAL_SPEECH1]");
        }
        else if (CurrentObjectiveIndex == 2) //Do quest 1 objective 3
        {
            TutorialDialogue.ConverserDialogue.TextId("[QUEST_TUTORIAL_SPEECH2]");
        }
        else //never
        {
            TutorialDialogue.ConverserDialogue.TextId("[QUEST_TUTORIAL_SPEECH4]");
        }
        UpdateConversationPortrait();
    }

    /// <summary>
    /// Text before the last split token, or the whole text when no token is present. For example,
    /// "Hello &amp;&amp; Go" with the " &amp;&amp; " token gives "Hello".
    /// </summary>
    string GetFirstPartOfConversation(string conversationText)
    {
        int splitLength = 0;
        int split = GetSplitIndex(ref conversationText, ref splitLength);
        if (split == -1)
        {
            return conversationText;
        }
        return conversationText.Substring(0, split);
    }

    /// <summary>
    /// Text after the last split token. For example, "Hello &amp;&amp; Go" gives split 5 and length
    /// 4, so Substring(9) is "Go". Without a token, the fallback reply entry is returned.
    /// </summary>
    string GetSecondPartOfConversation(string conversationText)
    {
        int splitLength = 0;
        int split = GetSplitIndex(ref conversationText, ref splitLength);
        if (split == -1)
        {
            return LocalizationMgr.Inst.GetEntry("[OK]");
        }
        return conversationText.Substring(split + splitLength);
    }

    /// <summary>
    /// Returns the index of the last split token, or -1, and writes the token's length to the
    /// length argument so callers can skip past it. Russian, Chinese, Japanese and Korean use the
    /// token without surrounding spaces, so the length is 2 for them and 4 for the other languages.
    /// </summary>
    protected int GetSplitIndex(ref string checkText, ref int length)
    {
        string splitToken = " && ";
        switch (GWLocalizationMgr.Inst.Language)
        {
            case LocalizationMgr.Languages.Russian:
            case LocalizationMgr.Languages.Chinese:
            case LocalizationMgr.Languages.Japanese:
            case LocalizationMgr.Languages.Korean:
                splitToken = "&&";
                break;
        }
        length = splitToken.Length;
        // LastIndexOf means only the final token splits the text, so any earlier token stays in
        // the first part.
        return checkText.LastIndexOf(splitToken, StringComparison.InvariantCulture);
    }

    /// <summary>
    /// Started on GWMaster, so the load is owned by that component and not by this menu.
    /// </summary>
    void UpdateConversationPortrait()
    {
        GWMaster.Inst.StartCoroutine(UpdateConversationPortraitAsync());
    }

    /// <summary>
    /// Loads the speaker portrait into whichever dialogue group is active. After the load, the
    /// portrait is resized to the atlas entry's scaled size and scaled by Dialogue.ConverserScale,
    /// which the tutorial portrait uses as well.
    /// </summary>
    IEnumerator UpdateConversationPortraitAsync()
    {
        string imageName = string.Empty;
        // The battle tutorial uses a fixed portrait name in place of the step character.
        if (GWGameState.Inst.UserData.IsBattleTutorial())
        {
            imageName = "K00_Char";
        }
        else
        {
            imageName = CurrentConversationCharacter.FileBase;
        }
        string imagePath = string.Format("Graphics/{0}/Conversation/{1}.png", GWAssetManager.ASSETS_QUALITY, imageName);

        UITexture portrait = ShowState == QuestMenu.ShowStates.TutorialDialogue ? TutorialDialogue.ConverserPortrait : Dialogue.ConverserPortrait;
        portrait.gameObject.SetActive(true);
        yield return portrait.SetTextureName(imagePath, imageName, false, false, default(Rect), () =>
        {
            GWTextureManager.Entry textureEntry;
            GWTextureAtlas.Entry atlasEntry;
            // If the texture or atlas entry cannot be found, the portrait keeps its current size
            // and scale.
            if (!GWTextureManager.Inst.GetTextureAndAtlasEntries(imagePath, imageName, out textureEntry, out atlasEntry))
            {
                return;
            }

            if (atlasEntry != null)
            {
                portrait.SetDimensions((int)atlasEntry.ScaledWidth, (int)atlasEntry.ScaledHeight, false);
            }
            
            portrait.transform.localScale = new Vector3(Dialogue.ConverserScale, Dialogue.ConverserScale, 1);
        });
    }

    /// <summary>
    /// Builds the objective list. The objective entries get their status from
    /// CurrentObjectiveIndex: for index 1, entry 0 is Complete, entry 1 is Current and entry 2 is
    /// Locked, and for -1 every listed entry is Complete.
    /// </summary>
    void UpdateObjectiveListElements()
    {
        // Passing true still shows the button only under the tutorial conditions checked in
        // ToggleSettingsButton.
        this.ToggleSettingsButton(true);
        GWMaster.Inst.StartCoroutine(SetObjectiveListCharacterPortrait());

        ObjectiveList.Description.TextId(Quest.Description);
        ObjectiveList.RewardDescription.TextId(Quest.RewardDescription);

        //Show either the fight or the reward button
        ObjectiveList.FightButton.gameObject.SetActive(!QuestComplete);
        ObjectiveList.RewardButton.gameObject.SetActive(QuestComplete);
        // The controller selection follows whichever of the two buttons is visible.
        SelectedElement = QuestComplete ? ObjectiveList.RewardButton : ObjectiveList.FightButton;

        // UI entries beyond the quest's objectives, or for objectives of type "None", are hidden.
        for (int i = 0; i < ObjectiveList.QuestObjectives.Count; i++)
        {
            QuestObjectiveEntry objectiveEntry = ObjectiveList.QuestObjectives[i];
            if (i < Quest.Objectives.Length && Quest.Objectives[i].Type != "None")
            {
                if (i < CurrentObjectiveIndex || CurrentObjectiveIndex == -1)
                {
                    objectiveEntry.Init(QuestObjectiveEntry.ObjectiveStatuses.Complete);
                }
                else if (i == CurrentObjectiveIndex)
                {
                    objectiveEntry.Init(QuestObjectiveEntry.ObjectiveStatuses.Current);
                }
                else
                {
                    objectiveEntry.Init(QuestObjectiveEntry.ObjectiveStatuses.Locked);
                }

                // Entries whose Data is 0 are hidden, although they still receive a status and
                // text.
                objectiveEntry.gameObject.SetActive(Quest.Objectives[i].Data != 0);
                // Each objective shows a count out of 1: 1/1 once its progress reaches 2,
                // otherwise 0/1, and 0/1 when there is no progress data.
                objectiveEntry.SetCountText(QuestProgress == null ? 0 : QuestProgress.Progress[i] >= 2 ? 1 : 0, 1);
                objectiveEntry.SetDescription(Quest.Objectives[i].Text);
            }
            else
            {
                objectiveEntry.gameObject.SetActive(false);
            }
        }


    }

    /// <summary>
    /// Wraps the kingdom portrait load so it can be started from GWMaster.
    /// </summary>
    IEnumerator SetObjectiveListCharacterPortrait()
    {
        yield return UpdatePortraitToKingdom(ObjectiveList.GiverPortrait);
    }

    /// <summary>
    /// Plays the kingdom progress banner: the title slides onscreen, the gem groups animate one
    /// after another, then the banner slides off while the gems shrink, and the background fades.
    /// Each tween receives a predicate on AbortQuestProgress, so StopQuestProgressAnimation can cut
    /// the sequence short at any stage.
    /// </summary>
    IEnumerator AnimateQuestProgress()
    {
        // Set before anything else, so ShowStepBeginAnimations does not start a second copy while
        // this one runs.
        ObjectiveList.ProgressAlreadyShown = true;
        SoundManager.Inst.PlayByPath("Sounds/FX/QuestProgress");
        ObjectiveList.AbortQuestProgress = false;
        ObjectiveList.ProgressGroup.SetActive(true);
        // Restores the scale cached on first access, because the hide step at the end shrinks the
        // sizer to 0.001.
        ObjectiveList.GemGroupSizer.transform.localScale = ObjectiveList.GemGroupSizerScale;

        InitializeQuestProgressElements();
        Transform progressGroupTransform = ObjectiveList.ProgressGroupTitle.transform;
        Vector3 targetPosition = progressGroupTransform.localPosition;
        targetPosition.y = ObjectiveList.QuestProgressOnscreeY;

        UISprite objectiveListSprite = ObjectiveList.ProgressGroup.GetComponent<UISprite>();
        // The background alpha is reset to 1 because the previous showing faded it to 0.
        objectiveListSprite.alpha = 1.0f;

        //Slide in 
        yield return HelperFunctions.MoveToTransform(progressGroupTransform, targetPosition, ObjectiveList.QuestProgressAnimationTime, -1f, iTween.EaseType.easeInOutBack, null, () => { return ObjectiveList.AbortQuestProgress; });

        //Animate the gems
        yield return StartCoroutine(AnimateProgressGems(0.3f));

        // With the default QuestProgressAnimationTime of 1, the slide off takes 0.5 seconds and
        // the gem shrink 0.165 seconds.
        float animateOffTime = ObjectiveList.QuestProgressAnimationTime * 0.5f;

        //Slide out
        targetPosition.y = ObjectiveList.QuestProgressOffscreenY;
        // Not awaited, so the slide off runs at the same time as the gem shrink below.
        HelperFunctions.MoveToTransform(progressGroupTransform, targetPosition, animateOffTime, 1f, iTween.EaseType.linear, null, () => { return ObjectiveList.AbortQuestProgress; });

        //Hide the gems
        yield return HelperFunctions.ScaleTransform(ObjectiveList.GemGroupSizer.transform, 0.001f, animateOffTime * 0.33f,  1.0f, iTween.EaseType.linear, null, () => { return ObjectiveList.AbortQuestProgress; });

        //Fade out the background
        yield return HelperFunctions.FadeWidget(objectiveListSprite, objectiveListSprite.alpha, 0.0f, 0.5f, -1.0f, () => { return ObjectiveList.AbortQuestProgress; });
    }

    /// <summary>
    /// Raises the abort flag checked by every tween in the sequence and hides the banner at once.
    /// </summary>
    private void StopQuestProgressAnimation()
    {
        ObjectiveList.AbortQuestProgress = true;
        ObjectiveList.ProgressGroup.SetActive(false);
    }

    /// <summary>
    /// Moves the title offscreen, then builds or refreshes one gem group per quest in the kingdom.
    /// Each group's completed count starts at 0 for the active quest or a quest with Status &gt; 0,
    /// or at -1 otherwise, plus one for each objective whose progress is above 1. For example,
    /// Status 1 with progress [2, 2, 1] gives 2, and Status 0 with progress [2, 0, 0] gives 0.
    /// </summary>
    private void InitializeQuestProgressElements()
    {
        Vector3 progressPos = ObjectiveList.ProgressGroupTitle.transform.localPosition;
        progressPos.y = ObjectiveList.QuestProgressOffscreenY;
        ObjectiveList.ProgressGroupTitle.transform.localPosition = progressPos;

        int curQuestCompletedCount = 0;
        int currentQuestId = GWGameState.Inst.UserData.CurrentQuestId;
        List<QuestData> currentKingdomQuests = GWGameState.Inst.QuestDataMgr.GetKingdomQuests(Quest.KingdomId);
        GWUserData userData = GWGameState.Inst.UserData;

        // A class event quest shows only its own gem group, so the list is replaced by just that
        // quest.
        if (InitData != null && InitData.ClassEventQuest)
        {
            currentKingdomQuests = new List<QuestData>(1);
            QuestData tQuest = GWGameState.Inst.QuestDataMgr.GetQuestData(currentQuestId);
            if (tQuest != null)
            {
                currentKingdomQuests.Add(tQuest);
            }
        }

        // Refresh path: all groups are reset, then the groups for quests with a count of 0 or more
        // are marked complete. Slots beyond the quest list, such as the trailing separator, are
        // only reset.
        if (QuestProgressInitialized) //If the object has already been initialized
        {
            if (ObjectiveList.GemGroups != null)
            {
                for (int i = 0; i < ObjectiveList.GemGroups.Length; i++)
                {
                    ObjectiveList.GemGroups[i].ResetGems();

                    if (i >= currentKingdomQuests.Count)
                    {
                        continue;
                    }
                    QuestData tQuest = currentKingdomQuests[i];
                    if (tQuest == null)
                    {
                        continue;
                    }

                    // Quests other than the current one start at -1, so a quest with no progress
                    // data stays uncounted and its group is left empty.
                    curQuestCompletedCount = currentQuestId == tQuest.Id ? 0 : -1;

                    GWProgressQuest tQuestProgressData = userData.GetQuestProgressData(tQuest.Id);
                    if (tQuestProgressData != null)
                    {
                        curQuestCompletedCount = tQuestProgressData.Status > 0 ? 0 : -1;
                        foreach (int tProgress in tQuestProgressData.Progress)
                        {
                            curQuestCompletedCount += tProgress > 1 ? 1 : 0;
                        }
                    }

                    if (curQuestCompletedCount >= 0)
                    {
                        ObjectiveList.GemGroups[i].UpdateGemsComplete(curQuestCompletedCount);
                    }
                }
            }
        }
        else //Create the progress mode
        {
            // One slot per quest plus a trailing slot for the separator.
            ObjectiveList.GemGroups = new QuestProgressGemGroup[currentKingdomQuests.Count + 1];

            //Quest gem group
            for (int i = 0; i < currentKingdomQuests.Count; i++)
            {
                QuestData tQuest = currentKingdomQuests[i];
                if (tQuest == null)
                {
                    continue;
                }

                //Determine quest progress
                int maxQuestObjectiveCount = 0;
                // Same counting rule as the refresh path above. The objective total counts only
                // objectives with Data > 0, so for Data [101, 102, 0] the group has 2 gems.
                curQuestCompletedCount = currentQuestId == tQuest.Id ? 0 : -1;

                for (int j = 0; j < tQuest.Objectives.Length; ++j)
                {
                    maxQuestObjectiveCount += tQuest.Objectives[j].Data > 0 ? 1 : 0;
                }

                GWProgressQuest tQuestProgressData = userData.GetQuestProgressData(tQuest.Id);
                if (tQuestProgressData != null)
                {
                    curQuestCompletedCount = tQuestProgressData.Status > 0 ? 0 : -1;
                    foreach (int tProgress in tQuestProgressData.Progress)
                    {
                        curQuestCompletedCount += tProgress > 1 ? 1 : 0;
                    }
                }

                //Create gems
                QuestProgressGemGroup newGroup = ObjectiveList.GemGroupSizer.gameObject.InstantiateChild<QuestProgressGemGroup>(ObjectiveList.GemGroupPrefab);
                newGroup.Init(ObjectiveList.GemGroupSizer.transform, maxQuestObjectiveCount, curQuestCompletedCount);
                ObjectiveList.GemGroups[i] = newGroup;
            }

            //Separator
            QuestProgressGemGroup groupSepartor = ObjectiveList.GemGroupSizer.gameObject.InstantiateChild<QuestProgressGemGroup>(ObjectiveList.GemGroupPrefab);
            // The separator is a gem group built with -1 gems and int.MinValue completed.
            groupSepartor.Init(ObjectiveList.GemGroupSizer.transform, -1, int.MinValue);
            ObjectiveList.GemGroups[currentKingdomQuests.Count] = groupSepartor;

            ObjectiveList.GemGroupSizer.ForceRefresh();

            // From now on, later showings take the refresh path and reuse these instances.
            QuestProgressInitialized = true;
        }
    }

    /// <summary>
    /// Do the actual gem animations
    /// </summary>
    IEnumerator AnimateProgressGems(float delay = 0.3f)
    {
        // Animates the groups in order, waiting for each group to finish before starting the next.
        // An abort stops the group that is playing and ends the loop.
        yield return new WaitForSeconds(delay);

        foreach (QuestProgressGemGroup gemGroup in ObjectiveList.GemGroups)
        {
            if (ObjectiveList.AbortQuestProgress)
            {
                yield break;
            }

            gemGroup.AnimateGroup(this.ObjectiveList.GemAnimationTime, this.ObjectiveList.GemAnimationDelay);
            while (gemGroup.IsAnimationPlaying())
            {
                if (ObjectiveList.AbortQuestProgress)
                {
                    gemGroup.StopAnimation();
                    yield break;
                }
                yield return null;
            }
        }
    }

    /// <summary>
    /// Puts the portrait back at its start position before the slide-in, so a second roar starts
    /// from offscreen.
    /// </summary>
    void UpdateMonsterRoarElements()
    {
        Vector3 position = MonsterRoar.MonsterPortrait.transform.localPosition;
        position.x = MonsterRoar.PortraitStart;
        MonsterRoar.MonsterPortrait.transform.localPosition = position;

        MonsterRoar.RoarText.TextId(Quest.Objectives[CurrentObjectiveIndex].ActionMsg);
        UpdateRoarPortrait(MonsterRoar.MonsterPortrait, MonsterRoar.PortraitScalar);
    }

    /// <summary>
    /// Fills the boss name from the objective's troop and the speech from the objective's action
    /// message.
    /// </summary>
    void UpdateBossRoarElements()
    {
        GWTroopData data = GWTroopDataMgr.Inst.GetTroopData(Quest.Objectives[this.CurrentObjectiveIndex].PortraitMsg);
        BossRoar.NameText.TextId(data.Name);
        BossRoar.SpeechText.TextId(Quest.Objectives[this.CurrentObjectiveIndex].ActionMsg);
        UpdateRoarPortrait(BossRoar.BossPortrait, BossRoar.PortraitScalar);
    }

    /// <summary>
    /// Started on GWMaster, so the load is owned by that component and not by this menu.
    /// </summary>
    void UpdateRoarPortrait(UITexture portrait, float scalar)
    {
        GWMaster.Inst.StartCoroutine(UpdateRoarPortraitAsync(portrait, scalar));
    }

    /// <summary>
    /// Builds the portrait path from the troop's FileBase prefix. For example, "Troop_Boss_X"
    /// becomes "X_Boss" under Boss/, "Troop_Quest_Y" becomes "Y_Char" under Conversation/, and any
    /// other name is used unchanged under Troops/.
    /// </summary>
    IEnumerator UpdateRoarPortraitAsync(UITexture portrait, float scalar)
    {
        GWTroopData data = GWTroopDataMgr.Inst.GetTroopData(Quest.Objectives[this.CurrentObjectiveIndex].PortraitMsg);
        string imageName = data.FileBase;
        string imagePath = string.Format("Graphics/{0}/", GWAssetManager.ASSETS_QUALITY);

        // The literal "Troop_Boss" is 10 characters long and "Troop_Quest" is 11, which is why
        // these substring lengths are used.
        if (imageName.Substring(0, 10) == "Troop_Boss")
        {
            int startIndex = "Troop_Boss_".Length;
            imageName = imageName.Substring(startIndex, imageName.Length - startIndex) + "_Boss";
            imagePath += "Boss/{0}.png";
        }
        else if (imageName.Substring(0, 11) == "Troop_Quest")
        {
            int startIndex = "Troop_Quest_".Length;
            imageName = imageName.Substring(startIndex, imageName.Length - startIndex) + "_Char";
            imagePath += "Conversation/{0}.png";    //Quest troops are rendered differently to boss and normal roars
        }
        else    //normal
        {
            imagePath += "Troops/{0}.png";
        }
        // Two-step format: the quality folder went in first, and this call fills the {0} that the
        // branch above added.
        imagePath = string.Format(imagePath, imageName);

        portrait.gameObject.SetActive(true);
        yield return portrait.SetTextureName(imagePath, imageName, false, false, default(Rect), () =>
        {
            GWTextureManager.Entry textureEntry;
            GWTextureAtlas.Entry atlasEntry;
            if (!GWTextureManager.Inst.GetTextureAndAtlasEntries(imagePath, imageName, out textureEntry, out atlasEntry))
            {
                return;
            }

            if (atlasEntry != null)
            {
                portrait.SetDimensions((int)atlasEntry.ScaledWidth, (int)atlasEntry.ScaledHeight, false);
            }
            portrait.transform.localScale = new Vector3(scalar, scalar, 1);
        });
    }

    /// <summary>
    /// Returns the GWMaster coroutine so SetObjectiveListCharacterPortrait can wait for it.
    /// </summary>
    Coroutine UpdatePortraitToKingdom(UITexture texture)
    {
        return GWMaster.Inst.StartCoroutine(UpdatePortraitToKingdomAsync(texture));
    }

    IEnumerator UpdatePortraitToKingdomAsync(UITexture texture)
    {
        // Uses the quest giver's file base when one is set, and otherwise the current kingdom's
        // file base with "_Char" appended.
        string fileBase = !string.IsNullOrEmpty(Quest.GiverFileBase) ? Quest.GiverFileBase : GWGameState.Inst.KingdomDataMgr.GetKingdomData(GWGameState.Inst.UserData.CurrentKingdomId).FileBase + "_Char";
        string imagePath = string.Format("Graphics/{0}/Conversation/{1}.png", GWAssetManager.ASSETS_QUALITY, fileBase);

        texture.gameObject.SetActive(true);
        yield return texture.SetTextureName(imagePath, fileBase, false, false, default(Rect), () =>
        {
            GWTextureManager.Entry textureEntry;
            GWTextureAtlas.Entry atlasEntry;
            if (!GWTextureManager.Inst.GetTextureAndAtlasEntries(imagePath, fileBase, out textureEntry, out atlasEntry))
            {
                return;
            }

            if (atlasEntry != null)
            {
                texture.SetDimensions((int)atlasEntry.ScaledWidth, (int)atlasEntry.ScaledHeight, false);
            }
            texture.transform.localScale = new Vector3(Dialogue.ConverserScale, Dialogue.ConverserScale, 1);
        });
    }

    /// <summary>
    /// Sets the state without a refresh. The caller must call RefreshUI afterwards.
    /// </summary>
    void SetShowState(ShowStates newShowstate)
    {
        ShowState = newShowstate;
    }

    /// <summary>
    /// Stops the progress banner first so it cannot overlap the roar, then preloads the objective's
    /// textures before choosing the roar type.
    /// </summary>
    public void InitiateRoar()
    {
        StopQuestProgressAnimation();
        GWGameState.Inst.StartCoroutine(LoadAssets(() => ShowRoar()));
        
    }

    /// <summary>
    /// Boss and quest troops, recognised by their FileBase prefixes as in UpdateRoarPortraitAsync,
    /// use the boss roar layout. Every other troop uses the monster roar.
    /// </summary>
    private void ShowRoar()
    {
        var troopData = GWTroopDataMgr.Inst.GetTroopData(Quest.Objectives[this.CurrentObjectiveIndex].PortraitMsg);
        string fileName = troopData.FileBase;
        if ((fileName.Substring(0, 10) == "Troop_Boss") ||
            (fileName.Substring(0, 11) == "Troop_Quest"))
        {
            //boss or quest mode
            InitiateBossRoar();
        }
        else
        {
            //Normal
            InitiateMonsterRoar();
        }
    }

    /// <summary>
    /// Shows the boss roar, plays the troop sound, shakes both the menu and the kingdom backdrop
    /// for the portrait animation time, and schedules the battle after BossRoar.Duration, which
    /// defaults to 2 seconds.
    /// </summary>
    public void InitiateBossRoar()
    {
        ShowState = ShowStates.BossRoar;
        RefreshUI();

        AnimateBossRoarIn();

        // The troop sound plays 0.2 seconds after the roar starts.
        StartCoroutine(GWMaster.CallAfterDelay(PlayTroopSelectSound, 0.2f));

        ScreenShake(ShakeAmount.Small, BossRoar.PortraitAnimationTime);
        GWMenuSuperSystem.Inst.KingdomBackdrop.ScreenShake(ShakeAmount.Small, BossRoar.PortraitAnimationTime);

        // Started on GWGameState so it keeps running if this menu deactivates. SkipConversation
        // and CloseMenu stop it through that component.
        SkipRoarDelay = GWGameState.Inst.StartCoroutine(LaunchBattleAfterDelay(BossRoar.Duration));
        
    }

    /// <summary>
    /// Same flow as the boss roar, except that the settings menu is also disabled. LaunchBattle
    /// enables it again after the intro menu has been pushed.
    /// </summary>
    public void InitiateMonsterRoar()
    {
        GWMenuSystem.DisableSettingsMenu = true;
        ToggleSettingsButton(false);

        ShowState = ShowStates.MonsterRoar;
        RefreshUI();

        // The slide is deferred to the end of the frame, after RefreshUI has activated the monster
        // group in this frame.
        HelperFunctions.DoActionAtEndOfFrame(SlideMonsterRoarIn);

        StartCoroutine(GWMaster.CallAfterDelay(PlayTroopSelectSound, 0.2f));

        ScreenShake(ShakeAmount.Small, MonsterRoar.TimeToSlowdownPoint);
        GWMenuSuperSystem.Inst.KingdomBackdrop.ScreenShake(ShakeAmount.Small, MonsterRoar.TimeToSlowdownPoint);

        SkipRoarDelay = GWGameState.Inst.StartCoroutine(LaunchBattleAfterDelay(MonsterRoar.Duration));
    }

    /// <summary>
    /// Plays the selection sound of the current objective's troop.
    /// </summary>
    public void PlayTroopSelectSound()
    {
        var troopData = GWTroopDataMgr.Inst.GetTroopData(Quest.Objectives[this.CurrentObjectiveIndex].PortraitMsg);
        SoundManager.Inst.PlayByPath("Sounds/Troops/" + troopData.SoundSelection);
    }

    /// <summary>
    /// Clears SkipRoarDelay after starting the battle, so that later skip or back presses no longer
    /// treat the roar as pending.
    /// </summary>
    public IEnumerator LaunchBattleAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        GWGameState.Inst.StartCoroutine(LaunchBattle());
        SkipRoarDelay = null;
    }
    /// <summary>
    /// Locks input, shows the objective list behind the battle, registers the battle for BattleID
    /// with the team level from GetTeamLevels(0), and waits for the puzzle intro menu to be pushed.
    /// After that, the settings menu and input are enabled again.
    /// </summary>
    public IEnumerator LaunchBattle()
    {
        BattleStarted = true;
        bool isClassEventQuest = InitData != null && InitData.ClassEventQuest;
        ShowState = ShowStates.ObjectiveList;
        RefreshUI();
        KingdomData kingdomData = GWGameState.Inst.KingdomDataMgr.GetKingdomData(GWGameState.Inst.UserData.CurrentKingdomId);
        // BattleID must still hold the current objective's Data, as set by SetQuestID.
        KingdomBattle tBattle = kingdomData.GetBattle(BattleID);
        GWGameState.Inst.SetCurrentBattle(tBattle, GWGameState.BattleModes.Quest, GetTeamLevels(0));

        //Do the battle
        yield return GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu(PuzzleIntroPrefab, null, false, false, new PuzzleIntroMenu.InitData(PuzzleIntroMenu.Modes.Battle, isClassEventQuest));
        PuzzleIntroMenu puzzleIntro = MenuSystem.GetTopMenu() as PuzzleIntroMenu;

        GWMenuSystem.DisableSettingsMenu = false;
        BattleStarted = false;
    }

    /// <summary>
    /// Prefers the first AI troop level computed for the battle's troops at the given difficulty.
    /// Otherwise it uses half the player level, rounded down, plus the difficulty. For example,
    /// player level 31 at difficulty 0 gives 15. With no user data, the default 15 is used. The
    /// result is clamped to between 1 and the ascension troop level cap.
    /// </summary>
    int GetTeamLevels(int difficulty)
    {
        if (GWGameState.Inst.KingdomDataMgr != null && GWGameState.Inst.UserData != null)
        {
            KingdomData tKingdom = GWGameState.Inst.KingdomDataMgr.GetKingdomData(GWGameState.Inst.UserData.CurrentKingdomId);
            if (tKingdom != null)
            {
                KingdomBattle tBattle = tKingdom.GetBattle(this.BattleID);
                if (tBattle != null)
                {
                    List<int> targetLevels = Hero.GetAIQuestTroopLevels(tBattle.TroopIds, difficulty);
                    if (targetLevels != null && targetLevels.Count > 0)
                    {
                        return targetLevels[0];
                    }
                }
            }
        }
        // UserData.Level / 2 is already integer division, so FloorToInt does not change the
        // result.
        int level = (GWGameState.Inst.UserData != null ? Mathf.FloorToInt(GWGameState.Inst.UserData.Level / 2) : DEFAULT_LEVEL_FOR_DIFFICULTY) + difficulty;
        return Mathf.Clamp(level, 1, GWGameState.Inst.EconomyModel.TroopMaxLevel_WithAscension);
    }

    /// <summary>
    /// Runs on GWGameState because FadeAndDeactivate turns off this menu's GameObject, which would
    /// stop any coroutine owned by this component.
    /// </summary>
    public void InitiateTutorialBattleLaunch()
    {
        GWGameState.Inst.StartCoroutine(LaunchTutorialBattle());
    }

    /// <summary>
    /// Starts a tutorial battle directly through the start-battle loader instead of the puzzle
    /// intro. It fades the menu out, configures and runs the loader, sets the attacking team, sends
    /// a mission-started event, preloads card textures and, for the second tutorial battle, extra
    /// asset bundles, and then launches the puzzle battle.
    /// </summary>
    public IEnumerator LaunchTutorialBattle()
    {
        // Blocks a second launch, for example from a double tap, while one is already running.
        if (BattleStarted)
        {
            yield break;
        }
        BattleStarted = true;
        GWGameState.Inst.BattleKingdomId = 3031;

        // Runs on this menu. The fade-out ends by deactivating the menu's GameObject.
        StartCoroutine(FadeAndDeactivate());

        KingdomData pKingdomData = GWGameState.Inst.KingdomDataMgr.GetKingdomData(GWGameState.Inst.UserData.CurrentKingdomId);

        KingdomBattle tBattle = pKingdomData.GetBattle(this.BattleID);
        GWGameState.Inst.SetCurrentBattle(tBattle, GWGameState.BattleModes.Quest, GetTeamLevels(0));

        //Do the battle
        yield return StartCoroutine(GWMenuSuperSystem.Inst.LaunchLoadingPopup());
        LoadingPopup loadingPopup = GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu() as LoadingPopup;
        // The loader is filled with a free, non-defending quest battle in the current kingdom with
        // tutorial flag 1. The comment below notes which team it uses.
        GWStartBattleLoader startBattle = GWLoaderMgr.Inst.GetLoader(typeof(GWStartBattleLoader)) as GWStartBattleLoader;
        startBattle.BattleData = new BattleData();
        startBattle.BattleData.Cost = 0;
        startBattle.Defending = false;
        startBattle.KingdomId = GWGameState.Inst.UserData.CurrentKingdomId;
        startBattle.Tutorial = 1;
        startBattle.CollectionData = new CollectionData[0];
        startBattle.IsPvP = false;
        startBattle.IsConquest = false;
        startBattle.IsQuest = true;
        startBattle.IsArena = false;
        startBattle.OpponentName = null;
        startBattle.ArenaTroops = null;
        startBattle.VaultBattleIndex = -1;
        //Tutorial battle uses the team from GWUserData, ie the current team
        yield return startBattle.Load();

        bool isSecondTutorialBattle = GWGameState.Inst.UserData.IsSecondTutorialBattle();
        // The second tutorial battle attacks with team slot 1, and every other tutorial battle
        // uses slot 0.
        int teamIndex = isSecondTutorialBattle ? 1 : 0;
        Team attackingTeam = GWGameState.Inst.UserData.Teams[teamIndex];   //Use custom team index depending on battle
        GWGameState.Inst.SetAttackingTeam(attackingTeam);

        string[] sTroopNames;
        string[] sOpponentTroopNames;
        HelperFunctions.RecordTroopNames(attackingTeam.Troops, out sTroopNames);
        HelperFunctions.RecordTroopNames(tBattle.TroopIds, out sOpponentTroopNames);

        // prepare a missionResultParams node with battle settings in it
        Port.GenericObject missionResultParams = new Port.GenericObject();
        missionResultParams.Set("missionType", "QUEST");
        // The mission id takes the last two digits of the battle id. For example, battle id 1207
        // gives the kingdom reference name followed by "_7".
        missionResultParams.Set("missionID", pKingdomData.ReferenceName + "_" + tBattle.Id % 100);
        missionResultParams.Set("missionName", tBattle.Name);
        missionResultParams.Set("kingdomName", pKingdomData.ReferenceName);
        missionResultParams.Set("opponentID", "none");
        // The event carries four troop names per side, read from indices 0 to 3 of each recorded
        // array.
        missionResultParams.Set("troop1Name", sTroopNames[0]);
        missionResultParams.Set("troop2Name", sTroopNames[1]);
        missionResultParams.Set("troop3Name", sTroopNames[2]);
        missionResultParams.Set("troop4Name", sTroopNames[3]);
        missionResultParams.Set("opponentTroop1Name", sOpponentTroopNames[0]);
        missionResultParams.Set("opponentTroop2Name", sOpponentTroopNames[1]);
        missionResultParams.Set("opponentTroop3Name", sOpponentTroopNames[2]);
        missionResultParams.Set("opponentTroop4Name", sOpponentTroopNames[3]);
        missionResultParams.Set("opponentWeapon", "none");
        missionResultParams.Set("opponentClass", "none");
        missionResultParams.Set("isTutorial", true);

        missionResultParams.Set("difficulty", 0);
        missionResultParams.Set("className", "none");
        missionResultParams.Set("guildName", "none");
        missionResultParams.Set("soulForgeLevel", 0);

        Port.GoWUtilities.SendEvent("missionStarted", missionResultParams);

        // Collects the hero's spell card and the card textures for both teams, then preloads them
        // all before the battle starts.
        List<string> toLoadFileBases = new List<string>();

        Weapon heroWeapon = GWGameState.Inst.WorldData.GetWeapon(attackingTeam.GetWeapon());
        if (heroWeapon != null)
        {
            Spell tHeroSpell = GWGameState.Inst.WorldData.GetSpell(heroWeapon.SpellId);
            if (tHeroSpell != null)
            {
                toLoadFileBases.Add(HelperFunctions.GetSpellCardTextureFilePath(tHeroSpell.Id.ToString()));
            }
        }
        for (int i = 0; i < attackingTeam.Troops.Length; i++)
        {
            var tTroop = GWTroopDataMgr.Inst.GetTroopData(attackingTeam.Troops[i].GetValueOrDefault());
            if (tTroop != null)
            {
                toLoadFileBases.Add(HelperFunctions.GetTroopCardTextureFilePath(tTroop.FileBase));
            }
        }
        for (int i = 0; i < tBattle.TroopIds.Length; i++)
        {
            var tTroop = GWTroopDataMgr.Inst.GetTroopData(tBattle.TroopIds[i]);
            if (tTroop != null)
            {
                toLoadFileBases.Add(HelperFunctions.GetTroopCardTextureFilePath(tTroop.FileBase));
            }
        }

        yield return GWTextureManager.Inst.PreloadTextures(toLoadFileBases, true);
        // The second tutorial battle also loads asset bundles in advance: one AI troop, eight male
        // and eight female bundles named M1 to M8 and F1 to F8, one hero backdrop per initial
        // avatar kingdom, and two armour bundles.
        if (isSecondTutorialBattle)
        {
            List<string> assetBundles = new List<string>();
            // AI troop
            assetBundles.Add("Troop_K24_01.unity3d");
            // 8 male and 8 female troops
            for (int i = 0; i < 2; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    assetBundles.Add(string.Format("{0}{1}.unity3d", i == 0 ? "M" : "F", j + 1));
                }
            }
            // Falls back to the backup kingdom list when no initial avatar kingdoms are set.
            int[] initialAvatarKingdomIds = GWGameState.Inst.Features.InitialAvatarKingdomIds ?? InitialCharacterCreationMenu.BACKUP_AVATAR_KINGDOMS;
            for (int i = 0; i < initialAvatarKingdomIds.Length; i++)
            {
                KingdomData kd = KingdomDataMgr.Inst.GetKingdomData(initialAvatarKingdomIds[i]);
                if (kd != null)
                {
                    assetBundles.Add(string.Format("HeroBackdrop_{0}.unity3d", kd.FileBase));
                }
            }
            
            // damaged armour pieces for showcase troop
            assetBundles.Add("Armour1.unity3d");
            assetBundles.Add("Armour2.unity3d");
            // Not awaited, so the bundles keep loading while the battle launches.
            GWAssetManager.Inst.LoadAssetBundles(assetBundles.ToArray(), true);
        }

        // The battle token and gem weightings come from the loader's result, which requires the
        // Load call above to have succeeded.
        yield return  GWMenuSuperSystem.Inst.LaunchPuzzleBattle(startBattle.LoadResult.result.BattleToken, startBattle.LoadResult.result.GemWeightings, loadingPopup);

        // Cleared only after the battle launch returns, so input stays locked for the whole
        // launch.
        BattleStarted = false;

    }

    /// <summary>
    /// Fades the tutorial group out over 0.5 seconds, waits half a second and deactivates the menu.
    /// It then queues a fade back to full alpha with a 0.25 second delay, so the group is visible
    /// again the next time the menu is shown.
    /// </summary>
    IEnumerator FadeAndDeactivate()
    {
        iTween.FadeTo(TutorialDialogue.Group, iTween.Hash("alpha", 0.0f, "time", 0.5f, "easetype", iTween.EaseType.linear));
        yield return HelperFunctions.WaitHalfSecond;
        // Deactivating the GameObject stops this coroutine at its next yield, but the statement
        // below still runs because no yield comes before it.
        this.gameObject.SetActive(false);
        iTween.FadeTo(TutorialDialogue.Group, iTween.Hash("alpha", 1.0f, "time", 0.5f, "easetype", iTween.EaseType.linear, "delay", 0.25f));

    }

    /// <summary>
    /// Handler for advancing a conversation. It locks input first and stops any converser slide, so
    /// the step-out animation starts from a settled portrait.
    /// </summary>
    public void GoToNextConversationStep()
    {
        InputTimer = BlockInputTime;
        // A slide left running would keep moving the portrait while the next step repositions it.
        if (this.animateConverserCoroutine != null)
        {
            this.StopCoroutine(this.animateConverserCoroutine);
            this.animateConverserCoroutine = null;
        }

        StartCoroutine(GoToNextConversationStepASync());
    }

    /// <summary>
    /// Clears the selection so nothing can be pressed during the transition, animates the current
    /// step out, then advances. A cutscene step fades its two message groups, and a dialogue step
    /// slides the converser out if its action asks for it and fades its text.
    /// </summary>
    private IEnumerator GoToNextConversationStepASync()
    {
        SelectedElement = null;
        if (this.IsCutscene)
        {
            yield return StartCoroutine(FadeOutCutsceneParts());
        }
        else
        {
            yield return StartCoroutine(AnimateConversationStepOut());
            yield return StartCoroutine(FadeOutDialogueParts());
        }

        // For example, with NumSteps 3, moving from step 2 to step 3 finishes the conversation. A
        // completed quest then goes to EndQuest, and otherwise the state falls through to the
        // objective list or to TutorialDialogue.
        ConversationStep++;
        //Advance through stuff

        if (ConversationStep > CurrentConversation.NumSteps - 1)
        {
            if (QuestComplete)
            {
                StartCoroutine(EndQuest());
                yield break;
            }
            SetShowStateFromCurrentConversation();
        }
        else
        {
            SetShowStateFromCurrentConversation();
        }
        RefreshUI();
        ShowStepBeginAnimations();
    }

    /// <summary>
    /// Reports the quest completion with the quest id taken from the current kingdom's assigned
    /// quest, nesting the reward currencies under a name built from that id. When no quests remain
    /// in the kingdom, it posts a special chat message with the player and kingdom names.
    /// </summary>
    public void SubmitEvent(GWCompleteQuestLoader.Data pData)
    {
        Port.GenericObject eventParams = new Port.GenericObject();

        int curKingdom = GWGameState.Inst.UserData.CurrentKingdomId;
        int questID = GWGameState.Inst.UserData.GetKingdomQuestId(curKingdom);
        KingdomData kingdom = GWGameState.Inst.KingdomDataMgr.GetKingdomData(curKingdom);

        eventParams.Set("questID", questID);
        eventParams.Set("kingdomName", kingdom.ReferenceName);

        // notify Facebook Stories that Current Quest is complete
        GWFacebook.MakeFBPostAvailable_CurrentQuestComplete();

        {
            Reward reward = pData.result.RewardData;

            List<Port.GenericObject> virtualCurrencies = Port.DeltaDNA.BuildRewardCurrenciesData(reward);

            // The reward is wrapped as a name and a products object that holds the virtual
            // currency list.
            eventParams.Set("reward", new Port.GenericObject(new object[] { "rewardName", ("REWARD_QUEST_" + questID), "rewardProducts", new Port.GenericObject(new object[] { "virtualCurrencies", virtualCurrencies }) }));
        }

        Port.GoWUtilities.SendEvent("questCompleted", eventParams);

        // A count of zero or less triggers the kingdom-finished chat message.
        int kingdom_quests_left = GWGameState.Inst.UserData.CountQuestsNotDoneInKingdom(curKingdom);
        if (kingdom_quests_left <= 0)
        {
            Chat.SendMessage("[CHAT_COMPLETED_QUESTS]", NewChat.ChatType.All, new string[] { GWGameState.Inst.UserData.Name, kingdom.Name }, NewChat.MessageType.Special);
        }
    }

    /// <summary>
    /// Finishes the quest once: it blanks the UI, sends the completion request if SetQuestID did
    /// not already send one, waits for the request, reports it, opens the results menu and fades
    /// this panel out. At the end it clears the setup and submission flags so the next OnEnter
    /// starts clean.
    /// </summary>
    public IEnumerator EndQuest()
    {
        // if the coroutine was already started, don't do anything
        if (this.endQuestRunning)
        {
            yield break;
        }

        // prevent EndQuest() from getting executed multiple times
        this.endQuestRunning = true;

        // Hide the UI elements
        ShowState = ShowStates.Blank;
        RefreshUI();
        if (!this.submittedQuestComplete)
        {
            // Wrapped in a loading screen, so the player sees progress while the request is in
            // flight.
            this.SubmitQuestCompleteRequest = GWMenuSuperSystem.Inst.DoWithLoadingScreen(GWCompleteQuestLoader.DoRequest(this.Quest.Id));
        }

        if (this.SubmitQuestCompleteRequest != null)
        {
            yield return SubmitQuestCompleteRequest;
        }

        // Reads the result from the loader singleton, which relies on the request above having
        // finished.
        GWCompleteQuestLoader.Data completeQuestData = GWCompleteQuestLoader.Inst.LoadResult;
        this.SubmitEvent(completeQuestData);

        // Quest 9012 raises the saved animation speed to the first configured speed above 1 and
        // never lowers it. For example, speeds [1, 1.5, 2] give 1.5, so a saved speed of 1 becomes
        // 1.5 and a saved speed of 2 stays 2.
        if (Quest.Id == 9012)
        {
            int fastestSpeedIndex = Array.FindIndex(GWGameState.Inst.Features.Animation_Speeds, (float el) => el > 1);
            if (fastestSpeedIndex >= 0)
            {
                GWLocalSave.AnimationSpeed = Mathf.Max(GWLocalSave.AnimationSpeed, GWGameState.Inst.Features.Animation_Speeds[fastestSpeedIndex]);
            }
        }

        GWMenuSuperSystem.Inst.LaunchResultsMenu(false);
        HelperFunctions.FadePanel(this.Panel, this.Panel.alpha, 0.0f, 0.3f);
        if (ObjectiveList != null)
        {
            ObjectiveList.ProgressAlreadyShown = false;
        }
        // Cleared so the next activation runs the full OnEnter setup.
        hasInitializedQuestMenu = false;
        submittedQuestComplete = false;
        SubmitQuestCompleteRequest = null;

    }

    /// <summary>
    /// Restarts the conversation from step 0. Because CurrentConversation returns the end
    /// conversation once QuestComplete holds, this plays the end conversation when the quest is
    /// complete.
    /// </summary>
    public void ShowEndConversation()
    {
        ToggleSettingsButton(false);

        StopQuestProgressAnimation();
        ConversationStep = 0;
        SelectedElement = null;
        SetShowStateFromCurrentConversation();
        RefreshUI();
        ShowStepBeginAnimations();
    }

    /// <summary>
    /// Resets the parts of the state being entered before animating them in, so leftover alpha or
    /// tweens from the previous step do not show.
    /// </summary>
    IEnumerator AnimateNextConversationStepIn()
    {
        if (IsCutscene)
        {
            ResetCutsceneParts();
            yield return StartCoroutine(AnimateCutsceneStep());
        }
        else
        {
            ResetDialogueParts();
            yield return StartCoroutine(AnimateDialogueStepIn());
        }
    }

    IEnumerator AnimateConversationStepOut()
    {
        yield return StartCoroutine(AnimateDialogueStepOut());
    }

    /// <summary>
    /// Slides the tutorial portrait in, waits for the slide, animates the text, and then selects
    /// the button that UpdateTutorialDialogueElements made visible.
    /// </summary>
    IEnumerator AnimateTutorialStepIn()
    {
        ResetTutorialDialogueParts();

        SlideTutorialConverserIn();
        yield return new WaitForSeconds(Dialogue.PortraitSlideTime);
        AnimateConverserTextIn(TutorialDialogue.ConverserDialogueGroup);

        yield return new WaitForSeconds(Dialogue.ConverserDialogueAnimationTime);

        // Matches the visibility rule: fight while an objective is current, reward when the index
        // is -1.
        SelectedElement = CurrentObjectiveIndex >= 0 ? TutorialDialogue.TutorialFightButton : TutorialDialogue.TutorialRewardButton;
    }

    /// <summary>
    /// Fades the cutscene texts in, then after one second highlights and selects the next button.
    /// </summary>
    IEnumerator AnimateCutsceneStep()
    {

        AnimateCutsceneIn();
        yield return HelperFunctions.WaitOneSecond;

        // Does not take over a selection that was made during the wait, unless it is the reply
        // bubble.
        if (SelectedElement == null || SelectedElement == Dialogue.SelfDialogueBubble)
        {
            ButtonHighlight ButtonHighlighter = Cutscene.NextButton.ButtonHighlight;
            if ((ButtonHighlighter != null))
            {
                ButtonHighlighter.Active = true;
                iTween.FadeTo(ButtonHighlighter.gameObject, iTween.Hash("alpha", 1f, "time", Cutscene.FadeInTime * 2, "easetype", iTween.EaseType.linear));
            }
            SelectedElement = Cutscene.NextButton;
        }
    }

    /// <summary>
    /// Slides the portrait in only when the step action asks for it. Otherwise it snaps the
    /// portrait into place at the end of the frame. Then the converser text and the reply fade in
    /// one after the other, and the continue button is selected.
    /// </summary>
    IEnumerator AnimateDialogueStepIn()
    {
        //Converser
        if (DoConverserPortraitAnimationIn())
        {
            yield return new WaitForSeconds(Dialogue.PortraitSlideTime);
        }
        else    //Skip straight to position
        {
            // Without a slide, the portrait still has to be placed at ConverserIn, because an
            // earlier step may have slid it out.
            HelperFunctions.DoActionAtEndOfFrame(() =>
            {
                Vector3 converserPortraitPosition = Dialogue.ConverserPortrait.transform.localPosition;
                converserPortraitPosition.x = Dialogue.ConverserIn;
                Dialogue.ConverserPortrait.transform.localPosition = converserPortraitPosition;
            });
        }

        //Self
        AnimateConverserTextIn(Dialogue.ConverserDialogueGroup);
        yield return new WaitForSeconds(Dialogue.ConverserDialogueAnimationTime);

        AnimateSelfTextIn();
        yield return new WaitForSeconds(Dialogue.SelfDialogueGroupAnimationTime);

        // Keeps any selection made while the animation was playing.
        if (SelectedElement == null)
        {
            SelectedElement = Dialogue.ContinueButton;
        }
    }

    /// <summary>
    /// Waits an extra frame after the slide so the portrait is fully offscreen before the text
    /// fades out.
    /// </summary>
    IEnumerator AnimateDialogueStepOut()
    {
        //Converser
        if (DoConverserPortraitAnimationOut())
        {
            yield return new WaitForSeconds(Dialogue.PortraitSlideTime);
            yield return HelperFunctions.waitForEndOfFrame;
        }
    }

    /// <summary>
    /// Slides in when the step action contains "In", checked with ContainsCaseInsenitive. For
    /// example, an action of "InOut" slides in at the start of the step and out at its end, and an
    /// empty action does neither.
    /// </summary>
    bool DoConverserPortraitAnimationIn()
    {
        // A missing conversation or an empty action becomes an empty string, so the contains check
        // returns false instead of failing.
        string type = CurrentConversation != null && !string.IsNullOrEmpty(CurrentConversation.StepActions[ConversationStep]) ? CurrentConversation.StepActions[ConversationStep] : string.Empty;
        if (type.ContainsCaseInsenitive("In"))
        {
            SlideConverserIn(Dialogue.ConverserPortrait);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Slides out when the step action contains "Out". See the matching check on slide-in above.
    /// </summary>
    bool DoConverserPortraitAnimationOut()
    {
        string type = CurrentConversation != null && !string.IsNullOrEmpty(CurrentConversation.StepActions[ConversationStep]) ? CurrentConversation.StepActions[ConversationStep] : string.Empty;
        if (type.ContainsCaseInsenitive("Out"))
        {
            SlideConverserOut(Dialogue.ConverserPortrait);
            return true;
        }
        return false;
    }

    void SlideTutorialConverserIn()
    {
        SlideConverserIn(TutorialDialogue.ConverserPortrait);
    }

    /// <summary>
    /// Adds the slide time to the input lock. After refreshing anchors, it places the portrait at
    /// ConverserOut and tweens it to ConverserIn, storing the tween so GoToNextConversationStep can
    /// stop it.
    /// </summary>
    void SlideConverserIn(UITexture converserPortrait)
    {
        // Deferred to the end of the frame, after the refreshed layout has been applied.
        HelperFunctions.DoActionAtEndOfFrame(()=>
        {
            InputTimer += Dialogue.PortraitSlideTime;

            // Anchors are refreshed before the position is read and written, so the anchor layout
            // does not override the start position afterwards.
            converserPortrait.UpdateAnchors();
            Vector3 converserPortraitPosition = converserPortrait.transform.localPosition;
            converserPortraitPosition.x = Dialogue.ConverserOut;
            converserPortrait.transform.localPosition = converserPortraitPosition;

            converserPortraitPosition.x = Dialogue.ConverserIn;
            // The completion callback clears the field, so a non-null field means the slide is
            // still running.
            animateConverserCoroutine = converserPortrait.cachedTransform.MoveToTransform(converserPortraitPosition, Dialogue.PortraitSlideTime, -1f, iTween.EaseType.easeInCubic, this, null, () => {
                animateConverserCoroutine = null; //Coroutine is done!
            });
        });
    }

    /// <summary>
    /// Reverse of SlideConverserIn, started immediately rather than at the end of the frame.
    /// </summary>
    void SlideConverserOut(UITexture converserPortrait)
    {
        InputTimer += Dialogue.PortraitSlideTime;

        Vector3 position = converserPortrait.transform.localPosition;
        position.x = Dialogue.ConverserIn;
        converserPortrait.transform.localPosition = position;
        position.x = Dialogue.ConverserOut;
        animateConverserCoroutine = converserPortrait.cachedTransform.MoveToTransform(position, Dialogue.PortraitSlideTime, -1f, iTween.EaseType.easeInCubic, this, null, () => {
            animateConverserCoroutine = null; //Coroutine is done!
        });
    }

    /// <summary>
    /// Two moves are started at once on the same transform: a linear move to the slowdown point,
    /// and a second leg to PortraitEnd that is staggered by TimeToSlowdownPoint. Both are stored so
    /// a skip can stop them.
    /// </summary>
    void SlideMonsterRoarIn()
    {
        Vector3 position = MonsterRoar.MonsterPortrait.transform.localPosition;
        position.x = MonsterRoar.PortraitStart;
        MonsterRoar.MonsterPortrait.transform.localPosition = position;

        position.x = MonsterRoar.PortraitSlowdownPoint;
        monsterRoarCoroutines[0] = MonsterRoar.MonsterPortrait.cachedTransform.MoveToTransform(position, MonsterRoar.TimeToSlowdownPoint, -1, iTween.EaseType.linear, this, null, () => {
            monsterRoarCoroutines[0] = null; //Coroutine is done!
        });

        position.x = MonsterRoar.PortraitEnd;
        // This leg takes TimeToSlowdownPoint where the first leg takes -1, so it follows the
        // first.
        monsterRoarCoroutines[1] = MonsterRoar.MonsterPortrait.cachedTransform.MoveToTransform(position, MonsterRoar.TimeToEnd, MonsterRoar.TimeToSlowdownPoint, iTween.EaseType.linear, this, null, () => {
            monsterRoarCoroutines[1] = null; //Coroutine is done!
        });
    }

    /// <summary>
    /// Stops any running cutscene fades and hides both message groups. This runs in OnEnter and
    /// before each cutscene step.
    /// </summary>
    void ResetCutsceneParts()
    {
        for (int i = 0; i < cutsceneAnimationCoroutines.Length; i++)
        {
            if (cutsceneAnimationCoroutines[i] != null)
            {
                this.StopCoroutine(this.cutsceneAnimationCoroutines[i]);
                this.cutsceneAnimationCoroutines[i] = null;
            }
        }

        Cutscene.TopMessageGroup.alpha = 0.0f;
        Cutscene.BottomMessageGroup.alpha = 0.0f;
    }

    /// <summary>
    /// Stops any running dialogue fades, clears the selection and hides the converser and reply
    /// groups. This runs in OnEnter and before each dialogue step.
    /// </summary>
    void ResetDialogueParts()
    {
        for (int i = 0; i < dialogCoroutines.Length; i++)
        {
            if (dialogCoroutines[i] != null)
            {
                this.StopCoroutine(this.dialogCoroutines[i]);
                this.dialogCoroutines[i] = null;
            }
        }

        // Clearing the selection here lets AnimateDialogueStepIn select the continue button
        // afterwards.
        SelectedElement = null;
        Dialogue.ResponseGroup.alpha = 0.0f;
        Dialogue.ConverserDialogueGroup.alpha = 0.0f;
    }

    void ResetTutorialDialogueParts()
    {
        TutorialDialogue.ConverserDialogueGroup.alpha = 0.0f;
    }

    /// <summary>
    /// Sets the alpha of the sprite and label on the object and on every object below it, recursing
    /// depth-first.
    /// </summary>
    void SetAlphaOfAllChildren(GameObject parent, float alpha)
    {
        UISprite parentSprite = parent.GetComponent<UISprite>();
        if (parentSprite != null)
        {
            parentSprite.alpha = alpha;
        }
        UILabel parentLabel = parent.GetComponent<UILabel>();
        if (parentLabel != null)
        {
            parentLabel.alpha = alpha;
        }

        for (int i = 0; i < parent.transform.childCount; ++i)
        {
            GameObject child = parent.transform.GetChild(i).gameObject;
            SetAlphaOfAllChildren(child, alpha);
        }
    }

    /// <summary>
    /// Fades both message groups over the same duration and waits only for the top one, since both
    /// end together. The default duration is 0.2 seconds.
    /// </summary>
    IEnumerator FadeOutCutsceneParts(float duration = 0.2f)
    {
        cutsceneAnimationCoroutines[0] = HelperFunctions.FadeWidget(this.Cutscene.TopMessageGroup, this.Cutscene.TopMessageGroup.alpha, 0.0f, duration, -1f, null, () =>
        {
            cutsceneAnimationCoroutines[0] = null;
        }, this);
        cutsceneAnimationCoroutines[1] = HelperFunctions.FadeWidget(this.Cutscene.BottomMessageGroup, this.Cutscene.BottomMessageGroup.alpha, 0.0f, duration, -1f, null, () =>
        {
            cutsceneAnimationCoroutines[1] = null;
        }, this);
        // Waits on the stored coroutine. If the callback has already cleared the slot, this yields
        // a null and waits one frame.
        yield return cutsceneAnimationCoroutines[0];
    }

    /// <summary>
    /// Extends the input lock by the fade duration, so input cannot arrive before the text has
    /// gone.
    /// </summary>
    IEnumerator FadeOutDialogueParts(float duration = 0.2f)
    {
        // For example, after GoToNextConversationStep sets the timer to 0.3, this default fade
        // extends it by 0.2 seconds.
        InputTimer += duration;
        this.dialogCoroutines[0] = HelperFunctions.FadeWidget(this.Dialogue.ConverserDialogueGroup, this.Dialogue.ConverserDialogueGroup.alpha, 0.0f, duration, -1, null, () =>
        {
            this.dialogCoroutines[0] = null;
        }, this);
        this.dialogCoroutines[1] = HelperFunctions.FadeWidget(this.Dialogue.ResponseGroup, this.Dialogue.ResponseGroup.alpha, 0.0f, duration, -1, null, () =>
        {
            this.dialogCoroutines[1] = null;
        }, this);
        // Both fades share one duration, so waiting on the first one is enough.
        yield return this.dialogCoroutines[0];
    }

    /// <summary>
    /// Moves the group from the start Y to the end Y while fading it to full alpha over the same
    /// time. These tweens are not stored, so the Reset methods cannot stop them.
    /// </summary>
    void AnimateConverserTextIn(UIWidget dialogueGroup)
    {
        Vector3 position = dialogueGroup.transform.localPosition;
        position.y = Dialogue.ConverserDialogueStartY;
        dialogueGroup.transform.localPosition = position;

        position.y = Dialogue.ConverserDialogueEndY;

        dialogueGroup.cachedTransform.MoveToTransform(position, Dialogue.ConverserDialogueAnimationTime, -1f, iTween.EaseType.linear, this);
        HelperFunctions.FadeWidget(dialogueGroup, dialogueGroup.alpha, 1.0f, Dialogue.ConverserDialogueAnimationTime, -1, null, null, this);
    }

    /// <summary>
    /// Fades the reply group in, staggered by SelfDialogueBubbleAnimationTime, and stores the fade
    /// in slot 1 so ResetDialogueParts can stop it.
    /// </summary>
    void AnimateSelfTextIn()
    {
        this.dialogCoroutines[1] = HelperFunctions.FadeWidget(Dialogue.ResponseGroup, Dialogue.ResponseGroup.alpha, 1.0f, Dialogue.SelfDialogueGroupAnimationTime, Dialogue.SelfDialogueBubbleAnimationTime, null, () =>
        {
            this.dialogCoroutines[1] = null;
        }, this);
    }

    /// <summary>
    /// Switches the next button highlight on and fades the two message groups in. The bottom group
    /// gets FadeInTime + 0.1 where the top gets -1, so it fades in after the top one. For example,
    /// FadeInTime 0.5 staggers it by 0.6 seconds.
    /// </summary>
    void AnimateCutsceneIn()
    {
        if (Cutscene.NextButton.ButtonHighlight != null)
        {
            Cutscene.NextButton.ButtonHighlight.Active = true;
        }

        this.cutsceneAnimationCoroutines[0] = HelperFunctions.FadeWidget(Cutscene.TopMessageGroup, Cutscene.TopMessageGroup.alpha, 1.0f, Cutscene.FadeInTime, -1f, null, () =>
        {
            cutsceneAnimationCoroutines[0] = null;
        }, this);
        this.cutsceneAnimationCoroutines[1] = HelperFunctions.FadeWidget(Cutscene.BottomMessageGroup, Cutscene.BottomMessageGroup.alpha, 1.0f, Cutscene.FadeInTime, Cutscene.FadeInTime + 0.1f, null, () =>
        {
            cutsceneAnimationCoroutines[1] = null;
        }, this);
    }

    /// <summary>
    /// Moves the portrait from PortraitStart to PortraitEnd, and slides the name and speech groups
    /// from their start X to 0 with their own delays. The three tweens fill the three
    /// bossRoarCoroutines slots that SkipConversation stops.
    /// </summary>
    void AnimateBossRoarIn()
    {
        BossRoar.BossPortrait.transform.localPosition = BossRoar.PortraitStart;
        BossRoar.BossPortrait.alpha = 1.0f;
        bossRoarCoroutines[0] = BossRoar.BossPortrait.cachedTransform.MoveToTransform(BossRoar.PortraitEnd, BossRoar.PortraitAnimationTime, -1f, iTween.EaseType.linear, this, null, () => {
            bossRoarCoroutines[0] = null; //Coroutine is done!
        });

        Vector3 position = BossRoar.NameGroup.transform.localPosition;
        position.x = BossRoar.NameStartX;
        BossRoar.NameGroup.transform.localPosition = position;

        // X of 0 is where the name and speech groups rest, and the roar-out moves them on from
        // there.
        position.x = 0f;
        bossRoarCoroutines[1] = BossRoar.NameGroup.transform.MoveToTransform(position, BossRoar.NameAnimationTime, BossRoar.NameAnimationDelay, iTween.EaseType.easeInBack, this, null, () => {
            bossRoarCoroutines[1] = null; //Coroutine is done!
        });

        position = BossRoar.SpeechGroup.transform.localPosition;
        position.x = BossRoar.SpeechStartX;
        BossRoar.SpeechGroup.transform.localPosition = position;

        position.x = 0f;
        bossRoarCoroutines[2] = BossRoar.SpeechGroup.transform.MoveToTransform(position, BossRoar.SpeechAnimationTime, BossRoar.SpeechAnimationDelay, iTween.EaseType.easeInBack, this, null, () => {
            bossRoarCoroutines[2] = null; //Coroutine is done!
        });
    }

    /// <summary>
    /// Fades the boss portrait and moves the name and speech groups from 0 to twice their start X,
    /// reusing the same three coroutine slots.
    /// </summary>
    void AnimateBossRoarOut()
    {
        bossRoarCoroutines[0] = HelperFunctions.FadeWidget(BossRoar.BossPortrait, BossRoar.BossPortrait.alpha, 0f, 0.3f, -1f, null, () => {
            bossRoarCoroutines[0] = null; //Coroutine is done!
        }, this);

        Vector3 position = BossRoar.NameGroup.transform.localPosition;
        position.x = 0f;
        BossRoar.NameGroup.transform.localPosition = position;
        // Twice the start X is the exit position.
        position.x = BossRoar.NameStartX * 2f;
        bossRoarCoroutines[1] = BossRoar.NameGroup.transform.MoveToTransform(position, BossRoar.NameAnimationTime, -1f, iTween.EaseType.easeInBack, this, null, () => {
            bossRoarCoroutines[1] = null; //Coroutine is done!
        });

        position = BossRoar.SpeechGroup.transform.localPosition;
        position.x = 0f;
        BossRoar.SpeechGroup.transform.localPosition = position;
        position.x = BossRoar.SpeechStartX * 2f;
        bossRoarCoroutines[2] = BossRoar.SpeechGroup.transform.MoveToTransform(position, BossRoar.SpeechAnimationTime, -1f, iTween.EaseType.linear, this, null, () => {
            bossRoarCoroutines[2] = null; //Coroutine is done!
        });
    }

    public void OpenSettingsMenu()
    {
        GWMenuSuperSystem.Inst.TryLaunchSettingsMenu(true, SettingsMenu.TabType.General);
    }

    /// <summary>
    /// The button shows only when show is true and the player is in the battle tutorial or on quest
    /// 9000 or 9001. Any other call hides it.
    /// </summary>
    private void ToggleSettingsButton(bool show)
    {
        // Reads Quest.Id, so a quest must be set before this is called.
        SettingsButton.gameObject.SetActive(show && (GWGameState.Inst.UserData.IsBattleTutorial() || Quest.Id == 9000 || Quest.Id == 9001));
    }

    /// <summary>
    /// Menu data for opening this menu on a given quest. ClassEventQuest limits the progress gems
    /// to this quest and is passed on to the puzzle intro.
    /// </summary>
    public class QuestInitData : GWMenuData
    {
        public int QuestID;
        public bool ClassEventQuest;

        public QuestInitData(int id, bool classEventQuest = false)
        {
            QuestID = id;
            ClassEventQuest = classEventQuest;
        }
    }

    /// <summary>
    /// The integer values double as indices into ShowGroups, so their order must match the order in
    /// which Init adds the groups.
    /// </summary>
    private enum ShowStates : int
    {
        CutScene = 0,
        Dialogue = 1,
        ObjectiveList = 2,
        MonsterRoar = 3,
        BossRoar = 4,
        TutorialDialogue = 5,
        Blank = 6,
    }

    /// <summary>
    /// Inspector references for the cutscene group. FadeInTime sets how long the message groups
    /// take to fade in and the delay before the bottom group starts.
    /// </summary>
    [Serializable]
    public class CutsceneElements
    {
        public GameObject Group;

        public UILabel Narration;
        public UILabel ActionText;
        public GWButton NextButton;
        public UITexture KingdomEmblem;

        public UIWidget TopMessageGroup;
        public UIWidget BottomMessageGroup;

        public float FadeInTime;
    }

    /// <summary>
    /// Inspector references and timings for the dialogue group. ConverserOut and ConverserIn are
    /// the portrait's X positions off and on screen, and ConverserScale also scales the tutorial
    /// and quest giver portraits.
    /// </summary>
    [Serializable]
    public class DialogueElements
    {
        public GameObject Group;

        public UITexture ConverserPortrait;
        public float ConverserScale = 1.0f;
        public float ConverserOut;
        public float ConverserIn;
        public float PortraitSlideTime;

        public UIWidget ConverserDialogueGroup;
        public float ConverserDialogueStartY;
        public float ConverserDialogueEndY;
        public float ConverserDialogueAnimationTime;
        public UILabel ConverserName;
        public UILabel ConverserDialogue;

        public UIWidget ResponseGroup;
        public UILabel SelfDialogue;
        public UIWidget SelfDialogueBubble;
        public GWButton ContinueButton;
        public float SelfDialogueStartX;
        public float SelfDialogueEndX;
        public float SelfDialogueGroupAnimationTime;
        public float SelfDialogueBubbleStartX;
        public float SelfDialogueBubbleEndX;
        public float SelfDialogueBubbleAnimationTime;
    }

    /// <summary>
    /// Inspector references for the objective list and the progress banner. GemGroups is filled at
    /// run time by InitializeQuestProgressElements.
    /// </summary>
    [Serializable]
    public class ObjectiveListElements
    {
        public GameObject Group;

        public UILabel Description;
        public UITexture GiverPortrait;
        public GWButton FightButton;
        public GWButton RewardButton;
        public UILabel RewardDescription;
        public List<QuestObjectiveEntry> QuestObjectives = new List<QuestObjectiveEntry>();

        public GameObject ProgressGroup;
        public GameObject ProgressGroupTitle;
        public float QuestProgressOnscreeY;
        public float QuestProgressOffscreenY;
        public GWSizer GemGroupSizer;
        public QuestProgressGemGroup GemGroupPrefab;
        public float QuestProgressAnimationTime = 1f;
        public float GemAnimationTime = 0.2f;
        public float GemAnimationDelay = 0.1f;

        /// <summary>
        /// Cached sizer scale. Zero means it has not been read yet.
        /// </summary>
        private Vector3 _GemSizerScale = Vector3.zero;

        public bool ProgressAlreadyShown = false;
        public bool AbortQuestProgress = false;
        public QuestProgressGemGroup[] GemGroups { get; set; }
        /// <summary>
        /// Caches the sizer's scale the first time it is read, so later showings can restore it
        /// after the hide step shrinks it. This relies on the first read happening before any
        /// shrink.
        /// </summary>
        public Vector3 GemGroupSizerScale
        {
            get
            {
                if (_GemSizerScale == Vector3.zero)
                {
                    _GemSizerScale = GemGroupSizer.transform.localScale;
                }
                return _GemSizerScale;
            }
        }
    }


    /// <summary>
    /// Inspector positions and timings for the monster roar. The portrait slides from PortraitStart
    /// to PortraitSlowdownPoint, then on to PortraitEnd, and the battle starts after Duration
    /// seconds.
    /// </summary>
    [Serializable]
    public class MonsterRoarElements
    {
        public GameObject Group;

        public UITexture MonsterPortrait;
        public float PortraitScalar = 1.0f;
        public UISprite RoarBackground;
        public UILabel RoarText;

        public float PortraitStart;
        public float TimeToSlowdownPoint;
        public float PortraitSlowdownPoint;
        public float TimeToEnd;
        public float PortraitEnd;
        public float Duration = 2f;
    }

    /// <summary>
    /// Inspector positions and timings for the boss roar. NameStartX and SpeechStartX are the
    /// offscreen start positions of the name and speech groups, and the battle starts after
    /// Duration seconds.
    /// </summary>
    [Serializable]
    public class BossRoarElements
    {
        public GameObject Group;

        public UITexture BossPortrait;
        public float PortraitScalar = 1.0f;
        public float PortraitAnimationTime;
        public Vector3 PortraitStart;
        public Vector3 PortraitEnd;

        public GameObject NameGroup;
        public UILabel NameText;
        public float NameStartX;
        public float NameAnimationTime;
        public float NameAnimationDelay;

        public GameObject SpeechGroup;
        public UILabel SpeechText;
        public float SpeechStartX;
        public float SpeechAnimationTime;
        public float SpeechAnimationDelay;

        public float Duration = 2f;
    }

    /// <summary>
    /// Inspector references for the tutorial dialogue, which has one speaker line and either a
    /// fight or a reward button.
    /// </summary>
    [Serializable]
    public class TutorialDialogueElements
    {
        public GameObject Group;

        public UIWidget ConverserDialogueGroup;
        public UITexture ConverserPortrait;
        public UILabel ConverserDialogue;

        public GWButton TutorialFightButton;
        public GWButton TutorialRewardButton;
    }
    /// <summary>
    /// The blank state has only a root group. Showing it hides every other group.
    /// </summary>
    [Serializable]
    public class BlankElements
    {
        public GameObject Group;
    }
}
