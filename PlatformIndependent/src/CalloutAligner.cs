/*
 * Treats a label and an icon as one callout. Start refreshes the label's localization before
 * layout, UpdateText sets the text key and controller icon, and alpha fades both together.
 */
using UnityEngine;
using UnityEngine.Profiling;

public class CalloutAligner : MonoBehaviour
{
    public UILabel Label;
    public UISprite Icon;
    public float Padding;

    private void Start()
    {
        GWLocalize local = Label.GetComponent<GWLocalize>();
        if (local != null)
        {
            local.OnLocalizationChanged();
        }

        UpdatePositions();
    }

    public void UpdatePositions()
    {
    }

    public void UpdateText(string locId, ControllerIconMapper.Icons icon)
    {
        Label.TextId(locId);

        ControllerIcon ctrlIcon = Icon.GetComponent<ControllerIcon>();
        if (ctrlIcon != null)
        {
            ctrlIcon.SetIcon(icon);
        }

        UpdatePositions();
    }

    /// <summary>
    /// Reads only the label's alpha but writes it to both widgets.
    /// </summary>
    public float alpha
    {
        get
        {
            return Label.alpha;
        }
        set
        {
            Label.alpha = value;
            Icon.alpha = value;
        }
    }
}
