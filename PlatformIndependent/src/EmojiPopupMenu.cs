/*
 * Builds and runs a drop-up or drop-down popup of emoji buttons laid out as a grid inside a
 * clipped, scrollable panel. InitialiseMenuData sizes the background and mask from the InitData
 * and builds options from the owned emoji packs when none are passed. It creates one
 * EmojiPopupOption per option, wraps each option's selection action so the chosen index is
 * remembered, and links the buttons for gamepad grid navigation. OnPush scrolls to the starting
 * button and slides the background in, and CloseMenu slides it out before the base close runs.
 * Buttons report hover and selection to EnableEmojiPopupText, which runs one shared coroutine that
 * fades a name label and keeps it over the button; the Transitioning flag both blocks overlapping
 * slides and hides that label while sliding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EmojiPopupMenu : GWMenu
{
	public UIPanel PanelMask;
	public UISprite DropDownMenuBackground;
	public UISprite DropDownMenuBackgroundOutline;
	public GWButtonScrollingList MenuOptionsScrollingList;
	public UIPanel ScrollViewPanel;
	public UIDragScrollView MenuDragScrollViewParent;
	public EmojiPopupOption OptionPrefab;
	public UIPanel TextPopupPanel;
	public UILabel TextPopupLabel;

	/// <summary>
	/// Static, so the last chosen index survives across menu instances. It is used as the starting
	/// option whenever InitData gives a negative StartingOptionIndex.
	/// </summary>
	public static int LastSelectedEmoji = 0;

	protected Coroutine AnimateEmojiNamePopupCoroutine;
	protected Transform TargetTransform;
	protected bool DropUp;

	/// <summary>
	/// Index of InitialSelectedElement within the options, kept so OnPush can scroll the list to
	/// it.
	/// </summary>
	private int IntialSelectedIndex;
	/// <summary>
	/// True while SlideMenu runs. It makes further slides and closes return without acting, and it
	/// forces the popup label to fade out.
	/// </summary>
	private bool Transitioning;

	public bool IsShowingPopupText { get; protected set; }

	public override GWMenuElement SelectedElement
	{
		get
		{
			return base.SelectedElement;
		}
		set
		{
			// The old option is deselected before the base value changes, so at most one option
			// asks for its label through OnButtonSelected at a time.
			EmojiPopupOption currentSelectedEmoji = SelectedElement as EmojiPopupOption;
			if( currentSelectedEmoji != null )
				currentSelectedEmoji.OnButtonSelected( false );

			base.SelectedElement = value;
			
			currentSelectedEmoji = SelectedElement as EmojiPopupOption;
			if( currentSelectedEmoji != null )
				currentSelectedEmoji.OnButtonSelected( true );
		}
	}

	void Start()
	{
		TextPopupLabel.alpha = 0;
		// Each depth is stacked one above the last: menu panel, mask, scrolling list, then the
		// popup text panel, so the emoji name label draws over the emoji icons.
		this.Panel.depth += 51;
		PanelMask.depth = this.Panel.depth + 1;
		MenuOptionsScrollingList.UpdatePanelDepth( PanelMask.depth + 1 );
		TextPopupPanel.depth = MenuOptionsScrollingList.ScrollView.panel.depth + 1;
	}

	public override void InitialiseMenuData( GWMenuData menuData )
	{
		EmojiPopupMenu.InitData initData = menuData as EmojiPopupMenu.InitData;
		if( initData == null )
			return;

		DropUp = initData.DropUp;
		// Drop-up uses a bottom pivot at minus half the mask height, so the background grows
		// upward from the mask's lower edge. Drop-down mirrors this with a top pivot at the upper
		// edge.
		DropDownMenuBackground.pivot = (DropUp ? UIWidget.Pivot.Bottom : UIWidget.Pivot.Top);
		DropDownMenuBackground.cachedTransform.localPosition = new Vector3( 0, PanelMask.height * 0.5f * (DropUp ? -1 : 1) );

		// When no options are passed they are built from the owned packs. If that still yields
		// null (no EmojiMgr or no pack list) the menu is left empty.
		if( initData.MenuOptions == null )
			initData.MenuOptions = GetReleasedEmojiOptions( initData.DefaultOptionsCallback );
		if( initData.MenuOptions == null )
			return;

		List<DropDownOptionsMenu.Option> menuOptions = initData.MenuOptions;
		int optionHeight = OptionPrefab.Background.height;
		if( initData.OptionHeight > 0 )
			optionHeight = initData.OptionHeight;

		//Calculate the left bottom coordinates of the panel mask
		Vector2 panelSize = PanelMask.GetWindowSize();
		// Half the window height, negated, is the panel's lower edge in local space; the upper
		// edge is its negation.
		float panelWorldYOffset = -panelSize.y / 2;

		//calculate the desired menu height
		if( initData.MenuWidth <= 0 )
			initData.MenuWidth = DropDownMenuBackground.width;
		int scrollBarWidth = MenuOptionsScrollingList.scrollBar.backgroundWidget.width;
		float rightHandBorderWidth = 10; // border is scaled upwards, but the have allot of erroneous space on the outside

		DropDownMenuBackground.width = initData.MenuWidth - 10;

		//slightly morph the button sizes to fit exactly into the dropdownmenu
		int originalOptionWidth = Mathf.RoundToInt(OptionPrefab.Background.width);
		int originalOptionHeight = Mathf.RoundToInt(OptionPrefab.Background.height);
		// Usable row width: background width less the scrollbar and a fixed 10-unit border. It
		// must be at least one option wide, or numOptionWide is zero.
		float maxWidth = DropDownMenuBackground.width - scrollBarWidth - rightHandBorderWidth;
		int	numOptionWide = Mathf.FloorToInt( maxWidth / originalOptionWidth );
		// The leftover width is shared out as extra spacing per column. Example: maxWidth 370 with
		// 60-wide options gives 6 columns, 10 left over, so about 1.67 extra per column; the same
		// amount is also used as extra row spacing.
		int optionStretchWidthConversion = Mathf.FloorToInt( maxWidth - (numOptionWide * originalOptionWidth) );
		float optionStretchWidth = (float)optionStretchWidthConversion / (float)numOptionWide;

		// The 0.005 keeps an exact fit from getting an extra row: 12 options in 6 columns gives
		// ceil(1.995) = 2 rows, and 13 options gives ceil(2.16) = 3. With 60-high options, 3 rows
		// ask for 3 * 61.67 + 20 = 205.
		int maxNumRows = Mathf.CeilToInt( (float)initData.MenuOptions.Count / (float)numOptionWide - 0.005f );
		float requestedMenuHeight = (maxNumRows * (optionHeight + optionStretchWidth)) + 20;
		float menuHeight;
		// Without a minimum the height is capped by the background's current height. A positive
		// MinimumHeight replaces the computed height outright.
		if( initData.MinimumHeight <= 0 )
			menuHeight = Mathf.Min( requestedMenuHeight, DropDownMenuBackground.height );  //clamp to the max drop down size
		else
			menuHeight = initData.MinimumHeight;

		//adjust down if out of screen bound
		if( DropUp && (initData.MenuLocalPosition.y + menuHeight > -panelWorldYOffset) )
		{
			// The height shrinks so the menu ends at the panel edge. Example: a 720-high panel
			// gives an offset of -360; drop-up at y 200 with height 205 reaches 405, which exceeds
			// 360, so the height becomes |-360 + 200| = 160. The drop-down case mirrors this
			// against the lower edge.
			menuHeight = Mathf.Abs( panelWorldYOffset + initData.MenuLocalPosition.y );
		}
		else if( !DropUp && (initData.MenuLocalPosition.y - menuHeight < panelWorldYOffset) )
		{
			menuHeight = Mathf.Abs( panelWorldYOffset - initData.MenuLocalPosition.y );
		}

		// Only the clip width changes, to MenuWidth; the clip offset and height keep their current
		// values.
		PanelMask.SetRect( PanelMask.baseClipRegion.x, PanelMask.baseClipRegion.y, initData.MenuWidth, PanelMask.baseClipRegion.w );
		
		float extraHeight = PanelMask.GetViewSize().y / 2;

		// The mask is moved by half its view height, up for drop-up and down otherwise, so one of
		// its edges sits at MenuLocalPosition.
		PanelMask.transform.localPosition = initData.MenuLocalPosition + new Vector3( 0, DropUp ? extraHeight : -extraHeight, 0 );
		DropDownMenuBackground.height = Mathf.FloorToInt(menuHeight);

		// Scrolling is needed only when clamping made the menu shorter than all rows need. It then
		// widens the horizontal shift below by half the scrollbar width.
		bool scrollRequired = (menuHeight < requestedMenuHeight);

		InitialSelectedElement = null;

		EmojiPopupOption optionButton;

		var uiOptionWidth = OptionPrefab.Background.width;
		// Column zero is placed at minus this offset, and each later column steps right by one
		// option width plus the stretch.
		float xOffset = (maxWidth - uiOptionWidth + (scrollRequired ? scrollBarWidth : 0)) * 0.5f;


		List<GWMenuElement>[] optionElements = new List<GWMenuElement>[maxNumRows];

		if( initData.StartingOptionIndex < 0 )
		{
			initData.StartingOptionIndex = LastSelectedEmoji;
		}
		bool hasFoundLastStartingIndexItem = false;
		for( int i = 0; i < menuOptions.Count; i++ )
		{
			// A per-iteration copy, because a for-loop variable is shared by every lambda that
			// captures it. Without it, every button would record the final index.
			int thisIndex = i;
			EmojiPopupMenu.Option currentOption = menuOptions[ i ] as EmojiPopupMenu.Option;

			optionButton = Instantiate( OptionPrefab );
			MenuOptionsScrollingList.AddNewEntry( optionButton, true, true );

			// Integer division fills rows left to right: with 6 columns, index 7 is row 1, column
			// 1.
			int optionRow = Mathf.FloorToInt( i / numOptionWide );
			int optionCol = i % numOptionWide;
			optionButton.transform.localPosition = new Vector3(
				(originalOptionWidth * optionCol) + (optionStretchWidth * optionCol) - xOffset,
				-((originalOptionHeight * optionRow) + (optionStretchWidth * optionRow)) );

			// The option's existing action is captured first and then replaced by a wrapper that
			// records the index and calls it. That way LastSelectedEmoji updates on every
			// selection without losing the caller's action.
			Action currentOnSelectDelegate = currentOption.OnSelected;
			Action thisDelegate = () => {

				LastSelectedEmoji = thisIndex;
				if( currentOnSelectDelegate != null )
					currentOnSelectDelegate();
			};
			currentOption.OnSelected = thisDelegate;
			optionButton.Init( this );
			optionButton.InitOption( currentOption );
			optionButton.OnPopupCallback = EnableEmojiPopupText;
			optionButton.name = string.Format( "{0}: {1}", i, optionButton.OptionName.text );
			optionButton.ParentDragScrollView = MenuDragScrollViewParent;

			//build up row list for linking gamepad navigation
			//Check to see if we hit a new level
			if( optionElements[ optionRow ] == null )
			{ //If so
				//Then initalise our new row list
				optionElements[ optionRow ] = new List<GWMenuElement>( numOptionWide );
			}

			//Add the button to the list for row handling
			optionElements[ optionRow ].Add( optionButton );

			//Set our first selection menu item to be the first in the list
			if( !hasFoundLastStartingIndexItem && ( InitialSelectedElement == null || initData.StartingOptionIndex == i ) )
			{
				// Option 0 is chosen first and stays chosen until the StartingOptionIndex item
				// replaces it and locks the choice. Example: a starting index of 4 selects 0, then
				// 4. An index past the end leaves option 0 selected.
				if( initData.StartingOptionIndex == i )
					hasFoundLastStartingIndexItem = true;

				//Store it so we can initalise the selected menu item without having to look for it later
				InitialSelectedElement = optionButton;
				IntialSelectedIndex = i;
			}
		}
		
		//Iterate through each row item and link them together as a grid for gamepad selection
		HelperFunctions.LinkGamepadNavigationForButtonGrid( optionElements, false, true );

		//Set our currently selected item to the first thing that was added
		//This is used to sync up with the push menu and avoid having a later desync issue
		SelectedElement = InitialSelectedElement;

		// UpdateAnchors is called last, after every button has been added to the scroll view
		// panel.
		MenuOptionsScrollingList.ScrollView.panel.UpdateAnchors();
	}

	public override void OnPush()
	{
		base.OnPush();

		// Runs before the slide, so the starting button is already scrolled into view while the
		// menu moves in.
		MenuOptionsScrollingList.ShowEntry( IntialSelectedIndex );

		StartCoroutine( SlideMenu( true, false ) );
	}

	public override void CloseMenu()
	{
		// A close requested during a slide, including the slide-in, is ignored.
		if(Transitioning == false)
			StartCoroutine( SlideMenu( false, true ) );
	}

	public override bool OnControllerEvent( ControllerEvent controllerEvent )
	{
		// if cancel dropdown
		if( controllerEvent.IsBackButton )
		{
			CloseMenu();
			return true;
		}

		return base.OnControllerEvent( controllerEvent );
	}

	/// <summary>
	/// Slide-in starts one background height plus 10 beyond the mask edge and ends at the edge.
	/// Slide-out starts from the current position and ends past the edge. Transitioning is set
	/// before the first yield, so a second start in the same frame exits at once.
	/// </summary>
	private IEnumerator SlideMenu( bool slideIn, bool closeOnFinish = false )
	{
		if( Transitioning ) 
			yield break;
		Transitioning = true;

		Vector3 startPos, endPos;
		if( DropUp )
		{
			float panelWorldYOffset = -PanelMask.GetViewSize().y / 2;
			startPos = slideIn ? (new Vector3( 0, panelWorldYOffset - DropDownMenuBackground.height - 10 )) : (DropDownMenuBackground.transform.localPosition);
			endPos = new Vector3( 0, slideIn ? panelWorldYOffset : (panelWorldYOffset - DropDownMenuBackground.height - 10) );
		}
		else
		{
			float panelWorldYOffset = PanelMask.GetViewSize().y / 2;
			startPos = slideIn ? (new Vector3( 0, panelWorldYOffset + DropDownMenuBackground.height + 10 )) : (DropDownMenuBackground.transform.localPosition);
			endPos = new Vector3( 0, slideIn ? panelWorldYOffset : (panelWorldYOffset + DropDownMenuBackground.height + 10) );
		}

		DropDownMenuBackground.cachedTransform.localPosition = startPos;

		yield return HelperFunctions.MoveToTransform( DropDownMenuBackground.cachedTransform, endPos, 0.25f );

		// Calls the base close directly, because the override would only start another slide.
		if( closeOnFinish )
			base.CloseMenu();

		Transitioning = false;
		yield break;
	}

	/// <summary>
	/// Makes one option per non-null emoji in every owned pack, skipping missing packs. The
	/// inserted name uses the provider's EmojiOutputForm with the sprite name, or the bare sprite
	/// name when no AssetBundleEmojiProvider exists. When addAliasNames is set, non-empty aliases
	/// are added to the label on new lines.
	/// </summary>
	public List<DropDownOptionsMenu.Option> GetReleasedEmojiOptions( Action<string> onSelectedCallback, bool addAliasNames = false )
	{
		EmojiMgr emojiSystem = EmojiMgr.Inst;
		if( emojiSystem == null )
			return null;

		List<int> ownedPacks = GWGameState.Inst.UserData.GetOwnedEmojiPackIds();
		if( ownedPacks == null )
			return null;

		List<DropDownOptionsMenu.Option> options = new List<DropDownOptionsMenu.Option>( ownedPacks.Count );
		for( int i = 0; i < ownedPacks.Count; i++ )
		{
			EmojiPack emojiPack = emojiSystem.GetEmojiPackData( ownedPacks[ i ] );
			if( emojiPack == null || emojiPack.Emojis == null )
				continue;

			AssetBundleEmojiProvider provider = emojiSystem.GetEmojiProvider() as AssetBundleEmojiProvider;

			// Empty when no AssetBundleEmojiProvider exists; the options then carry no texture
			// path.
			string emojiTextureFilePath = string.Empty;
			if( provider != null )
				emojiTextureFilePath = provider.FullAssetFilePath;

			for( int e = 0; e < emojiPack.Emojis.Length; e++ )
			{
				EmojiPack.Emoji emoji = emojiPack.Emojis[ e ];
				if( emoji == null )
					continue;

				string emojiName = string.Format( provider != null ? provider.EmojiOutputForm : "{0}", emoji.SpriteName );

				string emojiLabel = emojiName;

				string[] aliases = emoji.Aliases;
				if( addAliasNames && aliases != null )
				{
					for( int a = 0; a < aliases.Length; a++ )
					{
						if( !string.IsNullOrEmpty( aliases[ a ] ) )
							emojiLabel += "\n" + aliases[ a ];
					}
				}

				EmojiPopupMenu.Option option = new EmojiPopupMenu.Option( emojiLabel, emojiName, onSelectedCallback, null, emojiTextureFilePath, emoji.SpriteName );
				options.Add( option );
			}
		}

		return options;
	}

	public void EnableEmojiPopupText( bool enable, string text, Transform targetTransform )
	{
		// When hiding, the old TargetTransform is kept so the label can keep following the button
		// while it fades out.
		IsShowingPopupText = enable;
		if( enable )
		{
			TargetTransform = targetTransform;
			TextPopupLabel.TextId( text );
		}

		AnimateEmojiPopupText( TextPopupLabel );
	}

	public Coroutine AnimateEmojiPopupText( UIWidget textWidget )
	{
		// Nothing to animate when the label is hidden and already transparent. Otherwise the
		// running coroutine is reused, so repeated calls never stack fades.
		if( IsShowingPopupText == false && textWidget.alpha <= 0 )
			return null;

		if( AnimateEmojiNamePopupCoroutine == null )
			AnimateEmojiNamePopupCoroutine = GWGameState.Inst.StartCoroutine( AnimateEmojiPopupTextAsync( textWidget ) );

		return AnimateEmojiNamePopupCoroutine;
	}

	/// <summary>
	/// fadeDuration is a rate: each frame alpha moves deltaTime * 12.5 of the way to its target.
	/// That is about 21% of the remaining gap at 60 fps.
	/// </summary>
	public IEnumerator AnimateEmojiPopupTextAsync( UIWidget textWidget, float fadeDuration = 12.5f )
	{
		Transform textWidgetParent = textWidget.cachedTransform.parent;
		// Also ends when the label is destroyed or TargetTransform is null, since either would
		// make the loop body fail.
		while( textWidget != null && TargetTransform != null )
		{
			float targetAlpha = IsShowingPopupText && !Transitioning ? 1.0f : 0.0f;
			textWidget.alpha = Mathf.Lerp( textWidget.alpha, targetAlpha, Time.deltaTime * fadeDuration );

			// Converts the button's world position into the label parent's space, so the label
			// stays over the button while the list scrolls.
			textWidget.cachedTransform.localPosition = textWidgetParent.InverseTransformPoint( TargetTransform.position );

			// Stops only once the label is nearly invisible and still meant to be hidden. Alpha is
			// then snapped to zero and the handle cleared, so the next request starts a new
			// coroutine.
			if( textWidget.alpha <= 0.01f && IsShowingPopupText == false )
				break;

			yield return null;
		}

		if( textWidget != null )
			textWidget.alpha = 0;

		AnimateEmojiNamePopupCoroutine = null;
		yield break;
	}

	public class Option : DropDownOptionsMenu.Option
	{
		/// <summary>
		/// Called with EmojiActualName when the button is clicked. The base constructor receives
		/// ignoreThisCallback as its own action.
		/// </summary>
		public Action<string> OnEmojiSelected;

		public string EmojiActualName;

		public Option( string labelText, string emojiName, Action<string> onSelected, Action ignoreThisCallback = null,
			string textureFilePath = null, string nameInTexture = null, int fontSize = -1)
			: base( labelText, ignoreThisCallback, textureFilePath, nameInTexture, fontSize )
		{
			OnEmojiSelected = onSelected;
			EmojiActualName = emojiName;
		}
	}

	public class InitData : DropDownOptionsMenu.InitData
	{
		/// <summary>
		/// Used to build the default emoji options when MenuOptions is null. Drop-up is the default
		/// direction.
		/// </summary>
		public Action<string> DefaultOptionsCallback;
		public bool DropUp;

		public InitData( List<DropDownOptionsMenu.Option> menuOptions, Vector3 menuPosition, int menuWidth,
			Action<string> defaultOptionsCallback, int startingOptionIndex = -1, int optionHeight = 0, int minimumHeight = 0, bool dropUp = true )
			: base( menuOptions, menuPosition, menuWidth, startingOptionIndex, optionHeight, minimumHeight )
		{
			DefaultOptionsCallback = defaultOptionsCallback;
			DropUp = dropUp;
		}
	}
}
