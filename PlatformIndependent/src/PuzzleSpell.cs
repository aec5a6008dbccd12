using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Casts troop spells in battle. DoSpell starts a cast: it asks the board for a troop or gem
/// target when the spell needs one, and DoSteps then runs the spell's steps one after another
/// against the board and the troops, through the PuzzleUI, PuzzlePlayer and PuzzleTroop methods.
/// When the last step is done the cast is closed on the board, which then ends the move.
/// Lives on the PuzzleUI object (PuzzleUI.PuzzleSpell).
///
/// A step is chosen by the words in its Type, in the same families the AI scores them by
/// (PuzzleAI.GetSpellStepWeighting): Count/Set/Multiply/Challenge keep a counter that later steps
/// can add to their amount (UseCounterForAmount) or use as a percent chance ("Conditional");
/// Storm, Explode, Destroy/Remove, Create and Convert work on gems; the rest work on the troops
/// named by the step's Target. A step's amount is floor(Amount + SpellPowerMultiplier × the
/// caster's magic), plus the counter and the gem bonus when asked for, and its StatusModifier can
/// add to it (Add...), multiply it (Multiply...) or make the step depend on a condition (...If...).
/// </summary>
public class PuzzleSpell : MonoBehaviour
{
    /// <summary>
    /// Extra board effect shown while gems are destroyed.
    /// </summary>
    public enum SpellEffect
    {
        None,
        ExplodeRow
    }

    /// <summary>
    /// What a spell was aimed at: a troop (player and slot) or a board cell, or both. Values not
    /// set stay -1. The board also uses it as a plain cell list, sorted by fRandom, and a square
    /// of cells (pGridsToDestroy).
    /// </summary>
    public class TargetData
    {
        public int nGridX = -1;
        public int nGridY = -1;
        public int nPlayerIndex = -1;
        public int nTroopIndex = -1;
        public float fRandom;
        public List<TargetData> pGridsToDestroy;

        public TargetData()
        {
        }

        /// <summary>
        /// The cell the gem is in.
        /// </summary>
        public TargetData(PuzzleGem gem)
        {
            nGridX = gem.Grid.X;
            nGridY = gem.Grid.Y;
        }
    }

    /// <summary>
    /// Pause after each step that did something, so its effects can be seen before the next one.
    /// </summary>
    public float StepPause = 0.25f;

    /// <summary>
    /// A step's Delay is given in milliseconds.
    /// </summary>
    private const float DELAY_UNITS_PER_SECOND = 1000f;

    /// <summary>
    /// Status effects caused by spells last this many turns (as for status effects caused by
    /// traits).
    /// </summary>
    private const int STATUS_EFFECT_TURNS = 2;

    /// <summary>
    /// A gem-count condition with no number in it holds from this many gems of the colour.
    /// </summary>
    private const int DEFAULT_GEM_COUNT_CONDITION = 13;

    private const int ALL_GEMS = PuzzleUI.GRID_SIZE * PuzzleUI.GRID_SIZE;

    /// <summary>
    /// One cast, from DoSpell to its last step.
    /// </summary>
    private class Cast
    {
        public PuzzleUI Board;
        public PuzzlePlayer Player;
        public PuzzleTroop Caster;
        public Spell Spell;

        public PuzzleTroop TargetTroop;
        public Point TargetGrid;
        public GemColor TargetGemColor = GemColor.None;

        public int Counter;
        public PuzzlePlayer PreviousSide;
        public List<int> PreviousTargets;

        public PuzzlePlayer OtherPlayer { get { return Player.GetOtherPlayer(); } }
    }

    /// <summary>
    /// The cast that DoSpell opened and that is waiting for its target.
    /// </summary>
    private Cast PendingCast;

    #region Casting

    /// <summary>
    /// Opens the cast of troop's spell. A spell aimed at an enemy, an ally or a gem first needs its
    /// target: the AI's chosen move brings one, otherwise the board asks the player (or the AI) for
    /// it and hands it to DoSteps. Any other spell is aimed at its caster and starts at once.
    /// </summary>
    public void DoSpell(PuzzleUI board, PuzzlePlayer player, PuzzleTroop troop, AISpellMove spellMove)
    {
        Spell spell = troop != null ? troop.GetSpellData() : null;
        if (spell == null || spell.SpellSteps == null || spell.SpellSteps.Length == 0)
        {
            Debug.LogWarning("PuzzleSpell.DoSpell: nothing to cast for " + (troop != null ? troop.GetReferenceName() : "no troop"));
            PendingCast = null;
            FinishCast(board);
            return;
        }

        PendingCast = new Cast { Board = board, Player = player, Caster = troop, Spell = spell };

        player.m_nSpellsCast++;
        troop.TroopStats.AddToStat(PuzzleTroop.TroopStatType.SpellsCast, 1);

        if (board.CastSpellEffect != null)
        {
            board.CastSpellEffect.Init(player, troop);
        }

        string spellTarget = spell.Target ?? "None";
        bool needsTroop = IsTroopSelectionTarget(spellTarget);
        bool needsGrid = !needsTroop && IsBoardTarget(spellTarget) && UsesSelectedGem(spell);

        if (spellMove != null && (needsTroop || needsGrid))
        {
            TargetData chosen = spellMove.GetSpellTarget();
            if (IsUsableTarget(board, chosen, needsTroop, needsGrid))
            {
                DoSteps(chosen);
                return;
            }
        }

        if (needsTroop || needsGrid)
        {
            board.SelectTheSpellTarget(spellTarget, player.PlayerIndex, troop.GetTroopIndex(), GetSelectionShape(spell));
            return;
        }

        DoSteps(new TargetData { nPlayerIndex = player.PlayerIndex, nTroopIndex = troop.GetTroopIndex() });
    }

    /// <summary>
    /// Runs the steps of the cast DoSpell opened, aimed at target.
    /// </summary>
    public void DoSteps(TargetData target)
    {
        Cast cast = PendingCast;
        PendingCast = null;
        if (cast == null)
        {
            Debug.LogWarning("PuzzleSpell.DoSteps called with no spell being cast.");
            return;
        }

        ResolveCastTarget(cast, target);
        cast.Board.StartCoroutine(RunSteps(cast));
    }

    private IEnumerator RunSteps(Cast cast)
    {
        PuzzleUI board = cast.Board;

        // The caster's portrait and spell name play first (the effect starts on its next update).
        float waited = 0f;
        while (board.CastSpellEffect != null && (board.CastSpellEffect.StartEffect || board.CastSpellEffect.EffectPlaying) && waited < CastSpellEffect.EffectLifeTime)
        {
            waited += Time.deltaTime;
            yield return null;
        }

        SpellStep[] steps = cast.Spell.SpellSteps;
        for (int i = 0; i < steps.Length; i++)
        {
            if (board.IsGameOver)
            {
                break;
            }

            SpellStep step = steps[i];
            if (step == null || string.IsNullOrEmpty(step.Type))
            {
                continue;
            }

            if (step.Delay > 0)
            {
                yield return new WaitForSeconds(step.Delay / DELAY_UNITS_PER_SECOND);
            }

            object wait;
            bool acted = RunStep(cast, step, out wait);

            if (wait != null)
            {
                yield return wait;
            }
            if (acted && StepPause > 0f)
            {
                yield return new WaitForSeconds(StepPause);
            }
        }

        FinishCast(board);
    }

    /// <summary>
    /// Closes a cast on the board; once no cast is open any more, the move counts as made.
    /// </summary>
    private static void FinishCast(PuzzleUI board)
    {
        board.EndedSpellCast();
        if (!board.IsSpellCasting())
        {
            board.StartedMove();
        }
    }

    /// <summary>
    /// The troop the spell was aimed at (its side is fixed by the spell's Target, whatever the
    /// chooser wrote into the player index), and the chosen cell with its gem colour.
    /// </summary>
    private static void ResolveCastTarget(Cast cast, TargetData target)
    {
        cast.TargetTroop = cast.Caster;
        if (target == null)
        {
            return;
        }

        if (target.nTroopIndex >= 0)
        {
            string spellTarget = cast.Spell.Target ?? "None";
            PuzzlePlayer side;
            if (spellTarget == "Enemy")
            {
                side = cast.OtherPlayer;
            }
            else if (spellTarget == "Ally" || spellTarget == "AllyButNotSelf")
            {
                side = cast.Player;
            }
            else
            {
                side = target.nPlayerIndex >= 0 ? cast.Board.GetPlayer(target.nPlayerIndex) : cast.Player;
            }

            PuzzleTroop troop = side.GetTroop(target.nTroopIndex);
            if (troop != null)
            {
                cast.TargetTroop = troop;
            }
        }

        if (target.nGridX >= 0 && target.nGridY >= 0 && cast.Board.ValidGemPosition(target.nGridX, target.nGridY))
        {
            cast.TargetGrid = new Point(target.nGridX, target.nGridY);
            PuzzleGem gem = cast.Board.GetGem(cast.TargetGrid);
            cast.TargetGemColor = gem != null ? gem.GemColor : GemColor.None;
        }
    }

