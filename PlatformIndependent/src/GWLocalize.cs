/*
 * Keeps the UILabel on the same GameObject showing the localized string for TextID, upper-cased
 * when AllCaps is set. The text is applied on Awake, when SetTextId stores a new id, and whenever
 * OnLocalizationChanged is called again after a language switch.
 */
using UnityEngine;

public class GWLocalize : MonoBehaviour
{
    public string TextID;
    public bool AllCaps;
    public GWSizer ParentSizer;

    void Awake()
    {
        OnLocalizationChanged();
    }

    [ExecuteInEditMode]
    public virtual void OnLocalizationChanged()
    {
        var lbl = GetComponent<UILabel>();
        if (lbl != null)
        {
            var txt = AllCaps ? GetLocalizedString().ToUpperInvariant() : GetLocalizedString();
            // Nothing is written unless the text really differs, so the emoji setup and the parent
            // sizer refresh run only on an actual change.
            if (lbl.text != txt)
            {
                lbl.text = txt;
                // Controller emoji setup runs only in play mode, not when the label is refreshed
                // in the editor.
                if (Application.isPlaying)
                {
                    lbl.AddControllerEmojisIfRequired();
                }

                if (ParentSizer)
                {
                    ParentSizer.ForceRefresh();
                }
            }
        }
    }

    public string GetLocalizedString()
    {
        return LocalizationMgr.Inst.GetEntry(TextID);
    }

    public void SetTextId(string locId)
    {
        TextID = locId;
        OnLocalizationChanged();
    }
}
