/*
 * Holds the puzzle battle menu's board state, effect prefabs, tuning constants and match-pattern
 * tables, and brings a battle up. InitBoard runs the setup in a fixed order: it hooks settings and
 * controller events, marks the game as in battle, optionally seeds the RNG, builds UI and grid,
 * sets up players, AI and bonuses (except in treasure mode), picks a backdrop, creates the
 * cast-spell effect and shows the displays for the current mode. It then starts a coroutine on
 * GWGameState that spawns the gems and selects a starting gem, and returns that coroutine so
 * callers can wait on it. OnDestroy removes the handlers InitBoard added and forces the time scale
 * back to normal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class PuzzleUI : GWMenu
{
	public bool[][] m_bGridExists;
	public bool EarlyGameGemBias;

	/// <summary>
	/// Hidden from the inspector, so these can't be set in the editor UI; several are null-checked
	/// before use in the effect code (for example ExplodeGemsPrefab and EffectTroopDeathPrefab), so
	/// a missing prefab just skips its effect.
	/// </summary>
	[HideInInspector] public ParticleEffect EffectNewTurnPrefab;
	[HideInInspector] public ParticleEffect EffectExtraTurnPrefab;
	[HideInInspector] public ParticleEffect EffectManaSurgePrefab;
	[HideInInspector] public ParticleEffect EffectMeleeAttackPrefab;
	[HideInInspector] public ParticleEffect EffectAIGemSelectionPrefab;
	[HideInInspector] public ParticleEffect EffectBuffStatsPrefab;
	[HideInInspector] public ParticleEffect EffectPickupSoulPrefab;
	[HideInInspector] public ParticleEffect EffectPickupKeyPrefab;
	[HideInInspector] public ParticleEffect EffectPickupMapPrefab;
	[HideInInspector] public ParticleEffect EffectPickupGold4Prefab;
	[HideInInspector] public ParticleEffect EffectPickupGold5Prefab;
	[HideInInspector] public ParticleEffect EffectAIMatchPrefab;

	[HideInInspector] public ParticleEffect EffectTroopDeathPrefab;
	/// <summary>
	/// Used in place of EffectTroopDeathPrefab for treasure gnome deaths, but only when it is set.
	/// </summary>
	[HideInInspector] public ParticleEffect EffectTroopGnomeDeathPrefab;

	[HideInInspector] public ParticleEffect EffectCastSpell;
	[HideInInspector] public ParticleEffect EffectCharm;
	[HideInInspector] public ParticleEffect GemIdleEffectDoomskull;

	[HideInInspector] public ParticleEffect GemMatchRedPrefab;
	[HideInInspector] public ParticleEffect GemMatchYellowPrefab;
	[HideInInspector] public ParticleEffect GemMatchPurplePrefab;
	[HideInInspector] public ParticleEffect GemMatchGreenPrefab;
	[HideInInspector] public ParticleEffect GemMatchBluePrefab;
	[HideInInspector] public ParticleEffect GemMatchBrownPrefab;
	[HideInInspector] public ParticleEffect GemMatchSkullPrefab;
	[HideInInspector] public ParticleEffect GemMatchDoomSkullPrefab;
	[HideInInspector] public ParticleEffect GemMatchBlockPrefab;
	[HideInInspector] public ParticleEffect ExplodeGemsPrefab;
	/// <summary>
	/// Spawned on all eight cells of a row by ShowExplodeRow with staggered delays, centre cells
	/// first and the ends last.
	/// </summary>
	[HideInInspector] public ParticleEffect ExplodeGemRowPrefab;

	[HideInInspector] public ParticleEffect ManaFillRedPrefab;
	[HideInInspector] public ParticleEffect ManaFillYellowPrefab;
	[HideInInspector] public ParticleEffect ManaFillPurplePrefab;
	[HideInInspector] public ParticleEffect ManaFillGreenPrefab;
	[HideInInspector] public ParticleEffect ManaFillBluePrefab;
	[HideInInspector] public ParticleEffect ManaFillBrownPrefab;
	[HideInInspector] public ParticleEffect ManaBonusPrefab;

	[HideInInspector] public ParticleEffect LootExtraTurnPrefab;
	[HideInInspector] public ParticleEffect LootTraitstonePickupPrefab;
	/// <summary>
	/// Only spawned in treasure mode, by ShowEventPointGainedEffect at the effect's position.
	/// </summary>
	[HideInInspector] public ParticleEffect LootEventPointPickupPrefab;

	[HideInInspector] public ParticleEffect LootCoinBronzePrefab;
	[HideInInspector] public ParticleEffect LootCoinSilverPrefab;
	[HideInInspector] public ParticleEffect LootCoinGoldPrefab;
	[HideInInspector] public ParticleEffect LootBagPrefab;
	[HideInInspector] public ParticleEffect LootWoodenChestPrefab;
	[HideInInspector] public ParticleEffect LootGreenChestPrefab;
	[HideInInspector] public ParticleEffect LootRedChestPrefab;
	[HideInInspector] public ParticleEffect LootVaultPrefab;

	[HideInInspector] public ParticleEffect LootEndCoinBronzePrefab;
	[HideInInspector] public ParticleEffect LootEndCoinSilverPrefab;
	[HideInInspector] public ParticleEffect LootEndCoinGoldPrefab;
	[HideInInspector] public ParticleEffect LootEndBagPrefab;
	[HideInInspector] public ParticleEffect LootEndWoodenChestPrefab;
	[HideInInspector] public ParticleEffect LootEndGreenChestPrefab;
	[HideInInspector] public ParticleEffect LootEndRedChestPrefab;
	[HideInInspector] public ParticleEffect LootEndVaultPrefab;

	[HideInInspector] public ParticleEffect LootTurnUpPrefab;
	[HideInInspector] public ParticleEffect LootTurnDownPrefab;
	[HideInInspector] public ParticleEffect LootTurnNothingPrefab;

	private EventData currentProgressEvent;
	/// <summary>
	/// Filled in treasure mode by InitBoard with the positive DataInt values of the progress
	/// event's "map_turns" rewards; starts empty in every mode.
	/// </summary>
	private List<int> lootMovesGainEventPoints;

	private Action OnGemMatchMade;

	private const int EARLY_GAME_GEM_BIAS_TURN_DURATION = 4;
	/// <summary>
	/// Depth passed to ParticleEffect.Create for board effects such as explosions and troop deaths.
	/// </summary>
	public const int PARTICLE_EFFECT_DEPTH = 150;
	/// <summary>
	/// Also reused by ShowExplodeRow as the delay for the second-outermost pair of cells in a row
	/// explosion.
	/// </summary>
	public const float GEM_MOVE_DURATION = 0.2f;

	/// <summary>
	/// Both equal GRID_SIZE; Update scans the board with GRID_SIZE on both axes, so changing only
	/// GridWidth or GridHeight would not change that scan.
	/// </summary>
	public const int GridWidth = 8;
	public const int GridHeight = 8;
	// The board is square; the cursor wrap-around in the controller code uses this one size.
	public const int GRID_SIZE = 8;
	public const int MaxTroops = 4;
	public const int FirstTutorialSeed = 6173;
	public const int SecondTutorialSeed = 7254;
	public const int ThirdTutorialSeed = 1;
	public const int LootTurnRuneCount = 15;

	/// <summary>
	/// A null entry is an empty cell; Update treats a null cell whose grid exists as a gap, which
	/// leads to DropGems once the board is idle.
	/// </summary>
	public PuzzleGem[][] Gems;
	/// <summary>
	/// Default parent for CreateGameObject and the parent of explosion and event-point particle
	/// effects.
	/// </summary>
	public UIPanel PlayArea;
	/// <summary>
	/// Default parent for CreateEffect when no parent is given.
	/// </summary>
	public UIPanel PlayAreaEffects;
	public PuzzleGem GemPrefab;
	public Vector2 GridDimensions;
	public float TroopYOffset;
	public GameObject PlayAreaBlocker;
	public GameObject TroopAreaBlocker;
	public GameObject[] GemAreaBlockers;

	public TroopInfoMenu TroopInfoMenuPrefab;
	public GameObject GemExplosionFX;
	public GameObject SCMLEffectPrefab;
	public GameObject DamageEffectPrefab;
	public GameObject TroopAttackEffectPrefab;
	public GameObject CastSpellEffectPrefab;
	public GameObject PickupEffectPrefab;
	public GameObject ManaEffectPrefab;
	public GameObject TraitEffectPrefab;
	/// <summary>
	/// Public, but InitBoard replaces it with a fresh instance made from CastSpellEffectPrefab, so
	/// any value set beforehand is discarded.
	/// </summary>
	public CastSpellEffect CastSpellEffect;
	public GameObject Callouts;
	/// <summary>
	/// Pulses between scale 1 and 1.2 while any of player 0's troops can cast on the player's turn,
	/// and is reset to scale 1 otherwise.
	/// </summary>
	public GameObject CardCallout;
	public GameObject TreasureGroup;
	public TreasureLootEffect TreasureLootEffectPrefab;
	public GameObject PuzzleResourceDisplay;
	public GameObject LootResourceDisplay;
	public GameObject SettingsMenuButton;
	public GameObject ChatMenuButton;
	public CheatPanelBoard CheatPanelBoard;
	public CheatButtonsPuzzle CheatButtonsPuzzle;
	public CheatButtonsTreasure CheatButtonsTreasure;
	public UIPanel PuzzleUIPanel;
	public SetKingdomBackdrop KingdomBackdropSetter;
	public GameObject SaltyBetDisplay;
	public UILabel Player0Name;
	public UILabel Player0Level;
	public UISprite Player0Platform;
	public UILabel Player1Name;
	public UILabel Player1Level;
	public UISprite Player1Platform;
	public UILabel CountdownTimer;
	public UILabel[] CodeDisplay;

	/// <summary>
	/// Set only in PvP and Arena battles; null in every other mode.
	/// </summary>
	private GWUserData OtherUserData;

	/// <summary>
	/// HandleGemSelection toggles this gem's Shake flag; InitialiseBoard sets it once the gems have
	/// spawned.
	/// </summary>
	private PuzzleGem SelectedGem;
	private Point SelectedGemGrid;
	private bool SwappingGems;
	private int m_nCascades;

	/// <summary>
	/// When set and the idle board has no matches and no gaps, Update clears it, clears
	/// m_bFirstTurn and ends the turn.
	/// </summary>
	private bool m_bStartedMove;
	private bool m_bStartTurnRunning;
	protected bool LockToSuggestedMatch;
	/// <summary>
	/// Raised by Update whenever a gem is destroyed, converted, or a gap is found, and consumed
	/// only when nothing is moving, casting or animating.
	/// </summary>
	private bool CheckBoardMatches;

	/// <summary>
	/// Only the outer array of two is allocated here; both inner arrays start null.
	/// </summary>
	public int[][] m_nManaBonus = new int[2][];

	public GemStateChecks GemStateCheckData = new GemStateChecks();

	public PuzzlePlayer[] Players;

	public UIModes UIMode = UIModes.PlayArea;

	public float LootEndTimeBetweenEachGemGroup = 0.6f;
	public float LootEndTimeBetweenEachReward = 0.02f;
	[HideInInspector] public GemColor GemStormColor = GemColor.None;

	/// <summary>
	/// Stays at -1 until the spawn step in Update sets it to 0 and calls StartTurn; hints only show
	/// while it is 0.
	/// </summary>
	private int m_nPlayerTurn = -1;
	/// <summary>
	/// While true, Update drives the start-of-battle sequence; it is cleared at the end of the
	/// first completed move.
	/// </summary>
	private bool m_bFirstTurn = true;
	private Vector3 m_pShowCriticalHitAt = Vector3.zero;
	private Vector3 m_pShowManaSurgeAt = Vector3.zero;
	private Vector3 m_pShowExtraTurnAt = Vector3.zero;
	private Vector3 m_pTreasureHuntExtraTurnAt = Vector3.zero;
	public GameObject PuzzleContainer;
	public PuzzleStormEffect PuzzleStormController;
	public ParticleEffect PotionsActivatedEffect;
	public Transform PotionsActivatedEffectParent;
	private int m_nPlayerDead = -1;
	private int m_nTurnNumber;
	private bool m_bGameStarted;
	private bool m_bOpponentCannotTakeTurn;
	/// <summary>
	/// Update subtracts the frame time while it is positive, so it can end slightly below zero
	/// rather than exactly at zero.
	/// </summary>
	private float m_nEffectsPlayingTimer;
	private int m_nCastingSpell;
	private bool m_bSpellCasting;
	private bool m_bDisableMana;
	private bool m_bExtraTurn;
	private bool m_bCanShowHint;
	private bool m_b5ofAKindGained;
	private bool m_bGameOver;
	private Vector3 m_pDamageOrigin = Vector3.zero;
	private List<Vector3>[] m_pManaOrigin = new List<Vector3>[]
	{
		new List<Vector3>(), new List<Vector3>(), new List<Vector3>(), new List<Vector3>(), new List<Vector3>(), new List<Vector3>()
	};
	/// <summary>
	/// A hint pulse is shown once more than 5 seconds have passed since this time; OnStopHintPulse
	/// resets it to the current time.
	/// </summary>
	private float m_nLastActiveTime;
	private bool m_bDoneHeroicEffort;
	private bool m_bShowingSuggestedMatch;
	private bool m_bTreasureGameExtraTurnAwarded;
	/// <summary>
	/// In treasure mode InitBoard overwrites this with the economy's loot turns plus any map bonus,
	/// for example 8 turns plus a bonus of 2 gives 10.
	/// </summary>
	private int m_nLootTimer = 8;
	private int m_nStopGemSound;
	private MatchData m_pMatchToShow;
	private PuzzleTroop m_pTroopToAttack;
	/// <summary>
	/// A value below 1 means no tutorial is showing; every tutorial launch checks this first, so at
	/// most one is started per pass.
	/// </summary>
	private int m_nShowingTutorial;
	private PuzzleTroop m_pTroopCollectedMana;

	private List<PuzzleSpell.TargetData> SelectableGems;

	private bool BounceGemSoundPlaying;

	private int m_nLootTurnCount;
	private int m_nLootTurnTotal;
	private int m_nLootRunesGained;

	//AI stuff
	public AIIntelligence m_nAISmartness = AIIntelligence.Smart;
	private bool m_bStupidAI;
	private bool m_bStopAICascade;
	private int aiIndex = 0;
	public UILabel aiLabel;
	private float m_adaptiveAIFactor = 0.5f;
	private bool m_comboBreakerOn = true;

	// This is used to track multipliers per player
	private int[] m_luckTracker = new int[2];

	private int m_nTurnsInARow;

	// Battle Trait spawning effects
	private bool m_bBattleTraitsPlayed;
	private bool m_bStartBattleTraitsPlaying;
	/// <summary>
	/// The Played flags make each start-of-battle step run once; the Playing flags hold back the
	/// next step until its coroutine clears them, giving the order special effects, then traits,
	/// then spawn effects.
	/// </summary>
	private bool m_bSpecialEffectsPlayed;
	private bool m_bSpecialEffectsPlaying;
	private long BattleStartTime;
	private bool m_bSpawnEffectsPlayed;
	private float m_fStartBattleTraitDelay;

	private Dictionary<string, List<PuzzleTrait>> Traits = new Dictionary<string, List<PuzzleTrait>>();
	/// <summary>
	/// PlaySound ignores a name already in this list, so a sound requested several times before the
	/// end of the frame plays once.
	/// </summary>
	private List<string> SoundsToPlayList = new List<string>();
	private Dictionary<string, float> TraitActivationTimes = new Dictionary<string, float>();
	/// <summary>
	/// Non-null while a batch is pending; it runs on GWGameState, so the batch doesn't depend on
	/// this menu's own GameObject staying active.
	/// </summary>
	private Coroutine PlaySoundsCoroutine;

	protected double timeRemainingSeconds = double.MaxValue;
	protected TimeSpan timeRemaining;

	public PuzzleSpell PuzzleSpell;
	public TreasureObjects TreasureObjects;

	private string BattleToken;

	private GemWeightDataSet GemWeightData;

	private bool SelfInitialiseBoard;

	/// <summary>
	/// Index into animationSpeedArray, which is not allocated here; it is read only when
	/// ModifyAnimationSpeed switches into the sped-up state.
	/// </summary>
	private int animationSpeed = 1;
	/// <summary>
	/// Toggled by ModifyAnimationSpeed: when CanPlayAnimations turns true the time scale is set to
	/// animationSpeedArray[animationSpeed] and this becomes true; when it turns false the scale
	/// goes back to 1 and this becomes false.
	/// </summary>
	private bool hasModifiedAnimationSpeed;
	/// <summary>
	/// While false, ModifyAnimationSpeed leaves the time scale as it is.
	/// </summary>
	private bool isTopMenu;

	public event RoundResultsOpened OnRoundResultsOpened = delegate { };

	private const float NORMAL_ANIMATION_SPEED = 1f;
	private bool blockAnimationSpeedChange;
	private float[] animationSpeedArray;

	/// <summary>
	/// ResetMatchArrays replaces both with new 19-element arrays, all false.
	/// </summary>
	private bool[] MatchTypeHorizontal;
	private bool[] MatchTypeVertical;

	/// <summary>
	/// Set to one troop's quick-cast button while a troop tutorial is showing, and reset to None
	/// through the tutorial's ResetRestrictedQuickCast callback.
	/// </summary>
	private GameController.Buttons restrictedQuickCast = GameController.Buttons.None;

	protected List<Point> grids = new List<Point>();

	// Holds which grid positions can be touched and which cannot
	public bool[][] m_pGridData = new bool[][]
	{
		new bool[] { true, true, true, true, true, true, true, true },
		new bool[] { true, true, true, true, true, true, true, true },
		new bool[] { true, true, true, true, true, true, true, true },
		new bool[] { true, true, true, true, true, true, true, true },
		new bool[] { true, true, true, true, true, true, true, true },
		new bool[] { true, true, true, true, true, true, true, true },
		new bool[] { true, true, true, true, true, true, true, true },
		new bool[] { true, true, true, true, true, true, true, true }
	};

	// This is broken into groups to offset to the other possible match reactions, each new vector is an offset from the center
	private Point[][] lookupArray_match3 = new Point[][]
	{
		new Point[] { new Point(-1,0), new Point(-2,0) },	// Left
		new Point[] { new Point(-1,0), new Point(1,0) },	// Centre
		new Point[] { new Point(1,0), new Point(2,0) },		// Right
		new Point[] { new Point(0,-1), new Point(0,-2) },	// Up
		new Point[] { new Point(0,-1), new Point(0,1) },	// Centre
		new Point[] { new Point(0,1), new Point(0,2) },		// Down
	};

	/// <summary>
	/// Each row gives three offsets from the centre cell that, with it, make a straight run of
	/// four; rows 0–3 are horizontal and 4–7 vertical, placing the centre at each position in the
	/// run, for example {-1,0},{+1,0},{+2,0} puts it second.
	/// </summary>
	private Point[][] lookupArray_match4 = new Point[][]
	{
		new Point[] { new Point(+1,0), new Point(+2,0), new Point(+3,0) },
		new Point[] { new Point(-1,0), new Point(+1,0), new Point(+2,0) },
		new Point[] { new Point(-2,0), new Point(-1,0), new Point(+1,0) },
		new Point[] { new Point(-3,0), new Point(-2,0), new Point(-1,0) },

		new Point[] { new Point(0,+1), new Point(0,+2), new Point(0,+3) },
		new Point[] { new Point(0,-1), new Point(0,+1), new Point(0,+2) },
		new Point[] { new Point(0,-2), new Point(0,-1), new Point(0,+1) },
		new Point[] { new Point(0,-3), new Point(0,-2), new Point(0,-1) },
	};

	/// <summary>
	/// Each of the 36 rows, together with the centre cell, is three cells that one swap lines up;
	/// for example {0,-1},{1,-2}: swapping the cell at (1,-2) with (0,-2) gives a column of three,
	/// and {1,0},{3,0} fills the gap at (2,0).
	/// </summary>
	private Point[][] lookupArray_potentialMatch3 = new Point[][]
	{
		new Point[] { new Point(0,-1), new Point(1,-2) },
		new Point[] { new Point(0,-1), new Point(-1,-2) },
		new Point[] { new Point(1,-1), new Point(0,-2) },
		new Point[] { new Point(-1,-1), new Point(0,-2) },
		new Point[] { new Point(-1,-1), new Point(-1,-2) },
		new Point[] { new Point(1,-1), new Point(1,-2) },
		new Point[] { new Point(1,0), new Point(2,-1) },
		new Point[] { new Point(1,0), new Point(2,1) },
		new Point[] { new Point(1,-1), new Point(2,0) },
		new Point[] { new Point(1,1), new Point(2,0) },
		new Point[] { new Point(1,-1), new Point(2,-1) },
		new Point[] { new Point(1,1), new Point(2,1) },
		new Point[] { new Point(0,1), new Point(1,2) },
		new Point[] { new Point(0,1), new Point(-1,2) },
		new Point[] { new Point(1,1), new Point(0,2) },
		new Point[] { new Point(-1,1), new Point(0,2) },
		new Point[] { new Point(-1,1), new Point(-1,2) },
		new Point[] { new Point(1,1), new Point(1,2) },
		new Point[] { new Point(-1,0), new Point(-2,-1) },
		new Point[] { new Point(-1,0), new Point(-2,1) },
		new Point[] { new Point(-1,-1), new Point(-2,0) },
		new Point[] { new Point(-1,1), new Point(-2,0) },
		new Point[] { new Point(-1,-1), new Point(-2,-1) },
		new Point[] { new Point(-1,1), new Point(-2,1) },
		new Point[] { new Point(-1,-1), new Point(1,-1) },
		new Point[] { new Point(-1,1), new Point(1,1) },
		new Point[] { new Point(-1,-1), new Point(-1,1) },
		new Point[] { new Point(1,-1), new Point(1,1) },
		new Point[] { new Point(1,0), new Point(3,0) },
		new Point[] { new Point(2,0), new Point(3,0) },
		new Point[] { new Point(-1,0), new Point(-3,0) },
		new Point[] { new Point(-2,0), new Point(-3,0) },
		new Point[] { new Point(0,1), new Point(0,3) },
		new Point[] { new Point(0,2), new Point(0,3) },
		new Point[] { new Point(0,-1), new Point(0,-3) },
		new Point[] { new Point(0,-2), new Point(0,-3) }
	};

	/// <summary>
	/// The same idea for four cells across 32 rows; for example {1,-1},{0,-2},{0,-3}: swapping
	/// (1,-1) with (0,-1) completes a column of four through the centre.
	/// </summary>
	private Point[][] lookupArray_potentialMatch4 = new Point[][]
	{
		new Point[] { new Point(1,-1), new Point(0,-2), new Point(0,-3) },
		new Point[] { new Point(-1,-1), new Point(0,-2), new Point(0,-3) },
		new Point[] { new Point(0,-1), new Point(1,-2), new Point(0,-3) },
		new Point[] { new Point(0,-1), new Point(-1,-2), new Point(0,-3) },
		new Point[] { new Point(1,1), new Point(0,2), new Point(0,3) },
		new Point[] { new Point(-1,1), new Point(0,2), new Point(0,3) },
		new Point[] { new Point(0,1), new Point(1,2), new Point(0,3) },
		new Point[] { new Point(0,1), new Point(-1,2), new Point(0,3) },
		new Point[] { new Point(1,1), new Point(2,0), new Point(3,0) },
		new Point[] { new Point(1,-1), new Point(2,0), new Point(3,0) },
		new Point[] { new Point(1,0), new Point(2,1), new Point(3,0) },
		new Point[] { new Point(1,0), new Point(2,-1), new Point(3,0) },
		new Point[] { new Point(-1,1), new Point(-2,0), new Point(-3,0) },
		new Point[] { new Point(-1,-1), new Point(-2,0), new Point(-3,0) },
		new Point[] { new Point(-1,0), new Point(-2,1), new Point(-3,0) },
		new Point[] { new Point(-1,0), new Point(-2,-1), new Point(-3,0) },
		new Point[] { new Point(-1,0), new Point(1,1), new Point(2,0) },
		new Point[] { new Point(-1,0), new Point(1,-1), new Point(2,0) },
		new Point[] { new Point(-1,1), new Point(1,1), new Point(2,1) },
		new Point[] { new Point(-1,-1), new Point(1,-1), new Point(2,-1) },
		new Point[] { new Point(-2,0), new Point(-1,1), new Point(1,0) },
		new Point[] { new Point(-2,0), new Point(-1,-1), new Point(1,0) },
		new Point[] { new Point(-2,1), new Point(-1,1), new Point(1,1) },
		new Point[] { new Point(-2,-1), new Point(-1,-1), new Point(1,-1) },
		new Point[] { new Point(0,-1), new Point(1,1), new Point(0,2) },
		new Point[] { new Point(0,-1), new Point(-1,1), new Point(0,2) },
		new Point[] { new Point(1,-1), new Point(1,1), new Point(1,2) },
		new Point[] { new Point(-1,-1), new Point(-1,1), new Point(-1,2) },
		new Point[] { new Point(0,-2), new Point(1,-1), new Point(0,1) },
		new Point[] { new Point(0,-2), new Point(-1,-1), new Point(0,1) },
		new Point[] { new Point(1,-2), new Point(1,-1), new Point(1,1) },
		new Point[] { new Point(-1,-2), new Point(-1,-1), new Point(-1,1) }
	};

	/// <summary>
	/// Created in InitBoard only when the UseRNGoddess feature is on; otherwise it stays null.
	/// </summary>
	public RNGTest.RNGoddess RNG
	{
		get;
		private set;
	}

	public int UIDepthNormal;
	public int UIDepthForSelection;
	public int UIDepthGemNormal;

	/// <summary>
	/// Sets the board up without an outside caller only when SelfInitialiseBoard is set, using null
	/// weight data and a spawn batch of 64 rather than the default 8.
	/// </summary>
	private void Start()
	{
		if (SelfInitialiseBoard)
		{
			GWGameState.Inst.StartCoroutine(SelfInitializeAsync());
		}
	}

	/// <summary>
	/// Yielding on the Coroutine from InitBoard waits for the gems to spawn and the starting gem to
	/// be selected before animation starts.
	/// </summary>
	private System.Collections.IEnumerator SelfInitializeAsync()
	{
		yield return InitBoard(null, 64);
		StartGemAnimation();
	}

	/// <summary>
	/// Returns the board-spawning coroutine so callers can yield on it; each call adds another
	/// settings handler and another controller handler.
	/// </summary>
	public Coroutine InitBoard(GemWeightDataSet weightData, int gemSpawnBatchCount = 8)
	{
		GWLocalSave.Inst.OnSettingsChanged += OnSettingsChanged;
		GWGameState.Inst.InBattle = true;
		GemWeightData = weightData;
		// PvP and Arena need the opponent's user data; every other mode leaves it null.
		OtherUserData = (GWGameState.Inst.BattleMode == GWGameState.BattleModes.PvP || GWGameState.Inst.BattleMode == GWGameState.BattleModes.Arena) ? GWGameState.Inst.PvPUserData : null;

		if (GWGameState.Inst.Features.UseRNGoddess)
		{
			// The configured index is clamped to 0–2, so for example 5 becomes 2 and -1 becomes 0.
			RNG = new RNGTest.RNGoddess((RNGTest.RNGoddess.Algorithm)Mathf.Clamp(GWGameState.Inst.Features.RNGoddessAlgorithmIndex, 0, 2));
			// Casting the tick count to UInt32 keeps only its low 32 bits, giving a time-dependent
			// seed.
			RNG.seed((UInt32)DateTime.UtcNow.Ticks);
		}

		SetupUI();
		SetupGrid();

		// Treasure mode has no player, mana, AI or bonus setup, which is why both player objects
		// are deactivated below.
		if (!IsTreasureMode)
		{
			SetManaBonusData();
			SetupPlayers();
			SetupAdaptiveAI();
			ApplyBonuses();

			// Called once directly so the current settings apply before any change event arrives.
			OnSettingsChanged();
			SetTutorialData();
		}

		// The first matching mode wins, so a battle that is both Arena and Dungeon gets the Arena
		// backdrop.
		if (KingdomBackdropSetter != null)
		{
			if (IsTreasureMode)
			{
				KingdomBackdropSetter.Mode = SetKingdomBackdrop.SetKingdomMode.TreasureHunt;
			}
			else if (IsArenaMode)
			{
				KingdomBackdropSetter.Mode = SetKingdomBackdrop.SetKingdomMode.Arena;
			}
			else if (IsDungeon)
			{
				KingdomBackdropSetter.Mode = SetKingdomBackdrop.SetKingdomMode.Dungeon;
			}
			else if (IsVault)
			{
				KingdomBackdropSetter.Mode = SetKingdomBackdrop.SetKingdomMode.Vault;
			}
			else if (IsDelve)
			{
				KingdomBackdropSetter.Mode = SetKingdomBackdrop.SetKingdomMode.CurrentKingdom;
			}
			else if (IsLiveEvent)
			{
				LiveEventsData eventData = GWGameState.Inst.GetLiveEventDataFromId(GWGameState.Inst.LiveEventId);
				// Falls back to the current kingdom when the live event's data can't be found.
				if (eventData != null)
					KingdomBackdropSetter.Mode = SetKingdomBackdrop.GetLiveEventsBackgroundMode(eventData.Type);
				else
					KingdomBackdropSetter.Mode = SetKingdomBackdrop.SetKingdomMode.CurrentKingdom;
			}
			else if (IsSaltyBet)
			{
				KingdomBackdropSetter.Mode = SetKingdomBackdrop.SetKingdomMode.RandomKingdom;
			}
			else
			{
				KingdomBackdropSetter.Mode = SetKingdomBackdrop.SetKingdomMode.CurrentKingdom;
			}
		}

		GameObject spellEffectObj = CreateGameObject(CastSpellEffectPrefab, this.transform);
		CastSpellEffect = spellEffectObj.GetComponent<CastSpellEffect>();
		// Puts the cast-spell effect at the bottom edge of the panel in local units: half the
		// window height, negated, divided by the vertical scale; a 1240 high window at scale 1
		// gives -620, at scale 2 gives -310; the zero check avoids dividing by zero.
		float newYpos = -620f;
		if (Panel != null)
		{
			if (Panel.transform.localScale.y != 0)
			{
				newYpos = (Panel.GetWindowSize().y / 2f * -1) / Panel.transform.localScale.y;
			}
		}
		CastSpellEffect.transform.localPosition = new Vector3(0f, newYpos);



		LootResourceDisplay.SetActive(IsTreasureMode);
		PuzzleResourceDisplay.SetActive(!IsTreasureMode && !IsSaltyBet && !GWGameState.Inst.UserData.IsBattleTutorial());
		SaltyBetDisplay.SetActive(!IsTreasureMode && IsSaltyBet);
		Players[0].gameObject.SetActive(!IsTreasureMode);
		Players[1].gameObject.SetActive(!IsTreasureMode);

		currentProgressEvent = GWGameState.Inst.GetEventDataByType(EventData.Type.ProgressEvent);
		lootMovesGainEventPoints = new List<int>();
		if (IsTreasureMode)
		{
			// The player moves alone in treasure mode, so both turn indicators are hidden and the
			// turn counter shows the loot timer.
			m_bOpponentCannotTakeTurn = true;
			CurrentPlayer.TurnIndicator.gameObject.SetActive(false);
			OtherPlayer.TurnIndicator.gameObject.SetActive(false);
			m_nLootTimer = GWGameState.Inst.EconomyModel.LootTurns;
			m_nLootTurnCount = 1;
			m_nLootTurnTotal = 0;
			if (GWStartLootLoader.Inst != null)
			{
				m_nLootTimer += GWStartLootLoader.Inst.MapBonusAmount;
			}
			UILabelExtensionEx.TextId(TreasureObjects.TurnCounter, m_nLootTimer.ToString());
			UILabelExtensionEx.TextId(TreasureObjects.GainMessage, "[LOOT_GAME_TRAIT_MSG]", Economy.Loot_RuneTurns);

			if(currentProgressEvent != null && currentProgressEvent.Points != null)
			{
				EventData.RewardDisplay[] progressRewards = currentProgressEvent.Points;
				for(int i = 0; i < progressRewards.Length; i++)
				{
					// Only rewards of type "map_turns" with a positive amount are kept.
					if(progressRewards[i].Type == "map_turns")
					{
						int pointsToReceive = progressRewards[i].DataInt;
						if(pointsToReceive > 0)
						{
							lootMovesGainEventPoints.Add(pointsToReceive);
						}
					}
				}
			}
		}
		else if (IsSaltyBet)
		{
			SaltyBetMgr.LastStartTime = GWGameState.Inst.CurrentServerTime;
			// GameLength is in seconds and server time in milliseconds, so a length of 300 puts
			// the end 300000 ms after now.
			long endTimeStamp = GWGameState.Inst.CurrentServerTime + (SaltyBetMgr.GameLength * 1000L);
			DateTime endTime = TimeUtil.EpochToDateTime(endTimeStamp, true);
			GWGameState.Inst.StartCoroutine(SaltyBetUpdate(CountdownTimer, endTime, "{0}:{1}:{2}"));

			// Stays empty when there is no SaltyBetMgr instance, which hides every code label.
			string strCode = string.Empty;
			SaltyBetMgr saltyBet = SaltyBetMgr.Inst;
			if(saltyBet != null)
			{
				SaltyBetMgr.SaltyBetData player0 = saltyBet.GetDataForPlayerIndex(0);
				UILabelExtensionEx.TextId(Player0Name, player0.Name);
				UILabelExtensionEx.TextId(Player0Level, HelperFunctions.LocalizeInt(player0.Level));
				Player0Platform.spriteName = SaltyBetMgr.GetPlatformSprite(player0.Platform);

				SaltyBetMgr.SaltyBetData player1 = saltyBet.GetDataForPlayerIndex(1);
				UILabelExtensionEx.TextId(Player1Name, player1.Name);
				UILabelExtensionEx.TextId(Player1Level, HelperFunctions.LocalizeInt(player1.Level));
				Player1Platform.spriteName = SaltyBetMgr.GetPlatformSprite(player1.Platform);

				strCode = saltyBet.GetCode();
			}

			for(int i = 0; i < CodeDisplay.Length; ++i)
			{
				UILabelExtensionEx.TextId(CodeDisplay[i], strCode);
				CodeDisplay[i].gameObject.SetActive(!String.IsNullOrEmpty(strCode));
			}
		}

		else
		{
			// Prevent UI from appearing and causing distraction from the killhijack pre-battle bits.
			List<PuzzleTroop> objKillTroops = Players[1].HijackKillTroops;
			if (objKillTroops != null && objKillTroops.Count > 0)
			{
				int index = 0;
				List<PuzzleTroop> objEnemyTroops = Players[1].Troops;
				for (int i = 0; i < objKillTroops.Count; ++i)
				{
					index = objKillTroops[i].GetTroopIndex();
					if (index < objEnemyTroops.Count)
					{
						// Shifts the enemy card at the hijacked troop's index right by half the
						// screen width; StartBattlePlaySpecialEffects later slides that card onto
						// the hijacked troop's position over 0.5 seconds.
						objEnemyTroops[index].GetTroopCard().transform.localPosition += new Vector3(Screen.width / 2f, 0f);
					}
				}
			}
		}

		GameController.OnPrimaryControlMethodChanged += OnControllerEventSchemeChanged;
		// Applies the current input type at once instead of waiting for the first change event.
		OnControllerEventSchemeChanged( GameController.PrimaryController.CurrentInputType );

		return GWGameState.Inst.StartCoroutine(InitialiseBoard(gemSpawnBatchCount));
	}

	private void OnDestroy()
	{
		// Undoes the subscriptions made in InitBoard; the singletons are null-checked in case they
		// no longer exist.
		GameController.OnPrimaryControlMethodChanged -= OnControllerEventSchemeChanged;
		if (GWGameState.Inst != null)
		{
			GWGameState.Inst.InBattle = false;
		}
		if (GWLocalSave.Inst != null)
		{
			GWLocalSave.Inst.OnSettingsChanged -= OnSettingsChanged;
		}
		// Forces the time scale back to 1 so a sped-up battle does not leave the game running
		// fast.
		ModifyAnimationSpeed(true);
	}

	private System.Collections.IEnumerator InitialiseBoard(int gemSpawnBatchCount)
	{
		yield return SetupGems(true, gemSpawnBatchCount);
		// Selects the gem GetGemYX returns for (4, 3) only after every gem has spawned.
		SetSelectedGem(GetGemYX(4, 3));
	}
}
