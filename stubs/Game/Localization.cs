// Stand-in for the game's assembly (Localization): plain, words per language, "$token" replaced in text.
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class Localization
{
    private static Localization s_instance;
    private static readonly Regex Token = new Regex(@"\$[A-Za-z0-9_]+");
    private readonly Dictionary<string, Dictionary<string, string>> m_words = new Dictionary<string, Dictionary<string, string>>();
    private readonly string m_language = "English";

    public static Localization instance => s_instance ??= new Localization();

    // Each "$token" known in the current language becomes its word; unknown ones stay as they are.
    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text) || !m_words.TryGetValue(m_language, out var words)) return text;
        return Token.Replace(text, m => words.TryGetValue(m.Value.Substring(1), out string word) ? word : m.Value);
    }

    // Host/Jotunn-facing; keys are taken with or without the leading "$".
    public void AddWords(string language, IDictionary<string, string> words)
    {
        Dictionary<string, string> into = Words(language);
        foreach (KeyValuePair<string, string> word in words)
            into[word.Key.TrimStart('$')] = word.Value;
    }

    private Dictionary<string, string> Words(string language)
    {
        if (!m_words.TryGetValue(language, out var words)) m_words[language] = words = new Dictionary<string, string>();
        return words;
    }
}
