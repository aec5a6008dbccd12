/*
 * Implements a two-state button whose state lives in a private flag. The flag changes either
 * through the Toggled setter, which refreshes visuals, raises OnToggle and runs the inherited
 * click handlers, or through SetInitialToggledState, which only refreshes visuals. Each toggle
 * registers itself with an optional GWToggleGroup, and a toggle turning true makes the group set
 * every other member false. Label text follows the state only under mouse input or with no primary
 * controller, and a control-method handler rewrites it when input changes.
 */
using System;
using UnityEngine;

public class GWToggle : GWButton
{
    public bool ToggleLabelLocalization = true;
    public bool ToggleLabelChangesTextColor;
    public Color ToggleLabelTextColorOriginal;
    public Color ToggleLabelTextColor = Color.black;
    /// <summary>
    /// Both events start with an empty delegate so they can be raised without a null check.
    /// </summary>
    public event Action<bool> OnToggle = delegate (bool a) { };
    public event Action<bool> OnActiveChanged = delegate (bool a) { };

    public ToggleTypes ToggleType;
    public UISprite ToggledSprite;
    public UITexture ToggledTexture;
    public UILabel ToggleLabel;
    public string ToggledLabelLocalizationCode;
    public string UntoggledLabelLocalizationCode;

    public GWToggleGroup ToggleGroup;

    private bool _toggled;

    public virtual bool Toggled
    {
        get { return _toggled; }
        set
        {
            // Equal writes return early, so a TurnTrue toggle that is already true raises nothing,
            // and group members that are already false are left untouched.
            if (Toggled != value)
            {
                _toggled = value;
                UpdateToggledDisplay();
                OnToggle(_toggled);
                foreach (var del in OnClick)
                    del.Execute();
            }
        }
    }

    // this should only be used when initializing GWToggles, so that the initial state isn't saved to the game state
    // and the initial state is "clean"
    public void SetInitialToggledState(bool toggled)
    {
        // Writes the field directly, skipping the OnToggle event and the click handlers that the
        // Toggled setter runs.
        _toggled = toggled;
        UpdateToggledDisplay();
    }

    private void UpdateToggledDisplay()
    {
        // Only a true state notifies the group. The group then sets the others false, and because
        // those calls pass false they never call back into the group.
        if (ToggleGroup != null && Toggled)
            ToggleGroup.OnSetToggleTrue(this);

        if (ToggleLabel != null)
            if (ToggleLabelLocalization)
                if (GameController.PrimaryController == null || GameController.PrimaryController.CurrentInputType == GameController.InputType.Mouse)
                    ToggleLabel.TextId(_toggled ? ToggledLabelLocalizationCode : UntoggledLabelLocalizationCode);

        if (ToggleLabelChangesTextColor && ToggleLabel != null)
        {
            ToggleLabel.color = _toggled ? ToggleLabelTextColor : ToggleLabelTextColorOriginal;
        }
    }

    protected virtual void Awake()
    {
        HookUpToGroup();
        GameController.OnPrimaryControlMethodChanged += OnControlMethodChanged;

        if (ToggleLabel != null)
        {
            // Captures the label's starting color as the untoggled color, used when
            // ToggleLabelChangesTextColor is on.
            UILabel label = ToggleLabel.GetComponent<UILabel>();
            if (label)
                ToggleLabelTextColorOriginal = label.color;
        }
    }

    protected virtual void Start()
    {
        // Runs again after Awake, but EnsureInToggleList skips a toggle already in the list, so
        // this adds no duplicate.
        HookUpToGroup();
    }

    protected virtual void OnDestroy()
    {
        GameController.OnPrimaryControlMethodChanged -= OnControlMethodChanged;
    }

    private void OnEnable()
    {
        OnActiveChanged(true);
    }

    protected override void OnDisable()
    {
        OnActiveChanged(false);
    }

    public void HookUpToGroup()
    {
        if (ToggleGroup != null)
            ToggleGroup.EnsureInToggleList(this);
    }

    protected override void Update()
    {
        base.Update();
        // Visibility is reapplied every frame from Toggled, so these objects follow the state even
        // when SetInitialToggledState set it.
        if (ToggledSprite != null)
            ToggledSprite.gameObject.SetActive(Toggled);
        if (ToggledTexture != null)
            ToggledTexture.gameObject.SetActive(Toggled);
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        if (controllerEvent.IsConfirmButton && controllerEvent.IsPressedEvent && gameObject.activeInHierarchy && !Disabled)
        {
            // InvertValue flips the state on each press, while TurnTrue only turns it on, so
            // pressing a true toggle changes nothing.
            if (ToggleType == ToggleTypes.InvertValue)
                Toggled = !Toggled;
            else
                Toggled = true;

            if (this.Menu != null && this.Menu.MenuSystem != null)
                SoundManager.Inst.PlayByPath(this.Menu.MenuSystem.ButtonDownSound);
        }
        // Returns false whether or not the event changed the state.
        return false;
    }

    protected virtual void OnControlMethodChanged(GameController.InputType newInputType)
    {
        if (ToggleLabel == null)
            return;

        if (!ToggleLabelLocalization)
            return;

        // Under non-mouse input the untoggled code's text is shown whatever the current state.
        if (newInputType == GameController.InputType.Mouse)
            ToggleLabel.text = LocalizationMgr.GetText(_toggled ? ToggledLabelLocalizationCode : UntoggledLabelLocalizationCode);
        else
            ToggleLabel.text = LocalizationMgr.GetText(UntoggledLabelLocalizationCode);
    }

    public enum ToggleTypes
    {
        InvertValue,
        TurnTrue
    }
}
