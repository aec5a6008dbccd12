/*
 * Holds one independent boolean flag per status effect, so any combination of effects can be
 * active together.
 */
using UnityEngine;

public class AppliedEffects
{
    public bool Cleanse;
    public bool Poison;
    public bool Entangle;
    public bool Silence;
    public bool HuntersMark;
    public bool Burning;
    public bool Barrier;
    public bool DeathMark;
    public bool Disease;
    public bool Frozen;
    public bool Web;
    public bool Stun;    
    public bool Enchanted;
}