    private static bool IsUsableTarget(PuzzleUI board, TargetData target, bool needsTroop, bool needsGrid)
    {
        if (target == null)
        {
            return false;
        }
        if (needsTroop)
        {
            if (target.nPlayerIndex < 0 || target.nTroopIndex < 0)
            {
                return false;
            }
            PuzzleTroop troop = board.GetPlayer(target.nPlayerIndex).GetTroop(target.nTroopIndex);
            return troop != null && troop.GetHealth() > 0;
        }
        if (needsGrid)
        {
            return target.nGridX >= 0 && target.nGridY >= 0 && board.GetGem(target.nGridX, target.nGridY) != null;
        }
        return true;
    }

    #endregion

    #region Step running

    /// <summary>
    /// Runs one step. Returns whether it did anything; wait is set to what the cast has to wait
    /// for before the next step (a board or troop animation), if anything.
    /// </summary>
    private bool RunStep(Cast cast, SpellStep step, out object wait)
    {
        wait = null;
        string type = step.Type;

        if (step.ResetTargets || type == "ResetTargets")
        {
            cast.PreviousSide = null;
            cast.PreviousTargets = null;
        }

        if (type == "None" || type == "ResetTargets")
        {
            return false;
        }

        if (type == "Delay")
        {
            int delay = Mathf.Max(step.Amount, step.Delay);
            if (delay > 0)
            {
                wait = new WaitForSeconds(delay / DELAY_UNITS_PER_SECOND);
            }
            return false;
        }

        if (step.PercentageChance < 100 && Random.Range(0, 100) >= step.PercentageChance)
        {
            return false;
        }

        // A conditional step runs with the counter as its percent chance, so after a Challenge
        // (100 or 0) it runs exactly when the challenge was won.
        bool conditional = type.Contains("Conditional");
        bool noError = type.Contains("NoError");
        type = type.Replace("Conditional", string.Empty).Replace("NoError", string.Empty);
        if (conditional && Random.Range(0, 100) >= cast.Counter)
        {
            return false;
        }

        if (RunCounterStep(cast, step, type))
        {
            return false;
        }

        if (RunBoardStep(cast, step, type, out wait))
        {
            return true;
        }

        return RunTroopStep(cast, step, type, noError, out wait);
    }

    /// <summary>
    /// floor(Amount + SpellPowerMultiplier × magic), plus the counter when the step asks for it,
    /// plus GemModifierMultiplier for each gem of the GemModifier colour on the board.
    /// </summary>
    private static int GetStepAmount(Cast cast, SpellStep step)
    {
        int amount = Mathf.FloorToInt(step.Amount + step.SpellPowerMultiplier * cast.Caster.GetSpellPower());
        if (step.UseCounterForAmount)
        {
            amount += cast.Counter;
        }

        if (!string.IsNullOrEmpty(step.GemModifier) && step.GemModifier != "None")
        {
            GemColor gemColor = ColorFromName(step.GemModifier);
            if (gemColor != GemColor.None)
            {
                amount += Mathf.FloorToInt(cast.Board.CountGemsOfType(gemColor) * step.GemModifierMultiplier);
            }
        }
        return amount;
    }

    #endregion

    #region Counter steps

    /// <summary>
    /// Count, Set, Multiply and Challenge steps only change the counter.
    /// </summary>
    private bool RunCounterStep(Cast cast, SpellStep step, string type)
    {
        if (type == "Set")
        {
            cast.Counter = step.Amount;
            return true;
        }
        if (type == "Multiply")
        {
            cast.Counter = Mathf.RoundToInt(cast.Counter * (float)step.Amount);
            return true;
        }
        if (type.Contains("Challenge"))
        {
            PuzzleTroop opponent = cast.TargetTroop;
            PuzzlePlayer side;
            List<int> targets = ResolveTargets(cast, step, out side);
            if (targets.Count > 0)
            {
                opponent = side.GetTroop(targets[0]);
            }
            cast.Counter = WinsChallenge(type, cast.Caster, opponent) ? 100 : 0;
            return true;
        }
        if (!type.StartsWith("Count"))
        {
            return false;
        }

        if (type == "CountMin" || type == "CountMax")
        {
            cast.Counter = type == "CountMin" ? Mathf.Min(cast.Counter, step.Amount) : Mathf.Max(cast.Counter, step.Amount);
            return true;
        }

        cast.Counter = Count(cast, step, type);
        return true;
    }

    /// <summary>
    /// Sums the named stats of caster and opponent; a Greater challenge is won with at least as
    /// much as the opponent, any other with at most as much.
    /// </summary>
    private static bool WinsChallenge(string type, PuzzleTroop caster, PuzzleTroop opponent)
    {
        if (opponent == null)
        {
            return false;
        }

        int casterStat = 0;
        int opponentStat = 0;
        if (type.Contains("Attack"))
        {
            casterStat += caster.GetAttack();
            opponentStat += opponent.GetAttack();
        }
        if (type.Contains("Armor"))
        {
            casterStat += caster.GetArmor();
            opponentStat += opponent.GetArmor();
        }
        if (type.Contains("Spell") || type.Contains("Magic"))
        {
            casterStat += caster.GetSpellPower();
            opponentStat += opponent.GetSpellPower();
        }
        if (type.Contains("Health") || type.Contains("Life"))
        {
            casterStat += caster.GetHealth();
            opponentStat += opponent.GetHealth();
        }
        return type.Contains("Greater") ? casterStat >= opponentStat : casterStat <= opponentStat;
    }

    private int Count(Cast cast, SpellStep step, string type)
    {
        PuzzleUI board = cast.Board;

        if (type.Contains("Gems"))
        {
            return board.CountGemsOfType(ResolveColor(cast, step.Color1), GetBoardMask(cast, step));
        }

        if (type.Contains("Allies") || type.Contains("Enemies"))
        {
            PuzzlePlayer counted = type.Contains("Allies") ? cast.Player : cast.OtherPlayer;
            PuzzlePlayer.TroopOptions option = type.EndsWith("FullHealth") ? PuzzlePlayer.TroopOptions.FullHealth
                : type.EndsWith("FullMana") ? PuzzlePlayer.TroopOptions.FullMana
                : PuzzlePlayer.TroopOptions.AllTroops;
            // Amount is worth that much per troop counted.
            return counted.GetTroopsAlive(option) * (step.Amount != 0 ? step.Amount : 1);
        }

        PuzzlePlayer resourceSide = type.Contains("Enemy") ? cast.OtherPlayer : cast.Player;
        if (type.Contains("Gold"))
        {
            return resourceSide.GetEarnedGold();
        }
        if (type.Contains("Maps"))
        {
            return resourceSide.GetEarnedMaps();
        }
        if (type.Contains("Souls"))
        {
            return resourceSide.GetEarnedSouls();
        }
        if (type.Contains("Deaths"))
        {
            return resourceSide.GetTroopIdsKilled().Count;
        }

        PuzzlePlayer side;
        List<int> targets = ResolveTargets(cast, step, out side);
        if (side == null)
        {
            return 0;
        }

        if (type.Contains("StatusEffect"))
        {
            if (type.Contains("Specific"))
            {
                int count = 0;
                foreach (PuzzleTroop.StatusEffect effect in PuzzleTroop.StringToStatusEffectEnum(step.Data))
                {
                    count += side.CountSpecificStatusEffects(targets, effect);
                }
                return count;
            }
            return side.CountStatusEffects(targets);
        }
        if (type.Contains("Entangle"))
        {
            return side.CountEntangle(targets);
        }
        if (type.Contains("Dead"))
        {
            return side.GetNumberOfDeadTroops();
        }
        if (type.Contains("AttackArmorLife"))
        {
            return side.CountAttackArmorLife(targets);
        }
        if (type.Contains("MissingHealth"))
        {
            return side.CountMissingHealth(targets);
        }
        if (type.Contains("Life") || type.Contains("Health"))
        {
            return side.CountLife(targets);
        }
        if (type.Contains("Attack"))
        {
            return side.CountAttack(targets);
        }
        if (type.Contains("Armor"))
        {
            return side.CountArmor(targets);
        }
        if (type.Contains("Magic") || type.Contains("SpellPower"))
        {
            return side.CountSpellPower(targets);
        }
        if (type.Contains("ManaCost"))
        {
            return side.CountManaCost(targets);
        }
        if (type.Contains("FullMana"))
        {
            return side.CountFullMana(targets);
        }
        if (type.Contains("Mana"))
        {
            return side.CountMana(targets, type.Contains("Drainable"));
        }
        if (type.Contains("ArmyType"))
        {
            return side.CountArmyType(targets, step.Data);
        }
        if (type.Contains("ArmyKingdom"))
        {
            return side.CountArmyKingdom(targets, step.DataInt);
        }
        if (type.Contains("ArmyColor"))
        {
            return side.CountArmyColor(targets, (GemColor)step.DataInt);
        }

        Debug.LogWarning("PuzzleSpell: unknown count step '" + step.Type + "'.");
        return 0;
    }

    #endregion

    #region Board steps

