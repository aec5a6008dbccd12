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
        Vector3 start = transform.localPosition;
        Vector3 end = start + new Vector3(0f, RiseDistance, 0f);
        float elapsed = 0f;
        while (elapsed < Duration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / Duration);
            transform.localPosition = Vector3.Lerp(start, end, t);
            // Fully visible for the first half, then fading.
            float alpha = t < 0.5f ? 1f : 1f - (t - 0.5f) * 2f;
            if (Icon != null)
            {
                Icon.alpha = alpha;
            }
            if (AmountLabel != null)
            {
                AmountLabel.alpha = alpha;
            }
            yield return null;
        }

        gameObject.SafeDestroy();
    }
}
