/*
 * Swaps the fonts used by UI text when the game language changes. Each FontHolder ties a reference
 * UIFont to one resource path per group of languages. SetFont loads the font for the new language
 * from Resources, under FONT_RESOURCES_DIRECTORY, and installs it as that reference font's
 * replacement. The static previousLanguage records the last language applied, so switching within
 * the shared English, French, Italian, German and Spanish group skips the reload.
 * GWLocalizationMgr.UpdateFont calls SetFont through Inst, which Awake assigns.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GWFontManager : MonoBehaviour
{
	public static GWFontManager Inst { get; private set; }

	private void Awake()
	{
		GWFontManager.Inst = this;
	}

	public void SetFont()
	{
		LocalizationMgr.Languages language = GWLocalizationMgr.Inst.Language;
		this.SetFont(language);
	}

	public void SetFont(LocalizationMgr.Languages newLanguage)
	{
		if (this.FontList == null)
		{
			return;
		}
		// Languages in the shared group need no reload. Because previousLanguage starts as
		// English, a first call with English, French, Italian, German or Spanish loads nothing at
		// all.
		if (this.DoesFontLanguageMatch(GWFontManager.previousLanguage, newLanguage))
		{
			GWFontManager.previousLanguage = newLanguage;
			return;
		}
		// The cache lives for this call only, so holders that share a path load that font once.
		Dictionary<string, UIFont> loadedFonts = new Dictionary<string, UIFont>();
		for (int i = 0; i < this.FontList.Length; i++)
		{
			UIFont referenceFont = this.FontList[i].ReferenceFont;
			if (!(referenceFont == null))
			{
				// Example: switching to Russian reads RussianFileLocation and prefixes it with
				// FONT_RESOURCES_DIRECTORY.
				string fontPath = GWFontManager.FONT_RESOURCES_DIRECTORY + this.FontList[i].GetStringForLanguage(newLanguage);
				UIFont font = null;
				if (loadedFonts.ContainsKey(fontPath))
				{
					font = loadedFonts[fontPath];
				}
				else
				{
					font = Resources.Load<UIFont>(fontPath);
					if (font != null)
					{
						loadedFonts.Add(fontPath, font);
					}
				}
				// A failed load leaves the existing replacement in place, and previousLanguage
				// still advances below.
				if (font != null && referenceFont.replacement != font)
				{
					referenceFont.replacement = font;
				}
			}
		}
		GWFontManager.previousLanguage = newLanguage;
	}

	/// <summary>
	/// Returns true when the two values are equal, or when both are in the English, French,
	/// Italian, German, Spanish group. For example, (French, German) is true, while (English,
	/// Russian) and (Russian, Chinese) are false.
	/// </summary>
	public bool DoesFontLanguageMatch(LocalizationMgr.Languages a, LocalizationMgr.Languages b)
	{
		if (a == b)
		{
			return true;
		}
		switch (a)
		{
		case LocalizationMgr.Languages.English:
		case LocalizationMgr.Languages.French:
		case LocalizationMgr.Languages.Italian:
		case LocalizationMgr.Languages.German:
		case LocalizationMgr.Languages.Spanish:
			switch (b)
			{
			case LocalizationMgr.Languages.English:
			case LocalizationMgr.Languages.French:
			case LocalizationMgr.Languages.Italian:
			case LocalizationMgr.Languages.German:
			case LocalizationMgr.Languages.Spanish:
				return true;
			}
			break;
		}
		return false;
	}

	public void OnDestroy()
	{
	}

	public const string FONT_RESOURCES_DIRECTORY = "Prefabs/Fonts/";

	public GWFontManager.FontHolder[] FontList;

	protected static LocalizationMgr.Languages previousLanguage = LocalizationMgr.Languages.English;

	[Serializable]
	public struct FontHolder
	{
		/// <summary>
		/// Russian, Chinese, Japanese and Korean each have their own path. Every other value,
		/// English and Count included, falls back to EFIGSFileLocation.
		/// </summary>
		public string GetStringForLanguage(LocalizationMgr.Languages language)
		{
			string fileLocation = null;
			switch (language)
			{
			case LocalizationMgr.Languages.Russian:
				fileLocation = this.RussianFileLocation;
				break;
			case LocalizationMgr.Languages.Chinese:
				fileLocation = this.SimplifiedChineseFileLocation;
				break;
			default:
				if (language != LocalizationMgr.Languages.Japanese)
				{
					if (language != LocalizationMgr.Languages.Korean)
					{
						fileLocation = this.EFIGSFileLocation;
					}
					else
					{
						fileLocation = this.KoreanFileLocation;
					}
				}
				else
				{
					fileLocation = this.JapaneseFileLocation;
				}
				break;
			}
			return fileLocation;
		}

		public UIFont ReferenceFont;

		public string EFIGSFileLocation;

		public string RussianFileLocation;

		public string SimplifiedChineseFileLocation;

		public string JapaneseFileLocation;

		public string KoreanFileLocation;
	}
}
