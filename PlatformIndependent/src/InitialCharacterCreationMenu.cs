/*
 * Runs the first-time hero creation screen, where the player picks one of several premade avatars,
 * may customize it on a second panel, then names the hero and saves it. OnPush builds a grid of
 * portraits from feature data and creates a separate avatar for customization; picking a portrait
 * or confirming copies that avatar into the user data. The two panels slide past each other in
 * GoToContentParentAsync, and its Transitioning flag blocks input and repeat calls until a slide
 * ends. NameCharacter is static and is also used for renaming; it validates the entered name, then
 * starts either the save-and-download flow or the rename request.
 */
using PlatformIndependent;
using Port;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class InitialCharacterCreationMenu : GWMenu
{
	/// <summary>
	/// Holds the last name typed in the naming dialog, even a rejected one, so DefaultName offers
	/// it again the next time the dialog opens.
	/// </summary>
	private string EnteredName = string.Empty;
	/// <summary>
	/// Gap added between portraits both across and down the grid.
	/// </summary>
	public float PortraitSpacing = 20f;
	/// <summary>
	/// OnPush replaces this default with the customize panel's starting x, which is how far each
	/// panel slides off screen.
	/// </summary>
	private float ContentOffset = 1300f;
	public GameObject AvatarPortraitParent;
	public AvatarPortrait AvatarPortraitPrefab;
	public UISprite BackgroundArea;
	public GameObject DefaultAvatarContentParent;
	public GameObject CustomizeAvatarContentParent;
	public GameObject ReturnToDefaultAvatarsButtonObject;
	public GWMenuChild CustomizeHeroInitiallySelectedElement;
	public Avatar AvatarPrefab;
	public Transform CustomizedAvatarAnchor;
	public HeroCustomisationField[] CustomizationFields;
	private AvatarData[] InitialAvatarData;
	private int[] InitialAvatarKingdomIds;
	private AvatarPortrait[] AvatarPortraits;
	private bool Transitioning;
	private Avatar CustomizedUserAvatar;
	/// <summary>
	/// Set only once the slide to the customize panel has finished, and cleared as soon as a return
	/// is confirmed; it decides whether the back button leaves customization.
	/// </summary>
	private bool CustomizingAvatar;
	private int _customizationAvatarIndex;
	private const int AVATAR_PREMADE_NUM = 8;
	public const float AVATAR_SCALE = 1.875f;
	public static List<DropDownOptionsMenu.Option> DownloadDropDownOptions;

	public int CustomizationAvatarIndex
	{
		get
		{
			return _customizationAvatarIndex;
		}
		// Ignored until the portraits exist or when value is past the end. Otherwise it moves the
		// highlight from the old portrait to the new one.
		set
		{
			if (AvatarPortraits != null && value < AvatarPortraits.Length)
			{
				if (_customizationAvatarIndex >= 0 && _customizationAvatarIndex < AvatarPortraits.Length)
				{
					AvatarPortraits[_customizationAvatarIndex].SetHighlighted(false);
				}
				_customizationAvatarIndex = value;
				AvatarPortraits[_customizationAvatarIndex].SetHighlighted(true);
			}
		}
	}

	public override bool InputBlocked
	{
		get
		{
			return base.InputBlocked || Transitioning;
		}
	}

	/// <summary>
	/// Uses the name the player typed if there is one, otherwise the platform user name, and, when
	/// that is empty, a random name picked by the user's gender.
	/// </summary>
	private string DefaultName
	{
		get
		{
			if (string.IsNullOrEmpty(EnteredName))
			{
				string userName = PlatformManager.Inst.UserManager.GetUserName();
				if (userName == string.Empty)
				{
					userName = ((GWGameState.Inst.UserData.Gender != GenderType.FEMALE) ? GWGameState.Inst.UserData.RandomNameMale : GWGameState.Inst.UserData.RandomNameFemale);
				}
				return userName;
			}
			return EnteredName;
		}
	}

	public static int[] BACKUP_AVATAR_KINGDOMS = new int[8] { 3000, 3000, 3000, 3000, 3000, 3000, 3000, 3000 };
	public static int DownloadOption = 0;

	public override void OnPush()
	{
		// A missing avatar list becomes an array of nulls, which InitializeDefaultAvatarsContent
		// fills with random avatars.
		InitialAvatarData = GWGameState.Inst.Features.InitialAvatarData ?? new AvatarData[8];
		InitialAvatarKingdomIds = GWGameState.Inst.Features.InitialAvatarKingdomIds ?? BACKUP_AVATAR_KINGDOMS;
		// Read before any slide, so it records where the customize panel sits off screen.
		ContentOffset = CustomizeAvatarContentParent.transform.localPosition.x;
		InitializeDefaultAvatarsContent();
		InitializeCustomizeHeroContent();
		// Must run after the portraits are built, because the setter does nothing while
		// AvatarPortraits is null.
		CustomizationAvatarIndex = 0;
		SelectedElement = AvatarPortraits[CustomizationAvatarIndex];
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		if (InputBlocked)
		{
			return true;
		}
		// The West button customizes whichever portrait has focus; focus on anything else does
		// nothing.
		if (controllerEvent.Button == GameController.Buttons.West)
		{
			int portraitIndex = Array.FindIndex(AvatarPortraits, (AvatarPortrait el) => el == SelectedElement);
			if (portraitIndex >= 0)
			{
				SetCustomizeAvatarIndexAndCustomize(portraitIndex);
			}
			return true;
		}
		// Back is consumed even when not customizing, so it never reaches the base menu here.
		if (controllerEvent.IsBackButton)
		{
			if (CustomizingAvatar)
			{
				ReturnToDefaultAvatars();
			}
			return true;
		}
		return base.OnControllerEvent(controllerEvent);
	}

	private void InitializeDefaultAvatarsContent()
	{
		AvatarPortrait previousPortrait = null;
		// The grid holds only as many portraits as both arrays can supply.
		int portraitCount = Mathf.Min(InitialAvatarKingdomIds.Length, InitialAvatarData.Length);
		AvatarPortraits = new AvatarPortrait[portraitCount];
		int portraitsPerRow = Mathf.FloorToInt(BackgroundArea.width / AvatarPortraitPrefab.AvatarMask.width);
		int row = 0;
		int aboveIndex = 0;
		int depth = Panel.depth;
		for (int i = 0; i < portraitCount; i++)
		{
			if (InitialAvatarData[i] == null)
			{
				InitialAvatarData[i] = new AvatarData();
				InitialAvatarData[i].Randomize();
			}
			AvatarData avatarData = InitialAvatarData[i];
			string raceName = LocalizationMgr.GetText(string.Format("[{0}]", avatarData.Race.ToString().ToUpperInvariant()));
			KingdomData kingdomData = KingdomDataMgr.Inst.GetKingdomData(InitialAvatarKingdomIds[i]);
			// Unknown kingdom ids fall back to the Broken Spire kingdom for the portrait's art.
			if (kingdomData == null)
			{
				kingdomData = KingdomDataMgr.Inst.GetKingdomData(KingdomIds.BrokenSpire);
			}
			GameObject gameObject = HelperFunctions.CreatePoolableGameObject(AvatarPortraitPrefab.gameObject, AvatarPortraitParent.transform);
			if (gameObject == null)
			{
				Debug.LogError("Failed to create object");
				continue;
			}
			AvatarPortrait component = gameObject.GetComponent<AvatarPortrait>();
			component.Init(this);
			component.Init(avatarData, kingdomData.FileBase, raceName, depth);
			SetAvatarCustomizationIndexBtnEvent(component, i);
			// Portraits fill rows left to right. portraitsPerRow is how many fit across the
			// background. For example, with portraitsPerRow = 4, i = 5 sits in row 1, column 1.
			gameObject.transform.localPosition = new Vector3((component.AvatarMask.width + PortraitSpacing) * (i - row * portraitsPerRow), -(component.AvatarMask.height + PortraitSpacing) * row);
			// Vertical links join a portrait to the one a full row earlier, so with 4 per row, i =
			// 5 links up to 1.
			aboveIndex = i - portraitsPerRow;
			if (i >= portraitsPerRow && aboveIndex >= 0 && AvatarPortraits[aboveIndex] != null)
			{
				AvatarPortraits[aboveIndex].LinkDown = component;
				component.LinkUp = AvatarPortraits[aboveIndex];
			}
			// Counting starts at zero, so the row advances after the last column: with 4 per row,
			// after i = 3.
			if ((i + 1) % portraitsPerRow == 0)
			{
				row++;
			}
			// Horizontal links stay inside a row: with 4 per row, i = 4 starts a new row and is
			// not linked to 3.
			if (previousPortrait != null && i > 0 && i % portraitsPerRow != 0)
			{
				previousPortrait.LinkRight = component;
				component.LinkLeft = previousPortrait;
			}
			AvatarPortraits[i] = component;
			previousPortrait = component;
		}
	}

	private void InitializeCustomizeHeroContent()
	{
		GameObject gameObject = HelperFunctions.CreatePoolableGameObject(AvatarPrefab.gameObject, CustomizedAvatarAnchor);
		if (gameObject == null)
		{
			Debug.LogError("Failed to create AvatarObject for customization");
			return;
		}
		CustomizedUserAvatar = gameObject.GetComponent<Avatar>();
		// The scale is set before Init, and the customize panel starts hidden until CustomizeHero
		// slides it in.
		CustomizedUserAvatar.InitialScale = (AVATAR_SCALE);
		CustomizedUserAvatar.Init();
		CustomizeAvatarContentParent.SetActive(false);
	}

	private void SetAvatarCustomizationIndexBtnEvent(GWButton btn, int avatarIndex)
	{
		EventDelegate.Set(btn.OnClick, delegate
		{
			SetAvatarCustomizationIndex(avatarIndex);
		});
	}

	private void SetAvatarCustomizationIndex(int index)
	{
		CustomizationAvatarIndex = index;
		// With touch input, a tap picks the avatar and goes straight to naming; with a controller
		// it only moves the highlight.
		if (GameController.PrimaryController.CurrentInputType == GameController.InputType.Touch)
		{
			Continue();
		}
	}

	public void SetCustomizeAvatarIndexAndCustomize(int avatarIndex)
	{
		CustomizationAvatarIndex = avatarIndex;
		CustomizeHero();
	}

	public void CustomizeHero()
	{
		if (Transitioning)
		{
			return;
		}
		// The chosen premade avatar is copied into the user data before the customization fields
		// are re-initialized.
		GWGameState.Inst.UserData.SetAvatarData(InitialAvatarData[CustomizationAvatarIndex]);
		for (int i = 0; i < CustomizationFields.Length; i++)
		{
			CustomizationFields[i].Init();
		}
		// The default panel slides left by ContentOffset while the customize panel moves to x = 0.
		StartCoroutine(GoToContentParentAsync(DefaultAvatarContentParent, 0f - ContentOffset, CustomizeAvatarContentParent, 0.3f, OnCustomizeHeroShown));
	}

	public void OnCustomizeHeroShown()
	{
		ReturnToDefaultAvatarsButtonObject.SetActive(true);
		SelectedElement = CustomizeHeroInitiallySelectedElement;
		CustomizingAvatar = true;
	}

	public void ReturnToDefaultAvatars()
	{
		if (!Transitioning)
		{
			// Compares the edited avatar with the premade one it came from; only a changed avatar
			// triggers the warning.
			if (!GWGameState.Inst.UserData.AvatarData.IsSame(InitialAvatarData[CustomizationAvatarIndex]))
			{
				MessageDialog.ShowMessage("[WARNING]", "[HERO_CHANGES_WILL_BE_LOST]", "[CANCEL]", "[YES]", ReturnToDefaultAvatarsConfirm);
			}
			else
			{
				// Passing 1 takes the same path as confirming the warning dialog.
				ReturnToDefaultAvatarsConfirm(1);
			}
		}
	}

	private void ReturnToDefaultAvatarsConfirm(int results)
	{
		// A result of 0 means the dialog was cancelled, so the player stays on the customize
		// panel.
		if (results != 0)
		{
			CustomizingAvatar = false;
			ReturnToDefaultAvatarsButtonObject.SetActive(false);
			// Slides the customize panel back out to +ContentOffset and restores focus to the
			// current portrait afterward.
			StartCoroutine(GoToContentParentAsync(CustomizeAvatarContentParent, ContentOffset, DefaultAvatarContentParent, 0.3f, OnReturnToDefaultAvatars));
		}
	}

	private void OnReturnToDefaultAvatars()
	{
		SelectedElement = AvatarPortraits[CustomizationAvatarIndex];
	}

	public void Continue()
	{
		if (!Transitioning)
		{
			// Overwrites the user's avatar with the unedited premade one, unlike
			// CustomizationContinue, which keeps the edits.
			GWGameState.Inst.UserData.SetAvatarData(InitialAvatarData[CustomizationAvatarIndex]);
			NameCharacter(DefaultName, this);
		}
	}

	public void CustomizationContinue()
	{
		if (!Transitioning)
		{
			NameCharacter(DefaultName, this);
		}
	}

	public static void NameCharacter(string defaultName, InitialCharacterCreationMenu parentMenu, bool isRename = false)
	{
		MessageDialog.LayoutData layoutData = new MessageDialog.LayoutData();
		layoutData.DialogType = MessageDialog.LayoutData.DialogTypes.Input;
		layoutData.DefaultInputText = defaultName;
		layoutData.InputFieldCharacterLimit = 20;
		layoutData.InputFieldLength = 774;
		ulong allAssetDownloadSize = GWAssetManager.Inst.GetAllAssetDownloadSize(GWAssetManager.DownloadAllType.All);
		// The download choice is offered only when assets remain to download and this is not a
		// rename.
		if (allAssetDownloadSize > 0 && !isRename)
		{
			DownloadDropDownOptions = new List<DropDownOptionsMenu.Option>();
			DownloadDropDownOptions.Add(new DropDownOptionsMenu.Option(LocalizationMgr.GetText("[NO_DOWNLOAD]") + " - 0MB", delegate
			{
				SetDownloadOption(GWAssetManager.DownloadAllType.None);
			}));
			// Each label shows its download size as a megabyte figure with two decimals.
			DownloadDropDownOptions.Add(new DropDownOptionsMenu.Option(LocalizationMgr.GetText("[PARTIAL_DOWNLOAD]") + " - " + HelperFunctions.LocalizeFloat((float)GWAssetManager.Inst.GetAllAssetDownloadSize(GWAssetManager.DownloadAllType.Some) / 1048576f, '0', 2) + "MB", delegate
			{
				SetDownloadOption(GWAssetManager.DownloadAllType.Some);
			}));
			DownloadDropDownOptions.Add(new DropDownOptionsMenu.Option(LocalizationMgr.GetText("[FULL_DOWNLOAD]") + " - " + HelperFunctions.LocalizeFloat((float)GWAssetManager.Inst.GetAllAssetDownloadSize(GWAssetManager.DownloadAllType.All) / 1048576f, '0', 2) + "MB", delegate
			{
				SetDownloadOption(GWAssetManager.DownloadAllType.All);
			}));
			layoutData.DropDownOptions=DownloadDropDownOptions;
			// Renames cost gems unless a free rename is available; first-time naming adds no cost.
			layoutData.DropDownHelpButtonDelegate=() =>
			{
				GWMenuSuperSystem.Inst.LaunchDownloadHelpMenu();
			};
			SetDownloadOption(GWAssetManager.DownloadAllType.Some);
		}
		if (!HeroMenuTabPanelAppearance.FreeRenameHero && isRename)
		{
			layoutData.CurrencyCost=new List<GWButtonCurrency.RewardCost>
			{
				new GWButtonCurrency.RewardCost(RewardType.Gems, HeroMenuTabPanelAppearance.RenameHeroGemCost)
			};
		}
		MessageDialog.ShowMessage("[NAME_YOUR_CHARACTER]","[NAME_YOUR_CHARACTER_HELP]","[CANCEL]","[CONFIRM]",null,layoutData,delegate(int result, string nameResults)
		{
			// Only the confirm button, result 1, is handled. Checks run in order on the trimmed,
			// lower-cased name, and only the first failure is shown: for example, "ab_" fails the
			// length check before the character check.
			if (result == 1)
			{
				string enteredName = nameResults.Trim();
				string lowerName = enteredName.ToLower();
				bool tooShort = lowerName.Length < 4;
				bool hasInvalidCharacters = lowerName.Contains("_") || lowerName.Contains("[") || lowerName.Contains("]");
				bool isProfane = ProfanityCheck.IsProfane(lowerName);
				if (parentMenu != null)
				{
					parentMenu.EnteredName = enteredName;
				}
				if (tooShort)
				{
					MessageDialog.ShowMessage("[NAME_ERROR]", "[MUST_BE_4_CHARACTERS_LONG]", "[OK]");
				}
				else if (hasInvalidCharacters)
				{
					MessageDialog.ShowMessage("[NAME_ERROR]", "[NAME_HAS_INVALID_CHARACTERS]", "[OK]");
				}
				else if (isProfane)
				{
					MessageDialog.ShowMessage("[INVALID_NAME]", "[CHOSEN_NAME_IS_INVALID]", "[OK]");
				}
				else if (isRename)
				{
					GWGameState.Inst.StartCoroutine(RenameHeroAsync(enteredName));
				}
				else
				{
					GWGameState.Inst.StartCoroutine(SaveHeroAsync(enteredName));
				}
			}
		});
		SetDownloadOption(GWAssetManager.DownloadAllType.Some);
	}

	private static Coroutine SaveHeroData(string heroName)
	{
		return GWGameState.Inst.StartCoroutine(SaveHeroDataAsync(heroName));
	}

	private static IEnumerator SaveHeroDataAsync(string heroName)
	{
		// The name request finishes before the save request starts.
		yield return GWNameHeroLoader.DoRequest(heroName);
		yield return GWSaveHeroLoader.DoRequest();
	}

	private static IEnumerator SaveHeroAsync(string heroName)
	{
		// Waits behind a loading screen for the name and save requests, then reports whether the
		// saved avatar differs from the premade one it started from.
		yield return GWMenuSuperSystem.Inst.DoWithLoadingScreen(SaveHeroData(heroName));
		InitialCharacterCreationMenu initialCreationMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.FindMenuByType(typeof(InitialCharacterCreationMenu)) as InitialCharacterCreationMenu;
		if (initialCreationMenu != null && !GWGameState.Inst.UserData.AvatarData.IsSame(initialCreationMenu.InitialAvatarData[initialCreationMenu.CustomizationAvatarIndex]))
		{
			GoWUtilities.SendChangeAppearanceEvent(true);
		}
		switch (GWAssetManager.Inst.DownloadAllOption)
		{
		case GWAssetManager.DownloadAllType.None:
			GoWUtilities.SendOptionsEvent("assetDownload", "None");
			break;
		case GWAssetManager.DownloadAllType.Some:
			GoWUtilities.SendOptionsEvent("assetDownload", "Partial");
			break;
		case GWAssetManager.DownloadAllType.All:
			GoWUtilities.SendOptionsEvent("assetDownload", "Full");
			break;
		}
		// Any download choice starts asset loading; choosing none goes straight back to the world
		// map.
		if (GWAssetManager.Inst.DownloadAllOption != GWAssetManager.DownloadAllType.None)
		{
			GWMusicStateManager.Inst.State=GWMusicStateManager.eState.EVENT_WORLDMAP;
			GWAssetManager.Inst.InitAllAssets(false);
		}
		else
		{
			GWGameState.Inst.StartCoroutine(GWMenuSuperSystem.Inst.ReturnToWorldMap());
		}
	}

	/// <summary>
	/// Marks rename info for refresh before sending the rename request. A gem transaction event is
	/// sent only if the request did not fail and the rename was not free and had a positive cost.
	/// </summary>
	private static IEnumerator RenameHeroAsync(string newHeroName)
	{
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters.Add("Name", newHeroName);
		bool freeRename = HeroMenuTabPanelAppearance.FreeRenameHero;
		int renameHeroGemCost = HeroMenuTabPanelAppearance.RenameHeroGemCost;
		GWUserRenameGetInfoLoader.RequiresRefresh = true;
		yield return GWMenuSuperSystem.Inst.DoWithLoadingScreen(GWSimpleLoader.LoadAction("user_rename", parameters));
		if (!GWSimpleLoader.Inst.GetFailed() && !freeRename && renameHeroGemCost > 0)
		{
			GoWUtilities.SendTransactionEvent(new GenericObject("virtualCurrencies",new List<GenericObject>{DeltaDNA.CreateGemsVirtualCurrencyObject(HeroMenuTabPanelAppearance.RenameHeroGemCost)}),new GenericObject("items",new List<GenericObject>{DeltaDNA.CreateProductItemObject("RenameHero",1,"RENAME_HERO")}),"HeroMenu","REFRESH","RenameHero");
		}
	}

	/// <summary>
	/// Both panels tween on local x over duration with cubic ease-out; the exiting one is stopped
	/// and hidden when the wait ends. Transitioning stays set for the whole slide and is cleared
	/// before onComplete runs, so the callback may start another slide.
	/// </summary>
	private IEnumerator GoToContentParentAsync(GameObject exittingParent, float exittingEndXPos, GameObject enteringParent, float duration, Action onComplete = null)
	{
		if (Transitioning)
		{
			yield break;
		}
		Transitioning = true;
		iTween.Stop(exittingParent);
		iTween.Stop(enteringParent);
		enteringParent.SetActive(true);
		iTween.MoveTo(exittingParent, iTween.Hash("islocal", true, "x", exittingEndXPos, "time", duration, "easetype", iTween.EaseType.easeOutCubic));
		iTween.MoveTo(enteringParent, iTween.Hash("islocal", true, "x", 0f, "time", duration, "easetype", iTween.EaseType.easeOutCubic));
		yield return new WaitForSeconds(duration);
		iTween.Stop(exittingParent);
		exittingParent.SetActive(false);
		Transitioning = false;
		if (onComplete != null)
		{
			onComplete();
		}
	}

	/// <summary>
	/// Stores the choice, closes any open drop-down, and updates the input dialog's label. The
	/// label is looked up by the enum's integer value, so the list order None, Some, All built in
	/// NameCharacter must match that enum's numbering.
	/// </summary>
	private static void SetDownloadOption(GWAssetManager.DownloadAllType option)
	{
		GWAssetManager.Inst.DownloadAllOption = option;
		DropDownOptionsMenu dropDownOptionsMenu = GWMenuSuperSystem.Inst.PopupMenuSystem.FindMenuByType<DropDownOptionsMenu>();
		if (dropDownOptionsMenu != null)
		{
			GWMenuSuperSystem.Inst.PopupMenuSystem.RemoveMenu(dropDownOptionsMenu);
		}
		MessageDialogInput messageDialogInput = GWMenuSuperSystem.Inst.PopupMenuSystem.FindMenuByType(typeof(MessageDialogInput)) as MessageDialogInput;
		if (messageDialogInput != null && messageDialogInput.DropDownLabel != null && DownloadDropDownOptions != null && DownloadDropDownOptions[(int)option] != null)
		{
			messageDialogInput.DropDownLabel.TextId(DownloadDropDownOptions[(int)option].OptionName);
		}
	}
}
