/*
 * Holds the nested enums, delegates and data classes that PuzzleUI's board code shares: move and
 * match directions, records of the matches a move makes and their sort orders, fallback gem weight
 * tables, UI modes and salty bet stages. The one method re-applies every gem's colour after the
 * festive-gem flag is recomputed. MoveDirections values index MoveDirectionsArray, so the enum
 * order and the array order must stay aligned. MatchData sorts by Size and CompareMatchesByWeight
 * sorts by Weighting, both largest first with Random as the tie-break.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using Newtonsoft.Json.Linq;

public partial class PuzzleUI : GWMenu {
    public enum UIBehaviors
    {
        Normal,
        /// <summary>
        /// SelectCast is an alias of Normal (both 0), so the enum has only two distinct values and
        /// a switch cannot list both as separate cases.
        /// </summary>
        SelectCast = Normal,
        QuickCast
    }
    /// <summary>
    /// Static, so one setting is shared by every PuzzleUI instance.
    /// </summary>
    public static UIBehaviors UIBehavior = UIBehaviors.QuickCast;

    public class InitData : GWMenuData
    {
        public string CurrentBattleToken;
        public bool SelfInitialise;

        public InitData(string battleToken, bool selfInitialise=true)
        {
            CurrentBattleToken = battleToken;
            SelfInitialise = selfInitialise;
        }
    }

    /// <summary>
    /// Recomputes EnableFestiveGems from the user's level and the local save, then calls
    /// SetGemColor with each gem's own current colour, so gems already on the board are refreshed
    /// under the new flag. Cells where GetGemYX returns null are skipped, and the row index is
    /// passed first.
    /// </summary>
    public void UpdateGemSprites()
    {
        EnableFestiveGems = GWGameState.Inst.UserData.Level >= Economy.FestiveGames_Minimum_Level && GWLocalSave.FestiveGem;
        //Handle new toggle of festive gems.. updating all the gems we currently have
        for (int yIndex = 0; yIndex < GRID_SIZE; yIndex++)
        {
            for (int xIndex = 0; xIndex < GRID_SIZE; xIndex++)
            {
                PuzzleGem thisGem = GetGemYX(yIndex, xIndex);
                if (thisGem != null)
                {
                    thisGem.SetGemColor(thisGem.GemColor);
                }
            }
        }
    }

    #region Gems and AI settings
    public enum AIIntelligence
    {
        Dumb,
        Smart,
    }

    #endregion

    #region Match Data

    public enum MatchDirections
    {
        None,
        Horizontal,
        Vertical,
        Both
    }

    public enum MoveDirections
    {
        Up,
        Right,
        Down,
        Left,
        /// <summary>
        /// Count is not a direction: its value, 4, is the number of real directions and the length
        /// of MoveDirectionsArray, so using it as an index would throw.
        /// </summary>
        Count,
    }

    public class GemStateChecks
    {
        public bool WaitingForConversion = false;
        public bool WaitingForDestroy = false;
        public bool AreGemsMoving = false;
        public bool AreEffectsPlaying = false;
        public bool IsSpellCasting = false;
        public bool EmptySpace = false;
        public bool MatchFound = false;
    }

    /// <summary>
    /// Offsets are stored in MoveDirections order (Up, Right, Down, Left), and code reads them as
    /// MoveDirectionsArray[(int)direction].
    /// </summary>
    public static readonly Point[] MoveDirectionsArray = {new Point(0, -1), new Point(-1, 0), new Point(0, 1), new Point(1, 0)};

    public class SingleMoveMatchData
    {
        public int NumberOfMatches;
        public List<MatchData> AllMatches;

        public SingleMoveMatchData() {}

        public SingleMoveMatchData(MatchData match)
        {
            AddMatch(match);
        }

        /// <summary>
        /// Keeps the given list and count as they are; nothing checks that numMatches equals
        /// matches.Count.
        /// </summary>
        public SingleMoveMatchData(List<MatchData> matches, int numMatches)
        {
            AllMatches = matches;
            NumberOfMatches = numMatches;
        }

        /// <summary>
        /// Creates the list on first use, so the parameterless constructor is only safe to use with
        /// this method. NumberOfMatches is then kept equal to the list's count.
        /// </summary>
        public void AddMatch(MatchData match)
        {
            if (AllMatches == null)
            {
                AllMatches = new List<MatchData>();
            }

            AllMatches.Add(match);
            NumberOfMatches = AllMatches.Count;
        }

        /// <summary>
        /// Steps checkData.GridLoc one cell along the direction GetOppositeDirection returns for
        /// its move. It is true only if a stored match sits on that cell and moves in that same
        /// opposite direction. AllMatches must not be null, or the loop throws.
        /// </summary>
        public bool IsMatch(MatchData checkData)
        {
            bool result = false;

            // A copy is used so that AddPoint leaves checkData.GridLoc unchanged.
            Point checkGridLoc = new Point(checkData.GridLoc);
            checkGridLoc.AddPoint(MoveDirectionsArray[(int)GetOppositeDirection(checkData.MoveDirection)]);
            for (int matchIndex = 0; matchIndex < AllMatches.Count; matchIndex++)
            {
                if (Point.ArePointsEqual(checkGridLoc, AllMatches[matchIndex].GridLoc))
                {
                    MoveDirections oppositeCheck = GetOppositeDirection(checkData.MoveDirection);
                    result = (oppositeCheck == AllMatches[matchIndex].MoveDirection);
                    if (result)
                    {
                        break;
                    }
                }
            }
            return result;
        }
    }

    public class MatchData : System.IComparable
    {
        public MatchDirections MatchDirection;
        public MoveDirections MoveDirection;
        public int Size;
        public List<Point> Grids= new List<Point>();
        public Point GridLoc;
        public Point ToMatchGridLoc;
        public float Random;
        public float Weighting;
        public GemColor MatchColor;

        /// <summary>
        /// A null argument returns 1. A larger Size sorts first: sizes 5 and 3 give -(1) = -1, so
        /// the size-5 match comes first. Equal sizes fall back to the larger Random. A
        /// non-MatchData argument becomes null through "as" and then throws.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return 1;
            }
            MatchData compareMatch = obj as MatchData;
            int result = -Size.CompareTo(compareMatch.Size);
            if (result == 0)
            {
                result = -Random.CompareTo(compareMatch.Random);
            }
            return result;
        }

        /// <summary>
        /// Compares colour through MatchesColor and both grid locations. Size, directions and Grids
        /// are not compared.
        /// </summary>
        public bool IsSameMatch(MatchData comparableMatch)
        {
            return GemColorFunctions.MatchesColor(MatchColor, comparableMatch.MatchColor) &&
                Point.ArePointsEqual(GridLoc, comparableMatch.GridLoc) &&
                Point.ArePointsEqual(ToMatchGridLoc, comparableMatch.ToMatchGridLoc);
      }
    }

    /// <summary>
    /// Null entries sort ahead of real matches. Otherwise the higher Weighting comes first, and
    /// ties go to the higher Random.
    /// </summary>
    public class CompareMatchesByWeight : IComparer<MatchData>
    {
        public int Compare(MatchData obj1, MatchData obj2)
        {
            if (obj1 == null && obj2 == null)
            {
                return 0;
            }
            if (obj1 == null)
            {
                return -1;
            }
            if (obj2 == null)
            {
                return 1;
            }
            int result = -obj1.Weighting.CompareTo(obj2.Weighting);
            if (result == 0)
            {
                result = -obj1.Random.CompareTo(obj2.Random);
            }
            return result;
        }
    }

    /// <summary>
    /// Initial weights leave out Doomskull and give Skull 6 instead of 9. The other six colours
    /// weigh 10 in both tables.
    /// </summary>
    static GemWeightDataSet FallbackPuzzleGemWeights = new GemWeightDataSet()
    {
        GemWeightings = new Dictionary<GemColor, int>()
        {
            {GemColor.Blue, 10},
            {GemColor.Green, 10},
            {GemColor.Red, 10},
            {GemColor.Yellow, 10},
            {GemColor.Purple, 10},
            {GemColor.Brown, 10},
            {GemColor.Skull, 9},
            {GemColor.Doomskull, 1}
        },
        InitialGemWeightings = new Dictionary<GemColor, int>()
        {
            {GemColor.Blue, 10},
            {GemColor.Green, 10},
            {GemColor.Red, 10},
            {GemColor.Yellow, 10},
            {GemColor.Purple, 10},
            {GemColor.Brown, 10},
            {GemColor.Skull, 6}
        },
    };

    /// <summary>
    /// All four loot gems weigh 10 in both tables.
    /// </summary>
    static GemWeightDataSet FallbackLootGemWeights = new GemWeightDataSet()
    {
        GemWeightings = new Dictionary<GemColor, int>()
        {
            {GemColor.LootBronze, 10},
            {GemColor.LootSilver, 10},
            {GemColor.LootGold, 10},
            {GemColor.LootBag, 10}
        },
        InitialGemWeightings = new Dictionary<GemColor, int>()
        {
            {GemColor.LootBronze, 10},
            {GemColor.LootSilver, 10},
            {GemColor.LootGold, 10},
            {GemColor.LootBag, 10}
        }
    };

    #endregion

    #region Turn

    public enum UIModes
    {
        LeftPlayer = 0,
        PlayArea = 1,
        RightPlayer = 2,
        GemSelection = 3,
        AllySelection = 4,
        EnemySelection = 5
    }

    /// <summary>
    /// None is an alias of Current (0). Previous and Next are -1 and +1.
    /// </summary>
    public enum UIDirection
    {
        Previous = -1,
        Current = 0,
        None = Current,
        Next = 1
    }

    public delegate void TweenCallback();

    #endregion

    #region WaitFors

    public delegate void RoundResultsOpened();

    #endregion

    #region Salty Bet

    /// <summary>
    /// Count is 4, the number of stages listed before it.
    /// </summary>
    public enum SaltyBetTimeStages
    {
        HalfTimeRemaining,
        ThirdTimeRemaining,
        QuaterTimeRemaining,
        Finished,
        Count
    }
    #endregion
}
