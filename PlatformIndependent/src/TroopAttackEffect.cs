using System.Collections;
using UnityEngine;

/// <summary>
/// A skull match attack: the attacking troop's card lunges toward the other side and back, and
/// each troop that was hit flashes with the melee particle as the lunge lands. The damage numbers
/// themselves come from DamageEffect. The object removes itself when done.
/// </summary>
public class TroopAttackEffect : MonoBehaviour
{
    public float LungeDistance = 60f;
    public float LungeDuration = 0.15f;
    public float ReturnDuration = 0.2f;

    private PuzzlePlayer DefendingPlayer;
    private PuzzleTroop Attacker;
    private DamageEffectData[] Targets;

    private PuzzleUI PuzzleUI { get { return DefendingPlayer.PuzzleUI; } }

    /// <summary>
    /// player is the side that was hit; targets is indexed by its troop slots, with null for the
    /// slots that were not hit.
    /// </summary>
    public void Init(PuzzlePlayer player, PuzzleTroop attacker, DamageEffectData[] targets)
    {
        DefendingPlayer = player;
        Attacker = attacker;
        Targets = targets;
        StartCoroutine(Play());
    }

    private IEnumerator Play()
    {
        TroopCardPuzzle card = Attacker != null ? Attacker.GetTroopCard() : null;
        if (card != null)
        {
            // The left side (player 0) attacks to the right, the right side to the left.
            float direction = Attacker.GetPlayer().PlayerIndex == 0 ? 1f : -1f;
            Vector3 home = card.transform.localPosition;
            Attacker.SetUIDepth(PuzzleUI.UIDepthForSelection);
            HelperFunctions.MoveTransform(card.transform, new Vector3(LungeDistance * direction, 0f), LungeDuration, 0f, iTween.EaseType.easeInBack);
            yield return new WaitForSeconds(LungeDuration);

            ShowHits();

            HelperFunctions.MoveToTransform(card.transform, home, ReturnDuration, 0f, iTween.EaseType.easeInOutCubic);
            yield return new WaitForSeconds(ReturnDuration);
            card.transform.localPosition = home;
            Attacker.SetUIDepth(PuzzleUI.UIDepthNormal);
        }
        else
        {
            ShowHits();
        }

        gameObject.SafeDestroy();
    }

    private void ShowHits()
    {
        if (Targets == null)
        {
            return;
        }

        for (int i = 0; i < Targets.Length; i++)
        {
            DamageEffectData hit = Targets[i];
            if (hit == null || hit.troop == null)
            {
                continue;
            }

            TroopCardPuzzle targetCard = hit.troop.GetTroopCard();
            if (PuzzleUI.EffectMeleeAttackPrefab != null && targetCard != null && targetCard.EffectsGroup != null)
            {
                ParticleEffect.Create(PuzzleUI.EffectMeleeAttackPrefab, targetCard.EffectsGroup.transform, PuzzleUI.PARTICLE_EFFECT_DEPTH);
            }
            hit.troop.UpdateHealthDisplay();
        }
    }
}
