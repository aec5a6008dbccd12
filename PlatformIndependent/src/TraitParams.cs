/*
 * Bundles optional inputs passed around as trait parameters. Each setter stores the raw value, and
 * each getter substitutes a fallback when nothing was set. Numbers and flags fall back silently to
 * zero or false, and the string to empty. The gem list and the reward log an error and return a
 * fresh empty object.
 */
using System.Collections.Generic;
using UnityEngine;

public class TraitParams
{
    private int? _nDamageAmount;
    public int nDamageAmount
    {
        get
        {
            return _nDamageAmount ?? 0;
        }
        set
        {
            _nDamageAmount = value;
        }
    }

    private bool? _bTrueDamage;
    public bool bTrueDamage
    {
        get
        {
            return _bTrueDamage ?? false;
        }
        set
        {
            _bTrueDamage = value;
        }
    }

    private PuzzleTroop _pPuzzleTroop;
    public PuzzleTroop pPuzzleTroop
    {
        get
        {
            return _pPuzzleTroop;
        }
        set
        {
            _pPuzzleTroop = value;
        }
    }

    private int[] _nManaCollected;
    public int[] nManaCollected
    {
        get
        {
            return _nManaCollected;
        }
        set
        {
            _nManaCollected = value;
        }
    }

    private int? _nPlayerTurn;
    public int nPlayerTurn
    {
        get
        {
            return _nPlayerTurn ?? 0;
        }
        set
        {
            _nPlayerTurn = value;
        }
    }

    private string _sString;
    public string sString
    {
        get
        {
            return string.IsNullOrEmpty(_sString) ? string.Empty : _sString;
        }
        set
        {
            _sString = value;
        }
    }

    /// <summary>
    /// Acts as a filter: it returns true when no string was set (null or empty), otherwise only on
    /// an exact match, so sString "A" matches "A" but not "a".
    /// </summary>
    public bool IsNullOrHasValue(string value)
    {
        if (string.IsNullOrEmpty(_sString))
        {
            return true;
        }

        return value == sString;
    }

    private List<PuzzleGem> _pGems;
    public List<PuzzleGem> pGems
    {
        get
        {
            if (_pGems == null)
            {
                Debug.LogError("TraitParam.pGems used but not set.");
            }

            // The fallback list is never stored, so each unset read gets a separate list and
            // additions to it are lost.
            return _pGems ?? new List<PuzzleGem>();
        }
        set
        {
            _pGems = value;
        }
    }

    private Reward _Reward;
    public Reward Reward
    {
        get
        {
            if (_Reward == null)
            {
                Debug.LogError("TraitParam.Reward used but not set.");
            }

            return _Reward ?? new Reward();
        }
        set
        {
            _Reward = value;
        }
    }
}
