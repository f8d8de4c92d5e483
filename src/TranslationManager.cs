/*
 * A lazily created, lock-guarded singleton holding an id-to-text table loaded from the
 * tab-separated "Translations" text resource. LoadLanguage reads language names from the header
 * row, picks the column for the given language or falls back to English, and fills the table from
 * the data rows. GetText returns an entry, or logs an error and returns the key prefixed with "!".
 */
using System.Text.RegularExpressions;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;
using UnityEngine;
using System;


public class TranslationManager
{
	private static TranslationManager instance = null;
	private readonly Dictionary<string, string> idsToText = new Dictionary<string, string>();
	public SystemLanguage usedLanguage { get; private set; }
	
	private TranslationManager() {}
	private static readonly object _lock = new object();

	public string GetText(string key)
	{
		if
		(
			key != null
			&&
			idsToText.ContainsKey(key)
		)
		{
			return idsToText[key];
		}

		Debug.LogError("No entry for '" + key + "'");
		return "!" + key;
	}

	public string GetTextOneWordPerLine(string key)
	{
		string retVal = GetText(key);
		return retVal.Replace(" ", "\n");
	}

	public static TranslationManager Instance
	{
		get
		{
			if (instance == null)
			{
				lock (_lock)
				{
					if (instance == null)
					{
						instance = new TranslationManager();
					}
				}
			}

			return instance;
		}
	}

	public void LoadLanguage(SystemLanguage systemLanguage)
	{
		usedLanguage = systemLanguage;
		
		string[] lines = MiscUtilities.GetLinesFromTextResource("Translations");
		string[] languageIds = Regex.Split(lines[0], "\t");
		
		int columnIndex = -1;
		// Column 0 holds ids. An English column becomes the fallback, and an exact match replaces
		// it; if neither exists, columnIndex stays -1 and split[-1] throws
		// IndexOutOfRangeException.
		for (int a = 1; a < languageIds.Length; a++)
		{
			if (languageIds[a] == "English" && columnIndex == -1)
				columnIndex = a;
				
			if (languageIds[a] == systemLanguage.ToString())
			{
				columnIndex = a;
				break;
			}
		}
			
		// Rows 0 and 1 are not read as entries; data starts at index 2, and empty lines are
		// skipped.
		for (int i = 2; i < lines.Length; i++)
		{
			if (lines[i].Length == 0)
				continue;
			
			string[] split = Regex.Split(lines[i], "\t");
			string id = split[0];
			
			string text = split[columnIndex].Replace("<br>", "\n");

			if (idsToText.ContainsKey(id))
				Debug.LogWarning("Language " + systemLanguage + " contains duplicate entry for " + id);

			// A later duplicate replaces the earlier one after the warning; the table is never
			// cleared, so loading another language keeps ids that the new load doesn't contain.
			idsToText[id] = text;
		}
	}
}
