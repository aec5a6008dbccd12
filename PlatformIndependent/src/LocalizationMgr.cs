/*
 * Holds the string table for the current language and turns keys and format strings into display
 * text. Setting Language reloads Entries through LoadLanguage: it tries a downloaded JSON asset
 * first, then a bundled Resources asset, then falls back to the system language. It also sets the
 * Culture used by the number formatters. GetText and GetTextNonParams resolve bracketed keys
 * through GetEntry, which prefers console-specific variants, and FixupEntry rewrites button tags
 * for the current platform. Inst creates the single instance on first use and loads English at
 * once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Dalnorex.Core;
using UnityEngine;

public class LocalizationMgr
{
	/// <summary>
	/// Each element that parses as an int becomes a localized number; the rest go through GetText
	/// without parameters. For example, {"12", "[KEY]"} gives the formatted 12 followed by the
	/// entry for [KEY].
	/// </summary>
	public static string[] GetText(string[] fmts)
	{
		List<string> localizedTexts = new List<string>();
		int number;
		foreach (string fmt in fmts)
		{
			if (int.TryParse(fmt, out number))
			{
				localizedTexts.Add(HelperFunctions.LocalizeInt(number));
			}
			else
			{
				localizedTexts.Add(LocalizationMgr.GetText(fmt, new object[0]));
			}
		}
		return localizedTexts.ToArray();
	}

	public static string GetText(string fmt, params object[] parms)
	{
		// An empty params array leaves parmsCopy null, so GetTextNonParams takes its no-parameter
		// path.
		object[] parmsCopy = null;
		if (parms != null && parms.Length > 0)
		{
			parmsCopy = new object[parms.Length];
			Array.Copy(parms, parmsCopy, parms.Length);
		}
		return LocalizationMgr.GetTextNonParams(fmt, parmsCopy);
	}

	public static string GetTextNonParams(string fmt, object[] parms = null)
	{
		if (fmt == null || fmt.Length == 0)
		{
			return string.Empty;
		}
		LocalizationMgr inst = LocalizationMgr.Inst;
		if (parms == null || parms.Length == 0)
		{
			// Only text wrapped in square brackets is looked up as a key; any other text is
			// returned unchanged.
			if (fmt.Length > 0 && fmt[0] == '[' && fmt[fmt.Length - 1] == ']')
			{
				return inst.GetEntry(fmt);
			}
			return fmt;
		}
		else
		{
			string result = fmt;
			if (fmt[0] == '[' && fmt[fmt.Length - 1] == ']')
			{
				result = inst.GetEntry(fmt);
			}
			// Parameter i+1 fills both the %N and {N} forms. Example: an entry "Win %1 of {2}"
			// with parms {3, 5} becomes "Win 3 of 5". A null parameter becomes empty text.
			int parmCount = parms.Length;
			for (int i = 0; i < parmCount; i++)
			{
				string percentPlaceholder = string.Format("%{0}", i + 1);
				string bracePlaceholder = string.Format("{{{0}}}", i + 1);
				string parmText = (parms[i] == null) ? string.Empty : parms[i].ToString();
				result = result.Replace(percentPlaceholder, parmText).Replace(bracePlaceholder, parmText);
			}
			return result;
		}
	}

	public CultureInfo Culture { get; private set; }

	public static LocalizationMgr Inst
	{
		get
		{
			if (LocalizationMgr._Inst == null)
			{
				// Creating the instance sets English, which runs LoadLanguage immediately. The
				// first access can therefore touch Resources and the asset manager.
				LocalizationMgr._Inst = new LocalizationMgr();
				LocalizationMgr._Inst.Language = LocalizationMgr.Languages.English;
			}
			return LocalizationMgr._Inst;
		}
		private set
		{
			LocalizationMgr._Inst = value;
		}
	}

	public bool DownloadingAdditionalLocalization { get; private set; }

	public LocalizationMgr.Languages Language
	{
		get
		{
			return this._Language;
		}
		set
		{
			// Every assignment reloads, even of the current language, and LocalizationLoaded
			// records whether the load succeeded.
			this._Language = value;
			this.LocalizationLoaded = this.LoadLanguage();
		}
	}

	public bool LocalizationLoaded { get; private set; }

	public string LanguageSuffix
	{
		get
		{
			// Each language has a two-letter code; English and any other value give en.
			switch (this.Language)
			{
			case LocalizationMgr.Languages.French:
				return "fr";
			case LocalizationMgr.Languages.Italian:
				return "it";
			case LocalizationMgr.Languages.German:
				return "de";
			case LocalizationMgr.Languages.Spanish:
				return "es";
			case LocalizationMgr.Languages.Russian:
				return "ru";
			case LocalizationMgr.Languages.Chinese:
				return "zh";
			case LocalizationMgr.Languages.Japanese:
				return "ja";
			case LocalizationMgr.Languages.Korean:
				return "ko";
			}
			return "en";
		}
	}

	public string GetFilename()
	{
		return LocalizationMgr.GetFilename(this.Language);
	}

	public static string GetFilename(LocalizationMgr.Languages localizationLanaguage)
	{
		// Appends the enum name, such as French, to a fixed path under Localization. LoadLanguage
		// adds .json for the asset manager and uses the bare path for Resources.
		return string.Format("Localization/GemsOfWar_{0}", localizationLanaguage);
	}

	public bool LoadLanguage()
	{
		this.Entries = new Dictionary<string, string>();
		string assetFilename = this.GetFilename() + ".json";
		// The downloaded asset is tried only when the asset manager and an initialised
		// StorageManager both exist. Otherwise, or when that load fails, the bundled Resources
		// copy is used.
		if (GWAssetManager.Inst == null || PlatformIndependent.StorageManager.Inst == null || !PlatformIndependent.StorageManager.Inst.IsInitialised || !GWAssetManager.Inst.Load<Dictionary<string, string>>(assetFilename, out this.Entries, false))
		{
			TextAsset textAsset = Resources.Load<TextAsset>(this.GetFilename());
			if (textAsset == null)
			{
				// With no bundled file either, this switches to the system language, or to English
				// when that language is not available, by setting Language again. That reruns this
				// method, and its nested result is returned.
				LocalizationMgr.Languages systemLanguage = LocalizationMgr.GetSystemLanguage();
				if (!LocalizationMgr.IsLanguageAvailable(systemLanguage))
				{
					systemLanguage = LocalizationMgr.Languages.English;
				}
				Debug.Log(string.Format("Local localization file null, getting default system language ({0})", systemLanguage.ToString()), null);
				if (GWLocalizationMgr.Inst != null)
				{
					GWLocalizationMgr.Inst.Language = systemLanguage;
				}
				else
				{
					this.Language = systemLanguage;
				}
				return this.LocalizationLoaded;
			}
			this.Entries = GWJson.DeserializeObject<Dictionary<string, string>>(textAsset.text);
		}
		// A null or empty table deletes the saved asset and reports failure; Culture keeps its
		// previous value.
		if (this.Entries == null || this.Entries.Count == 0)
		{
			Debug.LogError(string.Format("Failed to load entries for localization. Deleting saved file: {0}", assetFilename), null);
			GWAssetManager.Inst.DeleteAsset(assetFilename);
			return false;
		}
		// Example: Russian is index 5 of LocalizationCode, giving ru-RU for number formatting.
		string localizationCodeForLanguage = LocalizationMgr.GetLocalizationCodeForLanguage(this.Language);
		this.Culture = new CultureInfo(localizationCodeForLanguage);
		if (GWGameState.Inst.MessageMgr != null)
		{
			GWGameState.Inst.MessageMgr.ApplyLocalization();
		}
		return true;
	}

	private IEnumerator AddAdditionalTextAsync(string locCode)
	{
		// The DownloadingAdditionalLocalization flag stops a second run from starting while one is
		// in progress. It is cleared only when a run reaches its end.
		if (this.DownloadingAdditionalLocalization)
		{
			yield break;
		}
		this.DownloadingAdditionalLocalization = true;
		// Waits a frame at a time until storage is initialised and the asset manager has loaded
		// its initial assets.
		while (GWAssetManager.Inst == null || PlatformIndependent.StorageManager.Inst == null || !PlatformIndependent.StorageManager.Inst.IsInitialised || !GWAssetManager.Inst.InitialAssetsLoaded)
		{
			yield return null;
		}
		locCode = locCode.Replace("-", "_");
		GWAssetManager am = GWAssetManager.Inst;
		Dictionary<string, string> downloadedLocalization = null;
		string assetFilename = this.GetFilename() + ".json";
		// Downloads the current language's JSON and then merges it. Existing keys are overwritten
		// and new keys added; entries absent from the download remain.
		yield return am.UpdateAsset(assetFilename, true, false, false, true, true, false);
		am.Load<Dictionary<string, string>>(assetFilename, out downloadedLocalization, false);
		if (downloadedLocalization != null)
		{
			this.ParseLocalizationTextAsset(downloadedLocalization);
		}
		else
		{
			Debug.LogWarning("Failed to get additional localization", null);
		}
		this.DownloadingAdditionalLocalization = false;
		yield break;
	}

	private void ParseLocalizationTextAsset(Dictionary<string, string> localizationAsset)
	{
		foreach (KeyValuePair<string, string> keyValuePair in localizationAsset)
		{
			this.AddOrUpdateEntry(keyValuePair.Key, keyValuePair.Value);
		}
	}

	private void ParseLocalizationTextAsset(TextAsset localizationAsset)
	{
		this.ParseLocalizationTextAsset(localizationAsset.text);
	}

	private void ParseLocalizationTextAsset(string localizationAsset)
	{
		// Escapes ampersands before XML parsing so they are read as literal text; an entity
		// already escaped, such as "&amp;", gets escaped a second time.
		localizationAsset = localizationAsset.Replace("&", "&amp;");
		// Expects a TextLibrary root. Each child with a non-empty tag attribute becomes an entry
		// keyed by that tag; children without one are skipped.
		XmlNode xmlNode = XmlNodeUtil.LoadMainNodeFromText(localizationAsset, "TextLibrary");
		if (xmlNode != null)
		{
			XmlNodeList childNodes = xmlNode.ChildNodes;
			for (int i = 0; i < childNodes.Count; i++)
			{
				XmlNode entryNode = childNodes[i];
				string tag = entryNode.GetAttribute("tag", string.Empty);
				if (!string.IsNullOrEmpty(tag))
				{
					string entryText = entryNode.GetStringFrom(string.Empty);
					this.AddOrUpdateEntry(tag, entryText);
				}
			}
		}
	}

	public void AddOrUpdateEntry(string id, string text)
	{
		// Empty ids and empty texts are ignored, so an update never blanks out an entry. Entries
		// must already be non-null.
		if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(text))
		{
			return;
		}
		if (this.Entries.ContainsKey(id))
		{
			this.Entries[id] = text;
		}
		else
		{
			this.Entries.Add(id, text);
		}
	}

	public string LocalizeInt(int i)
	{
		// N0 groups thousands and shows no decimals: 1234567 gives 1,234,567 under en-US and
		// 1.234.567 under de-DE. While Culture is still null, formatting uses the current thread
		// culture.
		return i.ToString("N0", this.Culture);
	}

	public string LocalizeFloat(float f, char formatChar = '#', int decimalPlaces = 2)
	{
		// Builds "0." followed by decimalPlaces copies of formatChar. The default, 0.##, turns
		// 3.456 into 3.46 and 3.5 into 3.5; formatChar '0' gives 0.00, so 3.5 becomes 3.50. Zero
		// or fewer places uses the general format.
		string format = (decimalPlaces <= 0) ? string.Empty : ("0." + new string(formatChar, decimalPlaces));
		return f.ToString(format, this.Culture);
	}

	public string LocalizeDouble(double f, char formatChar = '#', int decimalPlaces = 2)
	{
		// Uses the same format rules as LocalizeFloat, applied to doubles.
		string format = (decimalPlaces <= 0) ? string.Empty : ("0." + new string(formatChar, decimalPlaces));
		return f.ToString(format, this.Culture);
	}

	public string GetEntry(string locId)
	{
		bool entryFound;
		return this.GetEntry(locId, out entryFound);
	}

	public string GetEntry(string locId, out bool entryFound)
	{
		if (string.IsNullOrEmpty(locId))
		{
			entryFound = false;
			return string.Empty;
		}
		bool usingController = GameController.PrimaryController != null && GameController.PrimaryController.CurrentInputType == GameController.InputType.Controller;
		// Console variants are tried when a controller is the current input, or when the plain key
		// is missing. Example: [PLAY] becomes [CONSOLE_PLAY], then [CONSOLE_PS4_PLAY] on
		// Platforms.PS4 or [CONSOLE_X1_PLAY] on any other platform, each used only if present.
		if (usingController || (this.Entries != null && !this.Entries.ContainsKey(locId)))
		{
			string consoleLocId = locId.Replace("[", "[CONSOLE_");
			if (this.Entries != null && this.Entries.ContainsKey(consoleLocId))
			{
				// A platform-specific key is considered only after the generic console key has
				// been found.
				if (GWGameState.Inst.Platform == GoWApplication.Platforms.PS4)
				{
					string ps4LocId = consoleLocId.Replace("[CONSOLE_", "[CONSOLE_PS4_");
					if (this.Entries.ContainsKey(ps4LocId))
					{
						consoleLocId = ps4LocId;
					}
				}
				else
				{
					string xboxLocId = consoleLocId.Replace("[CONSOLE_", "[CONSOLE_X1_");
					if (this.Entries.ContainsKey(xboxLocId))
					{
						consoleLocId = xboxLocId;
					}
				}
				entryFound = true;
				return this.FixupEntry(this.Entries[consoleLocId]);
			}
		}
		// A key found nowhere is itself returned as the text, through FixupEntry, with entryFound
		// false.
		if (this.Entries != null && this.Entries.ContainsKey(locId))
		{
			entryFound = true;
			return this.FixupEntry(this.Entries[locId]);
		}
		entryFound = false;
		return this.FixupEntry(locId);
	}

	private string FixupEntry(string entry)
	{
		// Normalizes the typographic ellipsis, quotes, dash and non-breaking space to plain forms,
		// and turns the two-character sequence backslash-n into a newline.
		entry = entry.Replace("…", "...");
		entry = entry.Replace("\\n", "\n");
		entry = entry.Replace("‘", "'");
		entry = entry.Replace("’", "'");
		entry = entry.Replace("–", "-");
		entry = entry.Replace("\u00a0", " ");
		// The platform checks run before the keyboard check, so keyboard input on Platforms.PS4 or
		// Platforms.Switch still gets those platforms' tags. No replacement output contains a
		// later pattern, so the sequential Replace calls never chain into one another.
		if (GWGameState.Inst.Platform == GoWApplication.Platforms.PS4)
		{
			entry = entry.Replace("<A>", "<PS4_X>");
			entry = entry.Replace("<B>", "<PS4_CIRCLE>");
			entry = entry.Replace("<X>", "<PS4_SQUARE>");
			entry = entry.Replace("<Y>", "<PS4_TRIANGLE>");
			entry = entry.Replace("<L1>", "<PS4_L1>");
			entry = entry.Replace("<R1>", "<PS4_R1>");
			entry = entry.Replace("<RS>", "<PS4_RS>");
		}
		else if (GWGameState.Inst.Platform == GoWApplication.Platforms.Switch)
		{
			entry = entry.Replace("<A>", "<SWITCH_A>");
			entry = entry.Replace("<B>", "<SWITCH_B>");
			// X and Y are swapped between the generic and Switch tags, and the Xbox-or-keyboard
			// branch below swaps them back.
			entry = entry.Replace("<X>", "<SWITCH_Y>");
			entry = entry.Replace("<Y>", "<SWITCH_X>");
			entry = entry.Replace("<L1>", "<SWITCH_L1>");
			entry = entry.Replace("<R1>", "<SWITCH_R1>");
			entry = entry.Replace("<RS>", "<SWITCH_RS>");
		}
		else if (GWGameState.Inst.Platform == GoWApplication.Platforms.XboxOne || (GameController.PrimaryController != null && GameController.PrimaryController.CurrentInputType == GameController.InputType.Keyboard))
		{
			entry = entry.Replace("<PS4_X>", "<A>");
			entry = entry.Replace("<PS4_CIRCLE>", "<B>");
			entry = entry.Replace("<PS4_SQUARE>", "<X>");
			entry = entry.Replace("<PS4_TRIANGLE>", "<Y>");
			entry = entry.Replace("<PS4_L1>", "<L1>");
			entry = entry.Replace("<PS4_R1>", "<R1>");
			entry = entry.Replace("<PS4_RS>", "<RS>");
			entry = entry.Replace("<SWITCH_A>", "<A>");
			entry = entry.Replace("<SWITCH_B>", "<B>");
			entry = entry.Replace("<SWITCH_X>", "<Y>");
			entry = entry.Replace("<SWITCH_Y>", "<X>");
			entry = entry.Replace("<SWITCH_L1>", "<L1>");
			entry = entry.Replace("<SWITCH_R1>", "<R1>");
			entry = entry.Replace("<SWITCH_RS>", "<RS>");
		}
		else
		{
			// Any other platform without keyboard input strips every button tag.
			entry = entry.Replace("<PS4_X>", string.Empty);
			entry = entry.Replace("<PS4_CIRCLE>", string.Empty);
			entry = entry.Replace("<PS4_SQUARE>", string.Empty);
			entry = entry.Replace("<PS4_TRIANGLE>", string.Empty);
			entry = entry.Replace("<PS4_L1>", string.Empty);
			entry = entry.Replace("<PS4_R1>", string.Empty);
			entry = entry.Replace("<PS4_RS>", string.Empty);
			entry = entry.Replace("<SWITCH_A>", string.Empty);
			entry = entry.Replace("<SWITCH_B>", string.Empty);
			entry = entry.Replace("<SWITCH_X>", string.Empty);
			entry = entry.Replace("<SWITCH_Y>", string.Empty);
			entry = entry.Replace("<SWITCH_L1>", string.Empty);
			entry = entry.Replace("<SWITCH_R1>", string.Empty);
			entry = entry.Replace("<SWITCH_RS>", string.Empty);
			entry = entry.Replace("<A>", string.Empty);
			entry = entry.Replace("<B>", string.Empty);
			entry = entry.Replace("<X>", string.Empty);
			entry = entry.Replace("<Y>", string.Empty);
			entry = entry.Replace("<L1>", string.Empty);
			entry = entry.Replace("<R1>", string.Empty);
			entry = entry.Replace("<RS>", string.Empty);
		}
		LocalizationMgr.Languages language = this.Language;
		// Chinese text turns any button tags still present into emoji markup.
		if (language == LocalizationMgr.Languages.Chinese)
		{
			if (this.ControllerEmojiIconNames == null)
			{
				// The tag table is built once and cached. Its form falls back to a fixed pattern
				// when the provider is not a BasicEmojiProvider, and later changes to the provider
				// are not picked up.
				BasicEmojiProvider basicEmojiProvider = EmojiMgr.GetControllerIconProvider() as BasicEmojiProvider;
				string emojiOutputForm = "~!{0}~!";
				if (basicEmojiProvider != null)
				{
					emojiOutputForm = basicEmojiProvider.EmojiOutputForm;
				}
				this.ControllerEmojiIconNames = new Dictionary<string, string>(21)
				{
					{
						"<PS4_X>",
						string.Format(emojiOutputForm, "ps4_x")
					},
					{
						"<PS4_CIRCLE>",
						string.Format(emojiOutputForm, "ps4_circle")
					},
					{
						"<PS4_SQUARE>",
						string.Format(emojiOutputForm, "ps4_square")
					},
					{
						"<PS4_TRIANGLE>",
						string.Format(emojiOutputForm, "ps4_triangle")
					},
					{
						"<PS4_L1>",
						string.Format(emojiOutputForm, "ps4_l1")
					},
					{
						"<PS4_R1>",
						string.Format(emojiOutputForm, "ps4_r1")
					},
					{
						"<PS4_RS>",
						string.Format(emojiOutputForm, "ps4_rstick")
					},
					{
						"<A>",
						string.Format(emojiOutputForm, "xb1_a")
					},
					{
						"<B>",
						string.Format(emojiOutputForm, "xb1_b")
					},
					{
						"<X>",
						string.Format(emojiOutputForm, "xb1_x")
					},
					{
						"<Y>",
						string.Format(emojiOutputForm, "xb1_y")
					},
					{
						"<L1>",
						string.Format(emojiOutputForm, "xb1_l1")
					},
					{
						"<R1>",
						string.Format(emojiOutputForm, "xb1_r1")
					},
					{
						"<RS>",
						string.Format(emojiOutputForm, "xb1_rstick")
					},
					{
						"<SWITCH_A>",
						string.Format(emojiOutputForm, "switch_a")
					},
					{
						"<SWITCH_B>",
						string.Format(emojiOutputForm, "switch_b")
					},
					{
						"<SWITCH_X>",
						string.Format(emojiOutputForm, "switch_x")
					},
					{
						"<SWITCH_Y>",
						string.Format(emojiOutputForm, "switch_y")
					},
					{
						"<SWITCH_L1>",
						string.Format(emojiOutputForm, "switch_l1")
					},
					{
						"<SWITCH_R1>",
						string.Format(emojiOutputForm, "switch_r1")
					},
					{
						"<SWITCH_RS>",
						string.Format(emojiOutputForm, "switch_rstick")
					}
				};
			}
			using (Dictionary<string, string>.Enumerator enumerator = this.ControllerEmojiIconNames.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<string, string> keyValuePair = enumerator.Current;
					entry = entry.Replace(keyValuePair.Key, keyValuePair.Value);
				}
				return entry;
			}
		}
		return entry;
	}

	public bool EntryExists(string locId)
	{
		// Unlike GetEntry, this checks only the exact key, with no console variants.
		return this.Entries != null && this.Entries.ContainsKey(locId);
	}

	public string FormatStringForConsole(string fixupString)
	{
		// Runs any text, not just table entries, through the same cleanup and button-tag
		// rewriting.
		return this.FixupEntry(fixupString);
	}

	public static bool IsLanguageAvailable(LocalizationMgr.Languages checkLanguage)
	{
		return LocalizationMgr.IsLanguageAvailable((int)checkLanguage);
	}

	public static bool IsLanguageAvailable(int languageIndex)
	{
		// The index must be in range and flagged true. With the current table, Japanese (7),
		// Korean (8) and Count (9) all return false.
		return languageIndex >= 0 && languageIndex < LocalizationMgr.LanguagesAvailable.Length && LocalizationMgr.LanguagesAvailable[languageIndex];
	}

	public static LocalizationMgr.Languages GetSystemLanguage()
	{
		// All three Chinese variants map to Chinese; any language not listed maps to English.
		switch (Application.systemLanguage)
		{
		case SystemLanguage.French:
			return LocalizationMgr.Languages.French;
		case SystemLanguage.Italian:
			return LocalizationMgr.Languages.Italian;
		case SystemLanguage.German:
			return LocalizationMgr.Languages.German;
		case SystemLanguage.Spanish:
			return LocalizationMgr.Languages.Spanish;
		case SystemLanguage.Russian:
			return LocalizationMgr.Languages.Russian;
		case SystemLanguage.ChineseSimplified:
		case SystemLanguage.ChineseTraditional:
		case SystemLanguage.Chinese:
			return LocalizationMgr.Languages.Chinese;
		case SystemLanguage.Japanese:
			return LocalizationMgr.Languages.Japanese;
		case SystemLanguage.Korean:
			return LocalizationMgr.Languages.Korean;
		default:
			return LocalizationMgr.Languages.English;
		}
	}

	public static int CountLanguagesAvailable()
	{
		// Counts the true flags, which gives seven with the current table.
		int i = 0;
		int availableCount = 0;
		while (i < LocalizationMgr.LanguagesAvailable.Length)
		{
			if (LocalizationMgr.LanguagesAvailable[i])
			{
				availableCount++;
			}
			i++;
		}
		return availableCount;
	}

	public static bool IsLanguageUpdateAvailable()
	{
		// Asks the asset manager whether the current language's JSON needs downloading.
		string assetName = LocalizationMgr.GetFilename(LocalizationMgr.Inst.Language) + ".json";
		return GWAssetManager.Inst.AssetNeedsDownloading(assetName, false);
	}

	public static Coroutine UpdateCurrentLanguage(bool showDownloadingNotification = false)
	{
		return LocalizationMgr.UpdateNewLanguage(LocalizationMgr.Inst.Language, showDownloadingNotification);
	}

	public static Coroutine UpdateNewLanguage(LocalizationMgr.Languages newLanguage, bool showDownloadingNotification = false)
	{
		Debug.Log("Updating new language: " + newLanguage, null);
		// Returns null for an unavailable language; otherwise it returns the coroutine of the
		// asset update. Neither Language nor Entries changes here.
		if (!LocalizationMgr.IsLanguageAvailable(newLanguage))
		{
			return null;
		}
		string assetName = LocalizationMgr.GetFilename(newLanguage) + ".json";
		return GWAssetManager.Inst.UpdateAsset(assetName, true, false, false, true, showDownloadingNotification, true);
	}

	public void FindUniqueCharactersForAllLanguages()
	{
		// Diagnostic only. Logs the unique characters of each language's PC file, then a combined
		// set for English through Russian (indices 0 to 5). Missing files are logged and skipped.
		for (int i = 0; i < (int)LocalizationMgr.Languages.Count; i++)
		{
			LocalizationMgr.Languages language = (LocalizationMgr.Languages)i;
			string platform = "PC";
			string path = string.Format("Localization/GemsOfWar_{0}_{1}", platform, language);
			TextAsset textAsset = Resources.Load<TextAsset>(path);
			if (textAsset == null)
			{
				Debug.Log("Cannot Find file for " + language.ToString(), null);
			}
			else
			{
				string uniqueCharacters = HelperFunctions.FindUniqueCharactersInString(textAsset.text, true, true);
				Debug.Log(string.Concat(new object[]
				{
					language,
					" Unique Characters = \"",
					uniqueCharacters,
					"\""
				}), null);
			}
		}
		string inputString = string.Empty;
		for (int j = 0; j <= (int)LocalizationMgr.Languages.Russian; j++)
		{
			LocalizationMgr.Languages language = (LocalizationMgr.Languages)j;
			string platform = "PC";
			string path = string.Format("Localization/GemsOfWar_{0}_{1}", platform, language);
			TextAsset textAsset = Resources.Load<TextAsset>(path);
			if (textAsset == null)
			{
				Debug.Log("Cannot Find file for " + language.ToString(), null);
			}
			else
			{
				string uniqueCharacters = HelperFunctions.FindUniqueCharactersInString(textAsset.text, true, true);
				inputString += uniqueCharacters;
			}
		}
		Debug.Log("EFIGSR Character Set = " + HelperFunctions.FindUniqueCharactersInString(inputString, true, true), null);
	}

	public static string GetLocalizationCodeForLanguage(LocalizationMgr.Languages language)
	{
		// Out-of-range values, such as Count, fall back to en-US.
		if ((int)language < 0 || LocalizationMgr.LocalizationCode == null || (int)language >= LocalizationMgr.LocalizationCode.Length)
		{
			return "en-US";
		}
		return LocalizationMgr.LocalizationCode[(int)language];
	}

	private static LocalizationMgr _Inst = null;

	/// <summary>
	/// Replaced wholesale by every LoadLanguage, so any reference held to an older table stops
	/// reflecting the current language.
	/// </summary>
	public Dictionary<string, string> Entries;

	private Dictionary<string, string> ControllerEmojiIconNames;

	/// <summary>
	/// Writing this field directly skips LoadLanguage; only the Language property reloads.
	/// </summary>
	public LocalizationMgr.Languages _Language;

	/// <summary>
	/// Indexed by Languages value, in enum order, in parallel with LocalizationCode.
	/// </summary>
	public static readonly bool[] LanguagesAvailable = new bool[]
	{
		true,
		true,
		true,
		true,
		true,
		true,
		true,
		false,
		false
	};

	public static readonly string[] LocalizationCode = new string[]
	{
		"en-US",
		"fr-FR",
		"it-IT",
		"de-DE",
		"es-ES",
		"ru-RU",
		"zh-CN",
		"ja-JP",
		"ko-KR"
	};

	/// <summary>
	/// The order matters. Values index LanguagesAvailable and LocalizationCode,
	/// FindUniqueCharactersForAllLanguages stops its second loop at Russian, and Count serves both
	/// as the length and as GWLocalizationMgr's not-yet-set marker.
	/// </summary>
	public enum Languages
	{
		English,
		French,
		Italian,
		German,
		Spanish,
		Russian,
		Chinese,
		Japanese,
		Korean,
		Count
	}
}
