using UnityEngine;

/// <summary>
/// Shows its target object only on the listed platforms and hides it on every other one. Scripts
/// that switch the target on themselves ask ShouldTargetBeDisplayed first.
/// </summary>
public class DisplayObjectPerPlatform : MonoBehaviour
{
    public GoWApplication.Platforms[] DisplayOnPlatforms;

    /// <summary>
    /// The object shown or hidden; this component's own object when unset.
    /// </summary>
    public GameObject Target;

    void Awake()
    {
        if (!ShouldTargetBeDisplayed())
        {
            (Target != null ? Target : gameObject).SetActive(false);
        }
    }

    public bool ShouldTargetBeDisplayed()
    {
        if (DisplayOnPlatforms == null)
        {
            return false;
        }

        for (int i = 0; i < DisplayOnPlatforms.Length; i++)
        {
            if (DisplayOnPlatforms[i] == GoWApplication.PLATFORM)
            {
                return true;
            }
        }

        return false;
    }
}
