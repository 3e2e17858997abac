// Stand-in for the game's localization: a table of $words for the selected language.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

public class Localization
{
    public static Localization instance;

    /// <summary>
    /// The game's own words as its language files hold them (filled by the host before the
    /// language is set up); English in every language here.
    /// </summary>
    public static readonly Dictionary<string, string> LanguageFile = new();

    private readonly Dictionary<string, string> m_translations = new();
    private string m_language = "English";

    /// <summary>Makes the instance if there is none, and sets up the language.</summary>
    public static void SetLanguage(string language)
    {
        instance ??= new Localization();
        instance.SetupLanguage(language);
    }

    public string GetSelectedLanguage() => m_language;

    /// <summary>
    /// Selects a language and starts its table afresh from the game's language file: words
    /// mods added before are gone and must be added again.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool SetupLanguage(string language)
    {
        m_language = language;
        m_translations.Clear();
        foreach (var pair in LanguageFile) m_translations[pair.Key] = pair.Value;
        return true;
    }

    /// <summary>Adds or replaces a word; key is written without the leading $.</summary>
    public void AddWord(string key, string value) => m_translations[key] = value;

    /// <summary>Replaces every $word found in the table; unknown $words stay as they are.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text) || text.IndexOf('$') < 0) return text;
        var result = new StringBuilder(text.Length);
        int i = 0;
        while (i < text.Length)
        {
            if (text[i] != '$') { result.Append(text[i++]); continue; }
            int end = i + 1;
            while (end < text.Length && (char.IsLetterOrDigit(text[end]) || text[end] == '_')) end++;
            var key = text.Substring(i + 1, end - i - 1);
            if (key.Length > 0 && m_translations.TryGetValue(key, out var word)) result.Append(word);
            else result.Append(text, i, end - i);
            i = end;
        }
        return result.ToString();
    }

    /// <summary>Localizes text, then puts each localized word where {0}, {1}... stand.</summary>
    public string Localize(string text, params string[] words)
    {
        var result = Localize(text);
        for (int i = 0; i < words.Length; i++)
            result = result.Replace("{" + i + "}", Localize(words[i]));
        return result;
    }
}
