using System.Collections;
using UnityEngine;

/// <summary>
/// The name of a trait popping up over the troop whose trait just fired: it rises a little, holds
/// and fades out, then removes itself (the troop watches for that to show the trait again).
/// </summary>
public class TraitEffect : MonoBehaviour
{
    public UILabel TraitName;
    public float RiseDistance = 40f;
    public float RiseDuration = 0.25f;
    public float HoldDuration = 0.75f;
    public float FadeDuration = 0.5f;

    /// <summary>
    /// traitName is a text key such as "[TRAIT_STEALTHY]" or plain text.
    /// </summary>
    public void Init(string traitName)
    {
        if (TraitName != null)
        {
            TraitName.TextId(traitName);
            TraitName.alpha = 1f;
        }
        StartCoroutine(Play());
    }

    private IEnumerator Play()
    {
        Vector3 start = transform.localPosition;
        Vector3 end = start + new Vector3(0f, RiseDistance, 0f);

        float elapsed = 0f;
        while (elapsed < RiseDuration)
        {
            elapsed += Time.deltaTime;
            transform.localPosition = Vector3.Lerp(start, end, elapsed / RiseDuration);
            yield return null;
        }
        transform.localPosition = end;

        yield return new WaitForSeconds(HoldDuration);

        elapsed = 0f;
        while (elapsed < FadeDuration)
        {
            elapsed += Time.deltaTime;
            if (TraitName != null)
            {
                TraitName.alpha = 1f - Mathf.Clamp01(elapsed / FadeDuration);
            }
            yield return null;
        }

        gameObject.SafeDestroy();
    }
}
