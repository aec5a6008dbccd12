using System.Collections;
using UnityEngine;

/// <summary>
/// Shown where a treasure hunt gem is cashed in at the end of the round: the gem's explosion and
/// the amount it gave, rising and fading. It removes itself when done.
/// </summary>
public class TreasureLootEffect : MonoBehaviour
{
    public UISprite Icon;
    public UILabel AmountLabel;
    public float RiseDistance = 60f;
    public float Duration = 1f;
    public int ParticleDepth = PuzzleUI.PARTICLE_EFFECT_DEPTH;

    /// <summary>
    /// explosionPrefab may be null (no particles for that gem).
    /// </summary>
    public void Init(PuzzleGem gem, ParticleEffect explosionPrefab)
    {
        if (explosionPrefab != null)
        {
            ParticleEffect.Create(explosionPrefab, transform, ParticleDepth);
        }

        if (Icon != null && gem != null && gem.Icon != null)
        {
            Icon.spriteName = gem.Icon.spriteName;
        }

        if (AmountLabel != null)
        {
            int amount = (gem != null && gem.LootData != null) ? gem.LootData.Amount : 0;
            AmountLabel.TextId(amount > 0 ? HelperFunctions.LocalizeInt(amount) : string.Empty);
            AmountLabel.alpha = 1f;
        }

        StartCoroutine(Play());
    }

    private IEnumerator Play()
    {
        // Fully visible for the first half, then fading.
        float half = Duration * 0.5f;
        if (Icon != null)
        {
            Icon.alpha = 1f;
            Icon.FadeWidget(1f, 0f, half, half, null, null, this);
        }
        if (AmountLabel != null)
        {
            AmountLabel.FadeWidget(1f, 0f, half, half, null, null, this);
        }
        yield return transform.MoveTransform(new Vector3(0f, RiseDistance, 0f), Duration, -1f, iTween.EaseType.linear, this);

        gameObject.SafeDestroy();
    }
}
