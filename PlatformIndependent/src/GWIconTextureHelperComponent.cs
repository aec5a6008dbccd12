/*
 * Renders an icon into the UITexture on the same object, chosen by a reward type and ID plus
 * layout options set in the Inspector. Because of ExecuteInEditMode, the per-frame Update also
 * runs in the editor. A dirty flag gates the work: Start and UpdateDisplay set it, and Update
 * calls UpdateAllGraphics every frame. That method builds an IconTextureOptions from the fields,
 * hands it to IconTextureHelper.SetTextureFromType and then clears the flag. After changing the
 * fields, call UpdateDisplay to redraw.
 */
using Dalnorex;
using UnityEngine;

/// <summary>
/// This script applies an icon type and ID to the UITexture component on the same object.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(UITexture))]
public class GWIconTextureHelperComponent : MonoBehaviour {
    [SerializeField]
    public RewardTypeEnumClass IconTypeEnum;
    [SerializeField]
    public int ID;
    [SerializeField]
    public bool FitInWidget = true;
    [SerializeField]
    public bool TrimEmptyEdges;
    [SerializeField]
    public bool ShowDownloadingPopup;
    [SerializeField]
    public bool Traits_UseImageOfAGroupOfTraitstones;
    [SerializeField]
    public bool CycleIconsWhenPossible;
    [SerializeField]
    public GWTextureManager_UITextureExtensions.HorizontalAnchor HorizontalAnchor = GWTextureManager_UITextureExtensions.HorizontalAnchor.Center;
    [SerializeField]
    public GWTextureManager_UITextureExtensions.VerticalAnchor VerticalAnchor = GWTextureManager_UITextureExtensions.VerticalAnchor.Center;
    [SerializeField]
    public bool Souls_UseImageOfAGroupOfSouls = true;

    ///<summary>
    ///This is the component we need to apply the texture to
    ///</summary>
    private UITexture _texture;
    /// <summary>
    /// Caches the component on first use, and Unity's null comparison makes it look the component
    /// up again if the cached one was destroyed.
    /// </summary>
    private UITexture Texture {
        get {
            if(_texture == null) {
                _texture = GetComponent<UITexture>();
            }
            return _texture;
        }
    }

    /// <summary>
    /// Starts false, so nothing is drawn until Start sets it.
    /// </summary>
    private bool ListDirty;

    private bool Initialized;

    public void Start() {
        ListDirty = true;
        Initialized = true;
    }

    void Update () {
        UpdateAllGraphics();
    }

    void OnEnable() {
        // Acts only after Start has run and only when the texture was emptied, so re-enabling an
        // object that still shows its icon does no work.
        if(Initialized && (Texture != null) && Texture.mainTexture==null) {
            UpdateDisplay();
        }
    }

    public void UpdateDisplay() {
        ListDirty = true;
    }

    void UpdateAllGraphics() {
        if(!ListDirty){
            return;
        }

        // Count acts as a no-type value here, and returning before the flag is cleared keeps the
        // check repeating every frame until a real type is chosen.
        if(IconTypeEnum.Value == RewardType.Count) {
            return;
        }

        if(Texture) {
            IconTextureOptions iconTextureOptions = new IconTextureOptions {
                FitInWidget = FitInWidget,
                TrimEmptyEdges = TrimEmptyEdges,
                ShowDownloadingPopup = ShowDownloadingPopup,
                HorizontalAnchor = HorizontalAnchor,
                VerticalAnchor = VerticalAnchor,
                Souls_UseImageOfAGroupOfSouls = Souls_UseImageOfAGroupOfSouls,
                Traits_UseImageOfAGroupOfTraitstones = Traits_UseImageOfAGroupOfTraitstones,
                CycleIconsWhenPossible = CycleIconsWhenPossible
            };
            IconTextureHelper.SetTextureFromType(IconTypeEnum.Value, ID, Texture, iconTextureOptions);
        } else {
            Debug.LogError("GWIconTextureHelperComponent can't find its UITexture Component. It needs one to set up a texture.");
        }

        // Cleared even when the UITexture is missing, so the error above is logged once per
        // request instead of every frame.
        ListDirty = false;
    }
}