    /// <summary>
    /// Steps that work on gems. Returns false when the step is not a gem step.
    /// </summary>
    private bool RunBoardStep(Cast cast, SpellStep step, string type, out object wait)
    {
        wait = null;
        PuzzleUI board = cast.Board;

        if (type.Contains("Storm"))
        {
            if (type.Contains("Remove"))
            {
                board.GemStormColor = GemColor.None;
                wait = board.PuzzleStormController.RemoveStormEffect();
                return true;
            }

            GemColor stormColor;
            if (type.Contains("Random"))
            {
                stormColor = board.PickRandomGemColor(false, true);
            }
            else if (type.Contains("Doom"))
            {
                stormColor = GemColor.Doomskull;
            }
            else
            {
                stormColor = ColorFromName(type.Replace("Storm", string.Empty));
            }

            if (stormColor == GemColor.None)
            {
                Debug.LogWarning("PuzzleSpell: no storm colour in '" + step.Type + "'.");
                return true;
            }
            // An amount of 0 gives the board's default storm length.
            board.CausePuzzleStorm(stormColor, Mathf.Max(0, GetStepAmount(cast, step)));
            return true;
        }

        if (type.Contains("JumbleBoard"))
        {
            wait = board.RearrangeBoard(true);
            return true;
        }

        if (type == "ResetBoard")
        {
            board.ResetBoard();
            return true;
        }

        bool explode = type.Contains("Explode");
        bool destroy = type.Contains("Destroy");
        bool remove = type.Contains("Remove") && !type.Contains("Status");
        bool create = type.Contains("Create");
        bool convert = type.Contains("Convert");
        if (!explode && !destroy && !remove && !create && !convert)
        {
            return false;
        }

        int amount = GetStepAmount(cast, step);
        bool skip;
        amount = ApplyModifier(cast, step, amount, null, null, out skip);
        if (skip)
        {
            return true;
        }

        GemColor color1 = ResolveColor(cast, step.Color1);
        GemColor color2 = ResolveColor(cast, step.Color2);
        bool byColor = type.Contains("Color");
        if (byColor && color1 == GemColor.None && color2 == GemColor.None)
        {
            Debug.LogWarning("PuzzleSpell: no gem colour for '" + step.Type + "'.");
            return true;
        }

        // shape is the step's board shape (null: none); cells is where it may act, which leaves
        // blocks out unless the spell aims at them.
        bool[][] shape = GetBoardMask(cast, step);
        bool[][] cells = shape ?? GetUnblockedCells(cast);
        int count = amount > 0 ? amount : ((shape != null || byColor) ? ALL_GEMS : 0);

        if (explode)
        {
            if (count > 0 && CountMatching(board, cells, color1, color2) > 0)
            {
                wait = board.ExplodeGemsOfType(count, cells, color1, color2, true, true, cast.Player.PlayerIndex, cast.Caster);
            }
            return true;
        }

        if (destroy || remove)
        {
            DestroyGems(cast, step, type, shape, cells, color1, color2, amount, destroy);
            return true;
        }

        if (create)
        {
            GemColor[] made = type.Contains("2Colors") && color2 != GemColor.None
                ? new GemColor[] { color1, color2 }
                : new GemColor[] { color1 };
            if (color1 == GemColor.None || count <= 0)
            {
                return true;
            }
            int created = board.ConvertGemsOfType(count, cells, new GemColor[] { GemColor.None }, made);
            cast.Caster.TroopStats.AddToStat(PuzzleTroop.TroopStatType.GemsCreated, created);
            return true;
        }

        // Convert: Color1 gems (any gems when it is None) become Color2, all of them unless an
        // amount is given.
        if (color2 == GemColor.None)
        {
            return true;
        }
        int converted = board.ConvertGemsOfType(amount > 0 ? amount : ALL_GEMS, cells, color1, color2);
        cast.Caster.TroopStats.AddToStat(PuzzleTroop.TroopStatType.GemsTransformed, converted);
        return true;
    }

    /// <summary>
    /// Destroy steps give the gems' mana and damage to the caster's side; Remove steps take the
    /// gems away for nothing. With no shape, Row, Column and Block steps pick their own rows,
    /// columns or square.
    /// </summary>
    private static void DestroyGems(Cast cast, SpellStep step, string type, bool[][] shape, bool[][] cells, GemColor color1, GemColor color2, int amount, bool giveEffect)
    {
        PuzzleUI board = cast.Board;

        if (shape == null)
        {
            if (type.Contains("Row"))
            {
                board.DestroyRow(Mathf.Max(1, amount), giveEffect, cast.Caster);
                return;
            }
            if (type.Contains("Column"))
            {
                board.DestroyColumn(Mathf.Max(1, amount), giveEffect, cast.Caster);
                return;
            }
            if (type.Contains("Block"))
            {
                int size = amount > 0 ? amount : 3;
                if (giveEffect)
                {
                    board.DestroyBlock(size, true, cast.Caster);
                    return;
                }
                shape = GetRandomSquare(board, size);
                cells = shape;
                color1 = GemColor.None;
                color2 = GemColor.None;
                amount = ALL_GEMS;
            }
        }

        int count = amount > 0 ? amount : ((shape != null || type.Contains("Color")) ? ALL_GEMS : 0);
        if (count <= 0 || CountMatching(board, cells, color1, color2) == 0)
        {
            return;
        }

        // A whole row goes with the row explosion.
        SpellEffect effect = (shape != null && step.BoardTarget.Contains("Row") && !step.BoardTarget.Contains("Column")) ? SpellEffect.ExplodeRow : SpellEffect.None;
        board.DestroyGemsOfType(count, cells, color1, color2, giveEffect, effect, true, cast.Caster);
    }

    /// <summary>
    /// Gems in the cells of either colour (any gem when the first colour is None).
    /// </summary>
    private static int CountMatching(PuzzleUI board, bool[][] cells, GemColor color1, GemColor color2)
    {
        if (color1 == GemColor.None)
        {
            return board.CountGemsOfType(GemColor.None, cells);
        }
        int count = board.CountGemsOfType(color1, cells);
        if (color2 != GemColor.None)
        {
            count += board.CountGemsOfType(color2, cells);
        }
        return count;
    }

    /// <summary>
    /// The whole board, without the cells holding blocks unless the spell aims at blocks.
    /// </summary>
    private static bool[][] GetUnblockedCells(Cast cast)
    {
        bool[][] cells = NewMask();
        bool blocksToo = (cast.Spell.Target ?? string.Empty).Contains("Block");
        for (int y = 0; y < PuzzleUI.GRID_SIZE; y++)
        {
            for (int x = 0; x < PuzzleUI.GRID_SIZE; x++)
            {
                PuzzleGem gem = cast.Board.GetGemYX(y, x);
                cells[y][x] = blocksToo || gem == null || gem.GemColor != GemColor.Block;
            }
        }
        return cells;
    }

    /// <summary>
    /// A size × size square, placed at random where it fits on the board.
    /// </summary>
    private static bool[][] GetRandomSquare(PuzzleUI board, int size)
    {
        size = Mathf.Clamp(size, 1, PuzzleUI.GRID_SIZE);
        int left = board.GetRandomRange(0, PuzzleUI.GRID_SIZE - size + 1);
        int top = board.GetRandomRange(0, PuzzleUI.GRID_SIZE - size + 1);
        bool[][] mask = NewMask();
        for (int y = top; y < top + size; y++)
        {
            for (int x = left; x < left + size; x++)
            {
                mask[y][x] = true;
            }
        }
        return mask;
    }

