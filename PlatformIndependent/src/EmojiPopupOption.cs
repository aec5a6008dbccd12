/*
 * Emoji button whose own name label stays hidden. Instead, it sends show and hide requests, with
 * its name text and label transform, through OnPopupCallback to the menu's shared popup label. A
 * request is sent on selection when a controller is the input, on hover under touch input, when
 * the control method changes while selected, and during drag when the icon's visibility flips. The
 * control-change handler is added in Start and removed in OnDestroy.
 */
using System;
using UnityEngine;

public class EmojiPopupOption : DropDownMenuOption
{
	public Action<bool, string, Transform> OnPopupCallback;

	protected bool wasVisibleLastFrame;

	public string EmojiInsertText { get; protected set; }
	public bool IsShowingPopupText { get; protected set; }

	#region Unity Functions
	void Awake()
	{
		OptionName.alpha = 0;
	}

	void Start()
	{
		GameController.OnPrimaryControlMethodChanged += OnControlSchemeChanged;
	}

	void OnDestroy()
	{
		GameController.OnPrimaryControlMethodChanged -= OnControlSchemeChanged;
	}
	#endregion

	protected void OnControlSchemeChanged( GameController.InputType newInputType )
	{
		EnableLabelText( newInputType == GameController.InputType.Controller && Selected );
	}

	public void InitOption( EmojiPopupMenu.Option option )
	{
		// The emoji name becomes EmojiInsertText, which is what the click handler passes to
		// OnEmojiSelected.
		this.InitOption( option.OptionName, option.EmojiActualName, option.IconTextureFilePath, option.IconNameInTexture, option.OnSelected, option.OptionFontSize, option.OnEmojiSelected );
	}

	public void InitOption( string displayText, string emojiName, string iconFilePath, string iconNameInAtlas, Action onSelected, int optionFontSize, Action<string> onEmojiSelected )
	{
		this.EmojiInsertText = emojiName;
		InitOption( displayText, iconFilePath, iconNameInAtlas, onSelected, optionFontSize );
		if( onEmojiSelected != null )
		{
			// Added on top of whatever the base InitOption registers on OnClick, so both actions
			// run on a click.
			EventDelegate.Add(OnClick, ()=>{
				onEmojiSelected(this.EmojiInsertText);
			});
		}
	}

	public void OnButtonSelected( bool isSelected )
	{
		EnableLabelText( isSelected && GameController.PrimaryController.CurrentInputType == GameController.InputType.Controller );
	}

	public void EnableLabelText( bool enable )
	{
		if( OnPopupCallback != null )
		{
			OnPopupCallback( enable, OptionName.text, OptionName.cachedTransform );
		}
	}

	protected override void OnHover( bool isOver )
	{
		base.OnHover( isOver );

		EnableLabelText( isOver && GameController.PrimaryController.CurrentInputType == GameController.InputType.Touch );
	}

	protected override void OnDrag( Vector2 dragDelta )
	{
		base.OnDrag( dragDelta );

		// Sends a request only when the icon's visibility changes, so a drag that scrolls the
		// button out of the clip hides its label.
		if( dragDelta != Vector2.zero && wasVisibleLastFrame != OptionIcon.isVisible )
		{
			wasVisibleLastFrame = OptionIcon.isVisible;
			EnableLabelText( wasVisibleLastFrame );
		}
	}
}
