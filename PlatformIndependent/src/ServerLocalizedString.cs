using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Text the server sends in several languages: en_US, plus one field per other locale named by
/// language and region (such as "fr_FR"), which are kept by name and picked by the current
/// language's suffix.
/// </summary>
public class ServerLocalizedString
{
	public string en_US;

	/// <summary>
	/// The locale fields other than en_US, as sent.
	/// </summary>
	[JsonExtensionData]
	private Dictionary<string, JToken> OtherLocales;

	/// <summary>
	/// Set through OverrideLocalisedString; when not null it is returned in place of the server
	/// text.
	/// </summary>
	[JsonIgnore]
	private string OverrideText;

	public ServerLocalizedString()
	{
	}

	/// <summary>
	/// Returns the text for the current language. When that language has none, the English text
	/// is returned if useFallbackLanguage is set, else an empty string; sendErrorIfNotFound reports
	/// the missing text.
	/// </summary>
	public string GetLocalisedString(bool sendErrorIfNotFound = true, bool useFallbackLanguage = true)
	{
		if (OverrideText != null)
		{
			return OverrideText;
		}

		string localisedText = GetStringForCurrentLanguage();
		if (!string.IsNullOrEmpty(localisedText))
		{
			return localisedText;
		}

		if (sendErrorIfNotFound)
		{
			Port.GoWUtilities.SendError("ServerLocalizedString has no text for language " + LocalizationMgr.Inst.Language + " (en_US: '" + en_US + "')", string.Empty, "report_error");
		}

		if (useFallbackLanguage && en_US != null)
		{
			return en_US;
		}

		return string.Empty;
	}

	public void OverrideLocalisedString(string text)
	{
		OverrideText = text;
	}

	public string GetEnglishString()
	{
		return en_US ?? string.Empty;
	}

	private string GetStringForCurrentLanguage()
	{
		if (LocalizationMgr.Inst.Language == LocalizationMgr.Languages.English)
		{
			return en_US;
		}

		if (OtherLocales == null)
		{
			return null;
		}

		// A locale field is named language_REGION, e.g. "fr_FR" for the suffix "fr".
		string languagePrefix = LocalizationMgr.Inst.LanguageSuffix + "_";
		foreach (KeyValuePair<string, JToken> locale in OtherLocales)
		{
			if (locale.Key.StartsWith(languagePrefix, StringComparison.OrdinalIgnoreCase) && locale.Value != null && locale.Value.Type == JTokenType.String)
			{
				string localeText = (string)locale.Value;
				if (!string.IsNullOrEmpty(localeText))
				{
					return localeText;
				}
			}
		}

		return null;
	}
}
