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
        yield return transform.MoveTransform(new Vector3(0f, RiseDistance, 0f), RiseDuration, -1f, iTween.EaseType.linear, this);

        yield return new WaitForSeconds(HoldDuration);

        if (TraitName != null)
        {
            yield return TraitName.FadeWidget(1f, 0f, FadeDuration, -1f, null, null, this);
        }

        gameObject.SafeDestroy();
    }
}
