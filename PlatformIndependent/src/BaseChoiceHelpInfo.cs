/*
 * Builds one help row under a choice card. Init sets the row's width and starts InitAsync, which
 * sets the heading, loads an optional icon and re-measures the row both before and after the icon
 * arrives. The returned coroutine is what BaseChoiceButton waits on before marking itself loaded.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class BaseChoiceHelpInfo : MonoBehaviour
{

    public UIWidget AnchorParent;

    public UITexture Icon;

    public UILabel Text;

    public GWSizer Sizer;

    public GWSizerBox SizerBox;

    protected BaseChoiceHelpData thisHelpData;


    /// <summary>
    /// A zero or negative width keeps the prefab width.
    /// </summary>
    public virtual Coroutine Init(BaseChoiceHelpData helpData, int width)
    {

        if (width > 0)
        {
            AnchorParent.width = width;
        }

        thisHelpData = helpData;

        return GWGameState.Inst.StartCoroutine(InitAsync(helpData));

    }

    /// <summary>
    /// Re-measures whenever the row becomes active, since its bounds are computed from its child
    /// objects.
    /// </summary>
    protected void OnEnable()
    {
        SizerBox.CalculateBoundsOfAllChildObjects();
        Sizer.ForceRefresh();
    }

    protected virtual IEnumerator InitAsync(BaseChoiceHelpData helpData)
    {

        Text.TextId(helpData.Heading);

        List<Coroutine> currentCoroutines = new List<Coroutine>();

        switch (helpData.Type)
        {
            // Runes rows differ only in hiding an empty heading label when an icon is present.
            case BaseChoiceHelpData.HelpType.Runes:
                if (helpData.Icon == null)
                {
                    Icon.gameObject.SetActive(false);
                }
                else
                {
                    ChoiceButtonInfo.AssetBundleLink iconInfo = helpData.Icon;

                    currentCoroutines.Add(Icon.SetTextureName(iconInfo.FileName, iconInfo.FileBase, false, true, default(Rect), () =>
                    {
                        Icon.FitInWidget(iconInfo.FileName, iconInfo.FileBase);
                    }));

                    if (string.IsNullOrEmpty(Text.text))
                    {
                        Text.gameObject.SetActive(false);
                    }
                }
                break;
            default:
                if (helpData.Icon == null)
                {
                    Icon.gameObject.SetActive(false);
                }
                else
                {
                    ChoiceButtonInfo.AssetBundleLink iconInfo = helpData.Icon;

                    currentCoroutines.Add(Icon.SetTextureName(iconInfo.FileName, iconInfo.FileBase, false, true, default(Rect), () =>
                    {
                        Icon.FitInWidget(iconInfo.FileName, iconInfo.FileBase);
                    }));
                }
                break;
        }

        // This first measurement covers the text and any hidden icon while the load is still
        // pending.
        SizerBox.CalculateBoundsOfAllChildObjects();
        Sizer.ForceRefresh();

        for (int i = 0; i < currentCoroutines.Count; i++)
        {
            yield return currentCoroutines[i];
        }

        SizerBox.CalculateBoundsOfAllChildObjects();
        Sizer.ForceRefresh();

        yield break;
    }

}


/// <summary>
/// Holds the data for one help row; the constructor defaults give a Normal row with an empty
/// heading and no icon, which hides the icon.
/// </summary>
public class BaseChoiceHelpData
{
    public enum HelpType
    {
        Normal = 0,
        Runes,
    }

    public HelpType Type = HelpType.Normal;

    public string Heading = "";

    public ChoiceButtonInfo.AssetBundleLink Icon;

    public int Data { get; set; }

    public BaseChoiceHelpData(string heading = "", ChoiceButtonInfo.AssetBundleLink icon = null, HelpType helpType = HelpType.Normal)
    {
        Heading = heading;
        Icon = icon;
        Type = helpType;
    }

}
