using System.Collections.Generic;
using System.Text;

/// <summary>
/// Checks player-entered text (names, guild messages) against a list of offensive words, and for
/// characters the game's labels cannot show as plain text.
/// </summary>
public static class ProfanityCheck
{
	/// <summary>
	/// Stems that are offensive wherever they appear inside a word.
	/// </summary>
	private static readonly string[] BannedStems =
	{
		"fuck", "shit", "cunt", "bitch", "whore", "nigger", "nigga", "faggot", "motherf", "asshole",
	};

	/// <summary>
	/// Words that are only offensive on their own, since they also occur inside harmless words
	/// (class, cocktail, therapist).
	/// </summary>
	private static readonly HashSet<string> BannedWords = new HashSet<string>
	{
		"ass", "arse", "dick", "cock", "piss", "fag", "twat", "wank", "wanker", "slut", "bastard",
		"prick", "rape", "rapist", "retard", "dildo", "penis", "vagina", "tits", "boobs", "porn",
	};

	/// <summary>
	/// Lower-cases the text, reads common digit and symbol stand-ins as letters ("5h1t"), then
	/// checks each word, and each run of single letters read as one word ("f.u.c.k").
	/// </summary>
	public static bool IsProfane(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return false;
		}

		string normalized = Normalize(text);
		List<string> words = new List<string>();
		StringBuilder currentWord = new StringBuilder();
		foreach (char c in normalized)
		{
			if (char.IsLetter(c))
			{
				currentWord.Append(c);
			}
			else if (currentWord.Length > 0)
			{
				words.Add(currentWord.ToString());
				currentWord.Length = 0;
			}
		}
		if (currentWord.Length > 0)
		{
			words.Add(currentWord.ToString());
		}

		StringBuilder singleLetters = new StringBuilder();
		foreach (string word in words)
		{
			if (BannedWords.Contains(word) || ContainsBannedStem(word))
			{
				return true;
			}

			if (word.Length == 1)
			{
				singleLetters.Append(word);
				continue;
			}
			if (IsBannedRun(singleLetters))
			{
				return true;
			}
			singleLetters.Length = 0;
		}

		return IsBannedRun(singleLetters);
	}

	private static bool IsBannedRun(StringBuilder singleLetters)
	{
		if (singleLetters.Length < 2)
		{
			return false;
		}
		string run = singleLetters.ToString();
		return BannedWords.Contains(run) || ContainsBannedStem(run);
	}

	/// <summary>
	/// Square brackets start the labels' colour and markup codes, and control characters other
	/// than line breaks cannot be shown.
	/// </summary>
	public static bool HasInvalidCharacters(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return false;
		}

		foreach (char c in text)
		{
			if (c == '[' || c == ']')
			{
				return true;
			}
			if (char.IsControl(c) && c != '\n' && c != '\r')
			{
				return true;
			}
		}
		return false;
	}

	private static bool ContainsBannedStem(string letters)
	{
		for (int i = 0; i < BannedStems.Length; i++)
		{
			if (letters.Contains(BannedStems[i]))
			{
				return true;
			}
		}
		return false;
	}

	private static string Normalize(string text)
	{
		StringBuilder builder = new StringBuilder(text.Length);
		foreach (char c in text.ToLowerInvariant())
		{
			switch (c)
			{
				case '0': builder.Append('o'); break;
				case '1': builder.Append('i'); break;
				case '!': builder.Append('i'); break;
				case '3': builder.Append('e'); break;
				case '4': builder.Append('a'); break;
				case '@': builder.Append('a'); break;
				case '5': builder.Append('s'); break;
				case '$': builder.Append('s'); break;
				case '7': builder.Append('t'); break;
				default: builder.Append(c); break;
			}
		}
		return builder.ToString();
	}
}
