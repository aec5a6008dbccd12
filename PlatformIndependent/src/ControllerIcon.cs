/*
 * Switches a button prompt between a controller sprite and a touch-button look as the primary
 * input method changes, and keeps the callout label placed to match. It subscribes to
 * GameController.OnPrimaryControlMethodChanged in Start and unsubscribes in OnDestroy, while
 * IgnoreChanges freezes the current look.
 */
using UnityEngine;

public class ControllerIcon : MonoBehaviour 
{
    public ControllerIconMapper.Icons IconType;
    public UISprite TouchButtonBackground;
    public UISprite Sprite;
	public Transform CalloutLabel;
	public GWSizer CalloutSizer;
	Vector3 CalloutLabelLocalPosition;

    public bool IgnoreChanges { get; set; }

	private void Awake()
	{
        if (Sprite == null)
        {
            Sprite = GetComponent<UISprite>();
        }

        if (CalloutLabel != null)
        {
            // Kept so the label can return here after being moved onto the touch background.
            CalloutLabelLocalPosition = CalloutLabel.localPosition;
        }
    }

    void Start()
    {
        SetIcon(IconType);
        GameController.OnPrimaryControlMethodChanged += OnInputMethodChange;
        OnInputMethodChange(GameController.PrimaryController.CurrentInputType);
    }

    private void OnDestroy()
    {
        GameController.OnPrimaryControlMethodChanged -= OnInputMethodChange;
    }

    /// <summary>
    /// Passing false clears IgnoreChanges before refreshing so the refresh applies; passing true
    /// refreshes once and then sets it, which freezes that result.
    /// </summary>
    public void UpdateControllerIconDisplay(bool ignoreChanges)
    {
        if (!ignoreChanges)
        {
            IgnoreChanges = ignoreChanges;
        }

        OnInputMethodChange(GameController.PrimaryController.CurrentInputType);

        if (ignoreChanges)
        {
            IgnoreChanges = ignoreChanges;
        }
    }

    protected void OnInputMethodChange(GameController.InputType newInputType)
    {
        if (IgnoreChanges)
        {
            return;
        }

        bool inController = newInputType == GameController.InputType.Controller;

        Sprite.enabled = inController;

        if (TouchButtonBackground != null)
        {
            TouchButtonBackground.gameObject.SetActive(!inController);

            if (CalloutLabel != null)
            {
                // In touch mode the label moves to the touch background's local position.
                CalloutLabel.localPosition = inController ? CalloutLabelLocalPosition : TouchButtonBackground.transform.localPosition;
            }
        }

		if (CalloutSizer != null)
		{
			CalloutSizer.ForceRefresh();
		}
    }

    public void SetIcon(ControllerIconMapper.Icons icon)
    {
        IconType = icon;
        if (Sprite != null)
        {
            Sprite.spriteName = ControllerIconMapper.GetIconName(IconType);
        }
    }
}