    /// <summary>
    /// The cells a step's BoardTarget shape covers around the chosen cell, as [row][column]; null
    /// when the step has no shape (the whole board). Blocks are left out unless the spell aims at
    /// them.
    /// </summary>
    private static bool[][] GetBoardMask(Cast cast, SpellStep step)
    {
        string shape = step.BoardTarget;
        if (string.IsNullOrEmpty(shape) || shape == "None")
        {
            return null;
        }

        PuzzleUI board = cast.Board;
        Point centre = cast.TargetGrid;
        if (centre == null)
        {
            // No cell was chosen (for example a shaped step in a spell aimed at its caster).
            List<TargetData> grids = GetValidGrids(board, cast.Spell.Target);
            if (grids.Count == 0)
            {
                grids = board.GetGridsOfType(GemColor.None, true);
            }
            if (grids.Count == 0)
            {
                return NewMask();
            }
            TargetData pick = grids[board.GetRandomRange(0, grids.Count)];
            centre = new Point(pick.nGridX, pick.nGridY);
            cast.TargetGrid = centre;
        }

        bool[][] mask = NewMask();
        int size = PuzzleUI.GRID_SIZE;
        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                int dx = x - centre.X;
                int dy = y - centre.Y;
                mask[y][x] = IsInShape(shape, dx, dy, x, y);
            }
        }

        string spellTarget = cast.Spell.Target ?? string.Empty;
        if (!spellTarget.Contains("Block"))
        {
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    PuzzleGem gem = board.GetGemYX(y, x);
                    if (mask[y][x] && gem != null && gem.GemColor == GemColor.Block)
                    {
                        mask[y][x] = false;
                    }
                }
            }
        }
        return mask;
    }

    /// <summary>
    /// Single (the cell), Block{h}x{w} ("3x" makes it 3 wide, a trailing 3 makes it 3 high), Row,
    /// Column, both (a cross), Surrounding (the 8 neighbours), Diagonals through the cell, and
    /// the board's own two diagonals for DiagonalsFixed.
    /// </summary>
    private static bool IsInShape(string shape, int dx, int dy, int x, int y)
    {
        if (shape.Contains("Diagonal"))
        {
            if (shape.Contains("Fixed"))
            {
                return x == y || x == PuzzleUI.GRID_SIZE - 1 - y;
            }
            return Mathf.Abs(dx) == Mathf.Abs(dy);
        }
        if (shape.Contains("Single"))
        {
            return dx == 0 && dy == 0;
        }
        if (shape.Contains("Block"))
        {
            int halfHeight = shape.EndsWith("3") ? 1 : 0;
            int halfWidth = shape.Contains("3x") ? 1 : 0;
            return Mathf.Abs(dx) <= halfWidth && Mathf.Abs(dy) <= halfHeight;
        }
        if (shape.Contains("Surrounding"))
        {
            return Mathf.Abs(dx) <= 1 && Mathf.Abs(dy) <= 1 && !(dx == 0 && dy == 0);
        }
        bool row = shape.Contains("Row");
        bool column = shape.Contains("Column");
        if (row || column)
        {
            return (row && dy == 0) || (column && dx == 0);
        }

        Debug.LogWarning("PuzzleSpell: unknown board target '" + shape + "', using the chosen cell.");
        return dx == 0 && dy == 0;
    }

    private static bool[][] NewMask()
    {
        bool[][] mask = new bool[PuzzleUI.GRID_SIZE][];
        for (int i = 0; i < mask.Length; i++)
        {
            mask[i] = new bool[PuzzleUI.GRID_SIZE];
        }
        return mask;
    }

    /// <summary>
    /// The cells a gem-aimed spell may be aimed at, by the same rules the board uses to offer them
    /// (PuzzleUI.SelectTheSpellTarget).
    /// </summary>
    private static List<TargetData> GetValidGrids(PuzzleUI board, string spellTarget)
    {
        if (string.IsNullOrEmpty(spellTarget))
        {
            return new List<TargetData>();
        }

        List<GemColor> excluded = new List<GemColor>();
        if (spellTarget != "AllGemsIncludingBlocks")
        {
            excluded.Add(GemColor.Block);
        }

        if (spellTarget == "Board" || spellTarget == "AllGemsIncludingBlocks")
        {
            return board.GetGridsOfNotType(excluded, true);
        }
        if (spellTarget == "ManaGemsOnly")
        {
            excluded.Add(GemColor.Skull);
            return board.GetGridsOfNotType(excluded, true);
        }
        if (spellTarget.StartsWith("Not"))
        {
            GemColor named = ColorFromName(spellTarget.Substring(3).Replace("OrSkull", string.Empty));
            if (named != GemColor.None)
            {
                excluded.Add(named);
            }
            if (spellTarget.Contains("OrSkull"))
            {
                excluded.Add(GemColor.Skull);
            }
            return board.GetGridsOfNotType(excluded, true);
        }
        if (spellTarget.EndsWith("Gems"))
        {
            GemColor color = ColorFromName(spellTarget);
            if (color != GemColor.None)
            {
                return board.GetGridsOfType(color, true);
            }
        }
        return new List<TargetData>();
    }

    #endregion

    #region Troop steps

    private bool RunTroopStep(Cast cast, SpellStep step, string type, bool noError, out object wait)
    {
        wait = null;

        PuzzlePlayer side;
        List<int> targets = ResolveTargets(cast, step, out side);
        if (side == null)
        {
            side = cast.Player;
        }
        if (targets.Count > 0)
        {
            cast.PreviousSide = side;
            cast.PreviousTargets = new List<int>(targets);
        }

        int amount = GetStepAmount(cast, step);
        bool isAoE = targets.Count > 1 || (step.Target != null && step.Target.Contains("All"));

        // Steps that act for the caster's side rather than on troops.
        if (type.Contains("Summon"))
        {
            Summon(cast, step, amount, noError);
            return true;
        }
        if (type.Contains("ExtraTurn"))
        {
            bool skipExtraTurn;
            ApplyModifier(cast, step, amount, null, null, out skipExtraTurn);
            if (!skipExtraTurn && cast.Player.IsEligibleForExtraTurn(GemColor.None, cast.Caster.GetTroopIndex()))
            {
                cast.Player.GiveExtraTurn();
                cast.Board.ShowExtraTurn(cast.Caster.EffectsPosition, false);
            }
            return true;
        }
        if (type.Contains("Give") || type.Contains("Take"))
        {
            bool skipResource;
            amount = ApplyModifier(cast, step, amount, null, null, out skipResource);
            if (!skipResource)
            {
                MoveResource(cast, type, amount);
            }
            return true;
        }
        if (type.Contains("SwapFirstLast"))
        {
            wait = side.SwapFirstLastTroopPositions();
            return true;
        }
        if (type.Contains("JumbleTroops"))
        {
            wait = side.JumbleTroops();
            return true;
        }
        if (type == "DisableMySpell")
        {
            cast.Caster.CauseSpellDisable(amount > 0 ? amount : STATUS_EFFECT_TURNS);
            return true;
        }

        if (targets.Count == 0)
        {
            return false;
        }

        // Damage spread over a group, and charms, are decided once for the whole group; every
        // other step is decided troop by troop when its modifier depends on the target.
        bool perTarget = HasModifier(step) && !type.Contains("Scatter") && !type.Contains("Splash") && !type.Contains("Charm") && !type.Contains("TroopOrder");
        if (!perTarget)
        {
            bool skip;
            int groupAmount = ApplyModifier(cast, step, amount, side, side.GetTroop(targets[0]), out skip);
            if (skip)
            {
                return false;
            }
            return ApplyToTroops(cast, step, type, side, targets, groupAmount, isAoE, out wait);
        }

        bool acted = false;
        foreach (int index in targets)
        {
            bool skip;
            int troopAmount = ApplyModifier(cast, step, amount, side, side.GetTroop(index), out skip);
            if (skip)
            {
                continue;
            }
            object troopWait;
            acted |= ApplyToTroops(cast, step, type, side, new List<int> { index }, troopAmount, isAoE, out troopWait);
            if (troopWait != null)
            {
                wait = troopWait;
            }
        }
        return acted;
    }

    private bool ApplyToTroops(Cast cast, SpellStep step, string type, PuzzlePlayer side, List<int> targets, int amount, bool isAoE, out object wait)
    {
        wait = null;
        PuzzleTroop caster = cast.Caster;

        if (type.Contains("TroopOrder"))
        {
            wait = side.MoveCombatOrder(amount, targets);
            return true;
        }
        if (type.Contains("InflictEffectOnRandomTroops"))
        {
            side.InflictEffectOnRandomTroops(amount, step.Data, targets, caster);
            return true;
        }
        if (type.StartsWith("Cause") || type == "RandomStatusEffect")
        {
            PuzzleTroop.StatusEffect[] effects = GetCausedEffects(type, step.Data);
            if (effects.Length == 0)
            {
                Debug.LogWarning("PuzzleSpell: no status effect in '" + step.Type + "'.");
                return false;
            }
            side.CauseStatusEffect(effects, STATUS_EFFECT_TURNS, targets, caster);
            return true;
        }
        if (type.Contains("Lethal"))
        {
            DealLethalDamage(cast, side, targets, isAoE);
            return true;
        }
        if (type.Contains("StealLife"))
        {
            StealLife(cast, side, targets, amount, isAoE);
            return true;
        }
        if (type.Contains("Damage"))
        {
            DealDamage(cast, step, type, side, targets, amount, isAoE);
            return true;
        }
        if (type.Contains("Steal"))
        {
            StealStats(cast, type, side, targets, amount);
            return true;
        }
        if (type.Contains("Exchange"))
        {
            side.ExchangeTroopSkills(targets, amount, step.Data);
            return true;
        }
        if (type.Contains("ManaBurn"))
        {
            side.ManaBurn(amount, isAoE, targets, caster);
            return true;
        }
        if (type.Contains("Increase") || type.Contains("Decrease"))
        {
            AdjustStats(cast, type, side, targets, type.Contains("Decrease") ? -amount : amount, isAoE);
            return true;
        }
        if (type.Contains("Generate"))
        {
            side.AdjustManaTotal(amount, targets);
            return true;
        }
        if (type.Contains("Heal"))
        {
            side.Heal(amount, targets, caster);
            return true;
        }
        if (type.Contains("Cleanse"))
        {
            side.RemoveStatusEffects(targets);
            return true;
        }
        if (type.Contains("Dispel"))
        {
            side.RemovePositiveStatusEffects(targets);
            return true;
        }
        if (type.Contains("Charm"))
        {
            if (side.CharmTroops(targets, isAoE, caster))
            {
                caster.TroopStats.AddToStat(PuzzleTroop.TroopStatType.SpellCharmCast, 1);
            }
            return true;
        }
        if (type.Contains("Consume") || type.Contains("Devour"))
        {
            cast.Player.Consume(caster.GetTroopIndex(), targets, side);
            return true;
        }
        if (type.Contains("Transform"))
        {
            TransformTroops(cast, step, side, targets, amount);
            return true;
        }
        if (type.Contains("RunAway"))
        {
            foreach (PuzzleTroop troop in side.GetTargetedTroops(targets))
            {
                troop.RunAway();
            }
            return true;
        }
        if (type.Contains("Disable"))
        {
            side.CauseStatusEffect(PuzzleTroop.StatusEffect.SpellDisabled, amount > 0 ? amount : STATUS_EFFECT_TURNS, targets, caster);
            return true;
        }

        Debug.LogWarning("PuzzleSpell: unknown spell step '" + step.Type + "' in spell " + cast.Spell.Name + ".");
        return false;
    }

    /// <summary>
    /// CauseX causes X; CauseSpecificStatusEffect causes the effects named in Data (split by '_');
    /// the All... forms cause every negative or positive effect; RandomStatusEffect one random
    /// negative effect.
    /// </summary>
    private static PuzzleTroop.StatusEffect[] GetCausedEffects(string type, string data)
    {
        if (type == "RandomStatusEffect")
        {
            return new PuzzleTroop.StatusEffect[] { PuzzleTroop.StatusEffect.RandomNegative };
        }
        if (type.Contains("AllNegative"))
        {
            return PuzzleTroop.NegativeStatusEffects;
        }
        if (type.Contains("AllPositive"))
        {
            return PuzzleTroop.PositiveStatusEffects;
        }

        string names = type.Contains("Specific") ? data : type.Substring("Cause".Length);
        if (string.IsNullOrEmpty(names))
        {
            return new PuzzleTroop.StatusEffect[0];
        }
        List<PuzzleTroop.StatusEffect> effects = new List<PuzzleTroop.StatusEffect>(PuzzleTroop.StringToStatusEffectEnum(names));
        // A random positive effect is a real choice here, though the parser leaves it out.
        if (names.ToLowerInvariant().Contains("randompositive"))
        {
            effects.Add(PuzzleTroop.StatusEffect.RandomPositive);
        }
        return effects.ToArray();
    }

    /// <summary>
    /// Damage is spell damage from the caster. True damage skips armour; Random...High damage is a
    /// random amount from half the value up to the value; Scatter spreads single hits over the
    /// targets; Splash hits the first target and the living troops next to it, with half the
    /// amount (at least 1), or the full amount for High splash.
    /// </summary>
    private static void DealDamage(Cast cast, SpellStep step, string type, PuzzlePlayer side, List<int> targets, int amount, bool isAoE)
    {
        bool trueDamage = type.Contains("True");
        bool high = type.Contains("High");
        if (high && type.Contains("Random"))
        {
            amount = Random.Range(step.GetSecondaryModifier(amount), amount + 1);
        }
        if (amount <= 0)
        {
            return;
        }

        cast.Board.SetDamageOrigin(cast.Caster.EffectsPosition);

        if (type.Contains("Scatter"))
        {
            side.ScatterDamage(amount, targets, trueDamage, cast.Caster);
            return;
        }

        if (type.Contains("Splash"))
        {
            int centre = targets[0];
            List<int> hit = new List<int> { centre };
            PuzzleTroop above = side.GetTroop(centre - 1);
            if (above != null && above.GetHealth() > 0)
            {
                hit.Add(centre - 1);
            }
            PuzzleTroop below = side.GetTroop(centre + 1);
            if (below != null && below.GetHealth() > 0)
            {
                hit.Add(centre + 1);
            }
            int splashAmount = high ? amount : Mathf.Max(1, amount / 2);
            side.AdjustHealth(-amount, hit, true, trueDamage, true, splashAmount, false, true, true, false, cast.Caster);
            return;
        }

        side.AdjustHealth(-amount, targets, isAoE, trueDamage, false, 1, false, true, true, false, cast.Caster);
    }

    /// <summary>
    /// Kills each target that is not immune to lethal damage, whatever its health and armour.
    /// </summary>
    private static void DealLethalDamage(Cast cast, PuzzlePlayer side, List<int> targets, bool isAoE)
    {
        List<int> vulnerable = side.GetLethalDamageImmuneFilteredTargetList(targets);
        foreach (int index in vulnerable)
        {
            PuzzleTroop troop = side.GetTroop(index);
            if (troop == null || troop.GetHealth() <= 0)
            {
                continue;
            }

            // Ten times what the troop can take, as for the lethal damage trait.
            int damage = 10 * (troop.GetHealth() + troop.GetArmor());
            cast.Board.SetDamageOrigin(cast.Caster.EffectsPosition);
            side.AdjustHealth(-damage, new List<int> { index }, isAoE, true, false, 1, false, true, true, false, cast.Caster);
            if (side != cast.Player)
            {
                cast.Caster.TroopStats.AddToStat(PuzzleTroop.TroopStatType.EnemiesDealtLethalDamage, 1);
            }
        }
    }

    /// <summary>
    /// Damages the targets and heals the caster by the damage they took.
    /// </summary>
    private static void StealLife(Cast cast, PuzzlePlayer side, List<int> targets, int amount, bool isAoE)
    {
        if (amount <= 0)
        {
            return;
        }

        cast.Board.SetDamageOrigin(cast.Caster.EffectsPosition);
        List<int> damageDone = side.AdjustHealth(-amount, targets, isAoE, false, false, 1, false, true, true, false, cast.Caster);
        int stolen = 0;
        foreach (int damage in damageDone)
        {
            stolen += damage;
        }
        if (stolen > 0)
        {
            cast.Player.Heal(stolen, new List<int> { cast.Caster.GetTroopIndex() }, cast.Caster);
        }
    }

    /// <summary>
    /// Moves up to the amount of a stat from each target to the caster: Armor, Attack, Magic,
    /// Life (as maximum health), Mana, AllStats or one RandomStat.
    /// </summary>
    private static void StealStats(Cast cast, string type, PuzzlePlayer side, List<int> targets, int amount)
    {
        PuzzleTroop caster = cast.Caster;
        if (amount <= 0)
        {
            return;
        }

        bool all = type.Contains("AllStats");
        int random = type.Contains("RandomStat") ? Random.Range(0, 4) : -1;
        bool armor = all || random == 0 || type.Contains("Armor");
        bool attack = all || random == 1 || type.Contains("Attack");
        bool magic = all || random == 2 || type.Contains("Magic") || type.Contains("SpellPower");
        bool life = all || random == 3 || type.Contains("Life") || type.Contains("Health");
        bool mana = type.Contains("Mana");

        foreach (PuzzleTroop troop in side.GetTargetedTroops(targets))
        {
            if (troop == caster)
            {
                continue;
            }
            if (armor)
            {
                int taken = Mathf.Min(amount, troop.GetArmor());
                if (taken > 0)
                {
                    troop.AdjustArmor(-taken, true, false, true, false, caster);
                    caster.AdjustArmor(taken, true, false, false, false, caster);
                }
            }
            if (attack)
            {
                int taken = Mathf.Min(amount, troop.GetAttack());
                if (taken > 0)
                {
                    troop.AdjustAttack(-taken, true, caster);
                    caster.AdjustAttack(taken, false, caster);
                }
            }
            if (magic)
            {
                int taken = Mathf.Min(amount, troop.GetSpellPower());
                if (taken > 0)
                {
                    troop.AdjustSpellPower(-taken, caster);
                    caster.AdjustSpellPower(taken, caster);
                }
            }
            if (life)
            {
                int taken = Mathf.Min(amount, troop.GetHealth());
                if (taken > 0)
                {
                    troop.AdjustHealth(-taken, false, true, false, 0, false, caster);
                    caster.AdjustMaxHealth(taken, caster);
                }
            }
            if (mana && !troop.IsImmuneToManaDrain())
            {
                int taken = Mathf.Min(amount, troop.GetMana());
                if (taken > 0)
                {
                    troop.AdjustManaTotal(-taken);
                    caster.AdjustManaTotal(taken);
                }
            }
        }
    }

    /// <summary>
    /// Increase and Decrease steps, by the stat named at the end: Armor, Attack, Health or Life
    /// (maximum health up, health down), Mana, SpellPower or Magic, Random (one stat each), or
    /// AllStats.
    /// </summary>
    private static void AdjustStats(Cast cast, string type, PuzzlePlayer side, List<int> targets, int change, bool isAoE)
    {
        PuzzleTroop caster = cast.Caster;
        if (change == 0)
        {
            return;
        }

        bool all = type.Contains("AllStats");
        if (type.Contains("Random"))
        {
            side.AdjustRandomStat(change, targets, true, caster);
            return;
        }
        if (type.Contains("Mana"))
        {
            side.AdjustManaTotal(change, targets, change < 0);
            return;
        }
        if (all || type.Contains("Armor"))
        {
            side.AdjustArmor(change, targets, true, caster);
        }
        if (all || type.Contains("Attack"))
        {
            side.AdjustAttack(change, targets, true, caster);
        }
        if (all || type.Contains("SpellPower") || type.Contains("Magic"))
        {
            side.AdjustSpellPower(change, targets, caster);
        }
        if (all || type.Contains("Health") || type.Contains("Life"))
        {
            if (change > 0)
            {
                side.AdjustMaxHealth(change, targets, caster);
            }
            else
            {
                foreach (PuzzleTroop troop in side.GetTargetedTroops(targets))
                {
                    troop.AdjustHealth(change, false, true, false, 0, false, caster);
                }
            }
        }
    }

    /// <summary>
    /// Summons the troop whose id is in Data (or a random released troop of the type named in
    /// Data) at the step's level, kept within 1 and the top troop level, into the first free slot.
    /// With no free slot the cast shows "no legal target", unless the step is a NoError one.
    /// </summary>
    private static void Summon(Cast cast, SpellStep step, int level, bool noError)
    {
        PuzzlePlayer summoner = (step.Target != null && (step.Target.Contains("Enemy") || step.Target.Contains("Enemies"))) ? cast.OtherPlayer : cast.Player;
        if (!summoner.HasRoomToSummon())
        {
            if (!noError)
            {
                cast.Board.ShowNoLegalTarget();
            }
            return;
        }

        int troopId = GetTroopIdFromData(cast.Board, step.Data);
        if (troopId <= 0)
        {
            Debug.LogWarning("PuzzleSpell: no troop to summon in '" + step.Data + "'.");
            return;
        }

        int maxLevel = GWGameState.Inst.EconomyModel.TroopMaxLevel_WithAscension;
        summoner.Summon(troopId, Mathf.Clamp(level, 1, Mathf.Max(1, maxLevel)), true, false, cast.Caster);
    }

    /// <summary>
    /// Turns each target into the troop whose id is in Data, or into a random troop of the type
    /// named in Data (chosen anew for each target).
    /// </summary>
    private static void TransformTroops(Cast cast, SpellStep step, PuzzlePlayer side, List<int> targets, int level)
    {
        int maxLevel = Mathf.Max(1, GWGameState.Inst.EconomyModel.TroopMaxLevel_WithAscension);
        foreach (int index in targets)
        {
            int troopId = GetTroopIdFromData(cast.Board, step.Data);
            if (troopId <= 0)
            {
                Debug.LogWarning("PuzzleSpell: no troop to transform into in '" + step.Data + "'.");
                return;
            }
            side.Transform(new List<int> { index }, troopId, Mathf.Clamp(level, 1, maxLevel), side != cast.Player, false, cast.Caster);
        }
    }

    /// <summary>
    /// Data is a troop id, or a troop type from which a released troop is picked at random.
    /// </summary>
    private static int GetTroopIdFromData(PuzzleUI board, string data)
    {
        int troopId;
        if (int.TryParse(data, out troopId))
        {
            return troopId;
        }
        if (string.IsNullOrEmpty(data) || GWGameState.Inst.WorldData == null || GWGameState.Inst.WorldData.Troops == null)
        {
            return 0;
        }

        List<int> candidates = new List<int>();
        foreach (GWTroopData troop in GWGameState.Inst.WorldData.Troops)
        {
            if (troop != null && troop.IsReleased && troop.IsTroopTypeForceLower(data))
            {
                candidates.Add(troop.Id);
            }
        }
        return candidates.Count > 0 ? candidates[board.GetRandomRange(0, candidates.Count)] : 0;
    }

    /// <summary>
    /// Give adds gold, souls or maps to the caster's side (the other side for GiveEnemy...); Take
    /// removes them from the caster's side, or from the other side for TakeEnemy..., which the
    /// caster's side then gets.
    /// </summary>
    private static void MoveResource(Cast cast, string type, int amount)
    {
        if (amount <= 0)
        {
            return;
        }

        bool enemy = type.Contains("Enemy");
        PuzzlePlayer own = cast.Player;
        PuzzlePlayer other = cast.OtherPlayer;

        if (type.Contains("Give"))
        {
            PuzzlePlayer receiver = enemy ? other : own;
            PuzzleTroop source = enemy ? other.GetActiveTroop() : cast.Caster;
            int sourceIndex = source != null ? source.GetTroopIndex() : 0;
            if (type.Contains("Gold"))
            {
                receiver.AddBonusGold(amount, sourceIndex);
            }
            else if (type.Contains("Souls"))
            {
                receiver.AddBonusSouls(amount, sourceIndex);
            }
            else if (type.Contains("Maps"))
            {
                receiver.AddBonusTreasureMaps(amount, sourceIndex);
            }
            return;
        }

        PuzzlePlayer giver = enemy ? other : own;
        if (type.Contains("Gold"))
        {
            int taken = Mathf.Min(amount, giver.GetEarnedGold());
            giver.ModifyEarnedGold(-taken);
            if (enemy)
            {
                own.ModifyEarnedGold(taken);
            }
        }
        else if (type.Contains("Souls"))
        {
            int taken = Mathf.Min(amount, giver.GetEarnedSouls());
            giver.ModifyEarnedSouls(-taken);
            if (enemy)
            {
                own.ModifyEarnedSouls(taken);
            }
        }
        else if (type.Contains("Maps"))
        {
            int taken = Mathf.Min(amount, giver.GetEarnedMaps());
            giver.ModifyEarnedMaps(-taken);
            if (enemy)
            {
                own.ModifyEarnedMaps(taken);
            }
        }
    }

    #endregion

    #region Targets

    /// <summary>
    /// The living troops a step's Target names, and their side. None names no troop; Self the
    /// caster; Target the troop the spell was aimed at (Adjacent, NextUp, NextDown, Above and
    /// Below its neighbours); Previous the troops of the last step that had some; ManaColor the
    /// troops using Color1 or Color2; a status effect name the troops with that effect; Enemy...
    /// and Ally... pick from that side by First, Last, Second, SecondLast, FirstLast, Weakest,
    /// Strongest or Random (Two... picks two), or take all. NotSelf, Color, Kingdom and Type
    /// (with Data) filter the result.
    /// </summary>
    private List<int> ResolveTargets(Cast cast, SpellStep step, out PuzzlePlayer side)
    {
        string target = step.Target ?? "None";
        side = null;
        List<int> result = new List<int>();

        if (target == "None")
        {
            return result;
        }

        if (target == "Self")
        {
            side = cast.Player;
            if (cast.Caster.GetHealth() > 0)
            {
                result.Add(cast.Caster.GetTroopIndex());
            }
            return result;
        }

        bool enemySide = target.Contains("Enemy") || target.Contains("Enemies");
        bool allySide = target.Contains("Ally") || target.Contains("Allies");

        if (target.Contains("ManaColor"))
        {
            side = enemySide ? cast.OtherPlayer : cast.Player;
            GemColor color1 = ResolveColor(cast, step.Color1);
            GemColor color2 = ResolveColor(cast, step.Color2);
            foreach (int index in LivingTroops(side))
            {
                PuzzleTroop troop = side.GetTroop(index);
                if ((color1 != GemColor.None && troop.NeedsManaOfType(color1)) || (color2 != GemColor.None && troop.NeedsManaOfType(color2)))
                {
                    result.Add(index);
                }
            }
            return FilterTargets(cast, step, side, result);
        }

        if (IsStatusEffectTarget(target))
        {
            side = enemySide ? cast.OtherPlayer : cast.Player;
            PuzzleTroop.StatusEffect[] effects = PuzzleTroop.StringContainsToStatusEffectEnum(target);
            foreach (int index in LivingTroops(side))
            {
                if (side.GetTroop(index).HasStatusEffect(effects))
                {
                    result.Add(index);
                }
            }
            return FilterTargets(cast, step, side, result);
        }

        if (enemySide)
        {
            side = cast.OtherPlayer;
            return FilterTargets(cast, step, side, PickOrdered(cast, target, side, true));
        }

        if (target.Contains("Previous"))
        {
            if (cast.PreviousSide == null || cast.PreviousTargets == null || cast.PreviousTargets.Count == 0)
            {
                side = cast.TargetTroop.GetPlayer();
                result = Around(cast.TargetTroop, target);
            }
            else
            {
                side = cast.PreviousSide;
                PuzzleTroop first = side.GetTroop(cast.PreviousTargets[0]);
                result = HasNeighbourWord(target) && first != null ? Around(first, target) : Living(side, cast.PreviousTargets);
            }
            return FilterTargets(cast, step, side, result);
        }

        if (target.Contains("Target"))
        {
            side = cast.TargetTroop.GetPlayer();
            return FilterTargets(cast, step, side, Around(cast.TargetTroop, target));
        }

        if (allySide)
        {
            side = cast.Player;
            return FilterTargets(cast, step, side, PickOrdered(cast, target, side, false));
        }

        // Anything else means the caster's whole side.
        side = cast.Player;
        return FilterTargets(cast, step, side, LivingTroops(side));
    }

    private static bool HasNeighbourWord(string target)
    {
        return target.Contains("Adjacent") || target.Contains("NextUp") || target.Contains("NextDown") || target.Contains("Above") || target.Contains("Below");
    }

    /// <summary>
    /// The troop itself, or its nearest living neighbours: Adjacent both, NextUp and Above the one
    /// in front, NextDown and Below the one behind.
    /// </summary>
    private static List<int> Around(PuzzleTroop troop, string target)
    {
        List<int> result = new List<int>();
        if (troop == null)
        {
            return result;
        }

        if (!HasNeighbourWord(target))
        {
            if (troop.GetHealth() > 0)
            {
                result.Add(troop.GetTroopIndex());
            }
            return result;
        }

        bool front = target.Contains("Adjacent") || target.Contains("NextUp") || target.Contains("Above");
        bool back = target.Contains("Adjacent") || target.Contains("NextDown") || target.Contains("Below");
        PuzzlePlayer side = troop.GetPlayer();
        int index = troop.GetTroopIndex();
        if (front)
        {
            for (int i = index - 1; i >= 0; i--)
            {
                PuzzleTroop other = side.GetTroop(i);
                if (other != null && other.GetHealth() > 0)
                {
                    result.Add(i);
                    break;
                }
            }
        }
        if (back)
        {
            for (int i = index + 1; i < side.Troops.Count; i++)
            {
                PuzzleTroop other = side.GetTroop(i);
                if (other != null && other.GetHealth() > 0)
                {
                    result.Add(i);
                    break;
                }
            }
        }
        return result;
    }

    private static List<int> PickOrdered(Cast cast, string target, PuzzlePlayer side, bool enemySide)
    {
        List<int> living = LivingTroops(side);
        if (living.Count == 0)
        {
            return living;
        }

        int count = target.Contains("Two") ? 2 : 1;
        List<int> result = new List<int>();

        if (target.Contains("FirstLast"))
        {
            result.Add(living[0]);
            if (living.Count > 1)
            {
                result.Add(living[living.Count - 1]);
            }
        }
        else if (target.Contains("SecondLast"))
        {
            result.Add(living[Mathf.Max(0, living.Count - 2)]);
        }
        else if (target.Contains("Second"))
        {
            result.Add(living[Mathf.Min(1, living.Count - 1)]);
        }
        else if (target.Contains("First") || target.Contains("Front"))
        {
            result.AddRange(living.GetRange(0, Mathf.Min(count, living.Count)));
        }
        else if (target.Contains("Last"))
        {
            int taken = Mathf.Min(count, living.Count);
            result.AddRange(living.GetRange(living.Count - taken, taken));
        }
        else if (target.Contains("Weakest") || target.Contains("Strongest"))
        {
            // Weakness is health plus armour; ties keep team order.
            bool weakest = target.Contains("Weakest");
            List<int> sorted = new List<int>(living);
            sorted.Sort((a, b) =>
            {
                int strengthA = side.GetTroop(a).GetHealth() + side.GetTroop(a).GetArmor();
                int strengthB = side.GetTroop(b).GetHealth() + side.GetTroop(b).GetArmor();
                int compare = weakest ? strengthA.CompareTo(strengthB) : strengthB.CompareTo(strengthA);
                return compare != 0 ? compare : a.CompareTo(b);
            });
            result.AddRange(sorted.GetRange(0, Mathf.Min(count, sorted.Count)));
        }
        else if (target.Contains("Random"))
        {
            for (int i = 0; i < count; i++)
            {
                // Stealthy enemies are passed over while others remain.
                int pick = enemySide ? side.GetRandomTroopIndex(-1, true) : living[cast.Board.GetRandomRange(0, living.Count)];
                if (pick < 0 || result.Contains(pick))
                {
                    List<int> rest = living.FindAll(index => !result.Contains(index));
                    if (rest.Count == 0)
                    {
                        break;
                    }
                    pick = rest[cast.Board.GetRandomRange(0, rest.Count)];
                }
                result.Add(pick);
            }
        }
        else
        {
            result.AddRange(living);
        }
        return result;
    }

    private static List<int> FilterTargets(Cast cast, SpellStep step, PuzzlePlayer side, List<int> targets)
    {
        string target = step.Target ?? string.Empty;
        if (target.Contains("NotSelf"))
        {
            targets.RemoveAll(index => side == cast.Player && index == cast.Caster.GetTroopIndex());
        }
        else if (target.Contains("Color") && !target.Contains("ManaColor"))
        {
            targets.RemoveAll(index => !side.GetTroop(index).NeedsManaOfType((GemColor)step.DataInt));
        }
        else if (target.Contains("Kingdom"))
        {
            targets.RemoveAll(index => !side.GetTroop(index).IsFromKingdom(step.DataInt));
        }
        else if (target.Contains("Type"))
        {
            targets.RemoveAll(index => !side.GetTroop(index).IsTroopType(step.Data));
        }
        return targets;
    }

    private static List<int> LivingTroops(PuzzlePlayer side)
    {
        List<int> living = new List<int>();
        for (int i = 0; i < side.Troops.Count; i++)
        {
            PuzzleTroop troop = side.Troops[i];
            if (troop != null && troop.GetHealth() > 0)
            {
                living.Add(i);
            }
        }
        return living;
    }

    private static List<int> Living(PuzzlePlayer side, List<int> indices)
    {
        return indices.FindAll(index => side.GetTroop(index) != null && side.GetTroop(index).GetHealth() > 0);
    }

    #endregion

    #region Modifiers

    private static bool HasModifier(SpellStep step)
    {
        return !string.IsNullOrEmpty(step.StatusModifier) && step.StatusModifier != "None";
    }

    /// <summary>
    /// When the modifier's condition holds, Add... adds StatusAmount and Multiply... multiplies by
    /// it; when it does not, an ...If... modifier skips the step for this target.
    /// </summary>
    private static int ApplyModifier(Cast cast, SpellStep step, int amount, PuzzlePlayer side, PuzzleTroop target, out bool skip)
    {
        skip = false;
        if (!HasModifier(step))
        {
            return amount;
        }

        string modifier = step.StatusModifier;
        if (ModifierHolds(cast, modifier, side, target, amount))
        {
            if (modifier.StartsWith("Add"))
            {
                amount += step.StatusAmount;
            }
            else if (modifier.StartsWith("Multiply"))
            {
                amount *= step.StatusAmount;
            }
        }
        else if (modifier.Contains("If"))
        {
            skip = true;
        }
        return amount;
    }

    /// <summary>
    /// The conditions a modifier can name, checked in the same order as the AI reads them:
    /// AnyStatusEffect; a status effect or a troop type (held by the target, by the caster for
    /// IHave, or by any enemy for EnemyHas); Damaged (target, or Caster); Kill (the amount would
    /// kill the target); Full, Half or Quarter Health or Mana; FrontTroop; a gem count
    /// (Gems...{n}, or ...ForLessThan{n}...); Target with a colour, Strong, Weak, Unhealthy or
    /// Healthy; More or Less Attack, Armor, Life, Magic or Mana than the caster.
    /// </summary>
    private static bool ModifierHolds(Cast cast, string modifier, PuzzlePlayer side, PuzzleTroop target, int amount)
    {
        PuzzleTroop caster = cast.Caster;
        PuzzleTroop checkedTroop = target ?? cast.TargetTroop;
        PuzzlePlayer checkedSide = checkedTroop != null ? checkedTroop.GetPlayer() : (side ?? cast.Player);
        List<int> checkedIndex = new List<int> { checkedTroop != null ? checkedTroop.GetTroopIndex() : 0 };

        if (modifier.Contains("AnyStatusEffect"))
        {
            return checkedTroop != null && checkedTroop.HasStatusEffect();
        }

        PuzzleTroop.StatusEffect[] effects = PuzzleTroop.StringContainsToStatusEffectEnum(modifier);
        if (effects.Length > 0)
        {
            if (modifier.Contains("EnemyHas"))
            {
                return cast.OtherPlayer.HasStatusEffect(effects);
            }
            if (modifier.Contains("IHave"))
            {
                return caster.HasStatusEffect(effects);
            }
            return checkedTroop != null && checkedTroop.HasStatusEffect(effects);
        }

        string troopType = TroopTypeModifierType(modifier);
        if (troopType != string.Empty)
        {
            if (modifier.Contains("EnemyHas"))
            {
                return cast.OtherPlayer.HasTroopType(troopType);
            }
            if (modifier.Contains("IHave"))
            {
                return cast.Player.HasTroopType(troopType);
            }
            return checkedTroop != null && checkedTroop.IsTroopType(troopType);
        }

        if (modifier.Contains("Damaged"))
        {
            PuzzleTroop troop = modifier.Contains("Caster") ? caster : checkedTroop;
            return troop != null && troop.GetHealth() < troop.GetMaxHealth();
        }

        if (modifier.Contains("Kill"))
        {
            return checkedTroop != null && checkedTroop.GetHealth() + checkedTroop.GetArmor() <= amount;
        }

        if (checkedTroop == null)
        {
            return false;
        }

        if (modifier.Contains("Health") || modifier.Contains("Mana"))
        {
            bool mana = modifier.Contains("Mana");
            if (modifier.Contains("Full"))
            {
                return mana ? checkedSide.HasManaPercentageGreaterOrEqual(checkedIndex, 100f) : checkedSide.HasHealthPercentageGreaterOrEqual(checkedIndex, 100f);
            }
            float limit = modifier.Contains("Quarter") ? 25f : 50f;
            return mana ? checkedSide.HasManaPercentageLessOrEqual(checkedIndex, limit) : checkedSide.HasHealthPercentageLessOrEqual(checkedIndex, limit);
        }

        if (modifier.Contains("FrontTroop"))
        {
            return checkedSide.IsFrontTroop(checkedIndex);
        }

        if (modifier.Contains("Gems"))
        {
            GemColor color = ColorFromName(modifier);
            int count = cast.Board.CountGemsOfType(color);
            int limit = FirstNumber(modifier, DEFAULT_GEM_COUNT_CONDITION);
            return modifier.Contains("LessThan") ? count < limit : count >= limit;
        }

        if (modifier.Contains("More") || modifier.Contains("Less"))
        {
            bool more = modifier.Contains("More");
            if (modifier.Contains("Attack"))
            {
                return more ? checkedSide.MoreAttackOnTarget(caster.GetAttack(), checkedIndex) : checkedSide.LessAttackOnTarget(caster.GetAttack(), checkedIndex);
            }
            if (modifier.Contains("Armor"))
            {
                return more ? checkedSide.MoreArmorOnTarget(caster.GetArmor(), checkedIndex) : checkedSide.LessArmorOnTarget(caster.GetArmor(), checkedIndex);
            }
            if (modifier.Contains("Life"))
            {
                return more ? checkedSide.MoreLifeOnTarget(caster.GetHealth(), checkedIndex) : checkedSide.LessLifeOnTarget(caster.GetHealth(), checkedIndex);
            }
            if (modifier.Contains("Magic"))
            {
                return more ? checkedSide.MoreMagicOnTarget(caster.GetSpellPower(), checkedIndex) : checkedSide.LessMagicOnTarget(caster.GetSpellPower(), checkedIndex);
            }
        }

        if (modifier.Contains("Target"))
        {
            GemColor color = ColorFromName(modifier);
            if (color != GemColor.None)
            {
                return checkedSide.IsTroopColor(checkedIndex, color);
            }
            if (modifier.Contains("Strong"))
            {
                return checkedSide.IsStrong(checkedIndex);
            }
            if (modifier.Contains("Weak") || modifier.Contains("Unhealthy"))
            {
                return !checkedSide.IsHealthy(checkedIndex);
            }
            if (modifier.Contains("Healthy"))
            {
                return checkedSide.IsHealthy(checkedIndex);
            }
        }

        Debug.LogWarning("PuzzleSpell: unknown status modifier '" + modifier + "'.");
        return false;
    }

    private static int FirstNumber(string text, int fallback)
    {
        int start = -1;
        for (int i = 0; i < text.Length; i++)
        {
            if (char.IsDigit(text[i]))
            {
                start = i;
                break;
            }
        }
        if (start < 0)
        {
            return fallback;
        }

        int end = start;
        while (end < text.Length && char.IsDigit(text[end]))
        {
            end++;
        }
        int number;
        return int.TryParse(text.Substring(start, end - start), out number) ? number : fallback;
    }

    #endregion

    #region Colours

    /// <summary>
    /// A step colour: None, a colour name, FromTarget or SpecialGem (the colour of the chosen gem,
    /// or of a random gem the spell could be aimed at), or Random (a random mana colour).
    /// </summary>
    private static GemColor ResolveColor(Cast cast, string colorName)
    {
        if (string.IsNullOrEmpty(colorName) || colorName == "None")
        {
            return GemColor.None;
        }

        if (colorName.Contains("FromTarget") || colorName == "SpecialGem")
        {
            if (cast.TargetGemColor != GemColor.None)
            {
                return cast.TargetGemColor;
            }
            List<TargetData> grids = GetValidGrids(cast.Board, cast.Spell.Target);
            if (grids.Count > 0)
            {
                TargetData pick = grids[cast.Board.GetRandomRange(0, grids.Count)];
                return cast.Board.GetGemType(pick.nGridX, pick.nGridY);
            }
            return GemColor.None;
        }

        if (colorName == "Random")
        {
            return (GemColor)cast.Board.GetRandomRange((int)GemColor.Blue, (int)GemColor.Brown + 1);
        }

        return ColorFromName(colorName);
    }

    /// <summary>
    /// The exact colour name, or the colour named inside a longer text.
    /// </summary>
    private static GemColor ColorFromName(string text)
    {
        GemColor color = GemColors.GetValue(text);
        if (color == GemColor.None)
        {
            color = HelperFunctions.ContainsGemColor(text);
        }
        return color;
    }

    #endregion

    #region Spell and target kinds

    private static bool IsTroopSelectionTarget(string spellTarget)
    {
        return spellTarget == "Enemy" || spellTarget == "Ally" || spellTarget == "AllyButNotSelf";
    }

    /// <summary>
    /// Spells aimed at the board or at gems ("Board", "BlueGems", "NotRedOrSkullGems",
    /// "ManaGemsOnly", ...).
    /// </summary>
    private static bool IsBoardTarget(string spellTarget)
    {
        return spellTarget == "Board" || spellTarget.Contains("Gems");
    }

    /// <summary>
    /// A gem-aimed spell needs a chosen gem when one of its steps has a board shape or takes a
    /// colour from the chosen gem.
    /// </summary>
    private static bool UsesSelectedGem(Spell spell)
    {
        foreach (SpellStep step in spell.SpellSteps)
        {
            if (step == null)
            {
                continue;
            }
            if ((!string.IsNullOrEmpty(step.BoardTarget) && step.BoardTarget != "None")
                || (step.Color1 != null && step.Color1.Contains("FromTarget"))
                || (step.Color2 != null && step.Color2.Contains("FromTarget")))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// "Row" or "Column" when the spell's shape is a whole row or column (the board then asks for
    /// one), otherwise the shape itself.
    /// </summary>
    private static string GetSelectionShape(Spell spell)
    {
        foreach (SpellStep step in spell.SpellSteps)
        {
            if (step == null || string.IsNullOrEmpty(step.BoardTarget) || step.BoardTarget == "None")
            {
                continue;
            }
            bool row = step.BoardTarget.Contains("Row");
            bool column = step.BoardTarget.Contains("Column");
            if (row && !column)
            {
                return "Row";
            }
            if (column && !row)
            {
                return "Column";
            }
            return step.BoardTarget;
        }
        return "None";
    }

    /// <summary>
    /// Whether a step target picks troops by a status effect they have, e.g. "EnemiesWithPoison".
    /// </summary>
    public static bool IsStatusEffectTarget(string target)
    {
        return !string.IsNullOrEmpty(target) && PuzzleTroop.StringContainsToStatusEffectEnum(target).Length > 0;
    }

    private static WorldData TroopTypesSource;
    private static List<string> TroopTypes;

    /// <summary>
    /// The troop type named in a status modifier (e.g. "MultiplyIfTargetIsDragon" gives "Dragon"),
    /// or an empty string when it names none. Modifiers are written as joined capitalised words, so
    /// a type only counts as a whole word ("Mage" is not found in "Damaged"); the longest type found
    /// wins.
    /// </summary>
    public static string TroopTypeModifierType(string statusModifier)
    {
        if (string.IsNullOrEmpty(statusModifier) || statusModifier == "None")
        {
            return string.Empty;
        }

        WorldData world = GWGameState.Inst != null ? GWGameState.Inst.WorldData : null;
        if (world == null || world.Troops == null)
        {
            return string.Empty;
        }

        // The list of types is built once per loaded world.
        if (TroopTypes == null || TroopTypesSource != world)
        {
            TroopTypesSource = world;
            TroopTypes = new List<string>();
            foreach (GWTroopData troop in world.Troops)
            {
                if (troop == null)
                {
                    continue;
                }
                foreach (string troopType in troop.GetTroopTypeArray())
                {
                    if (!string.IsNullOrEmpty(troopType) && troopType != "None" && !TroopTypes.Contains(troopType))
                    {
                        TroopTypes.Add(troopType);
                    }
                }
            }
        }

        string found = string.Empty;
        foreach (string troopType in TroopTypes)
        {
            if (troopType.Length > found.Length && ContainsWord(statusModifier, troopType))
            {
                found = troopType;
            }
        }
        return found;
    }

    private static bool ContainsWord(string text, string word)
    {
        string capitalised = char.ToUpperInvariant(word[0]) + word.Substring(1);
        int start = text.IndexOf(capitalised, StringComparison.Ordinal);
        while (start >= 0)
        {
            int end = start + capitalised.Length;
            if (end == text.Length || !char.IsLower(text[end]))
            {
                return true;
            }
            start = text.IndexOf(capitalised, start + 1, StringComparison.Ordinal);
        }
        return false;
    }

    #endregion

    #region AI

    /// <summary>
    /// How much the AI wants to cast troop's spell now, as a percent chance (above 100 is a sure
    /// cast). 0 when the troop cannot cast, or the spell has nothing to aim at or no room to summon
    /// into; otherwise the spell's own score from PuzzleAISpell.
    /// </summary>
    public int GetSpellUsefulness(PuzzlePlayer player, PuzzleTroop troop)
    {
        if (player == null || troop == null || !troop.CanCastSpell())
        {
            return 0;
        }

        Spell spell = troop.GetSpellData();
        if (spell == null || spell.SpellSteps == null || spell.SpellSteps.Length == 0)
        {
            return 0;
        }

        string spellTarget = spell.Target ?? "None";
        if (spellTarget == "Enemy" && player.GetOtherPlayer().GetTroopsAlive() == 0)
        {
            return 0;
        }
        if (spellTarget == "AllyButNotSelf" && player.GetTroopsAlive() <= 1)
        {
            return 0;
        }
        if (IsBoardTarget(spellTarget) && GetValidGrids(player.PuzzleUI, spellTarget).Count == 0)
        {
            return 0;
        }

        bool onlySummons = true;
        foreach (SpellStep step in spell.SpellSteps)
        {
            if (step != null && step.Type != null && !step.Type.Contains("Summon"))
            {
                onlySummons = false;
                break;
            }
        }
        if (onlySummons && !player.HasRoomToSummon())
        {
            return 0;
        }

        return PuzzleAISpell.GetSpellCastPercentage(player, troop);
    }

    #endregion
}
