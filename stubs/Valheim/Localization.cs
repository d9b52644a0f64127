// Stand-in for the game's Localization: replaces "$token" words with the selected language's texts (falling back to English) from tables the host fills.
using System.Collections.Generic;
using System.Text;

public partial class Localization
{
    private static Localization m_instance;

    private readonly Dictionary<string, Dictionary<string, string>> m_tables = new Dictionary<string, Dictionary<string, string>>();
    private string m_language = "English";

    public static Localization instance => m_instance ?? (m_instance = new Localization());

    public string GetSelectedLanguage() => m_language;

    /// <summary>Adds or replaces a word; key is written without the "$".</summary>
    public void AddWord(string key, string text, string language = "English")
    {
        if (string.IsNullOrEmpty(key)) return;
        if (!m_tables.TryGetValue(language, out var table)) m_tables[language] = table = new Dictionary<string, string>();
        table[key.TrimStart('$')] = text ?? "";
    }

    /// <summary>Selects a language; its words are used from now on.</summary>
    public bool SetupLanguage(string language)
    {
        if (string.IsNullOrWhiteSpace(language)) return false;
        m_language = language.Trim();
        return true;
    }

    /// <summary>Each "$token" (letters, digits, underscores) becomes its text; unknown tokens stay as written.</summary>
    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text) || text.IndexOf('$') < 0) return text;
        var sb = new StringBuilder();
        int i = 0;
        while (i < text.Length)
        {
            if (text[i] != '$')
            {
                sb.Append(text[i++]);
                continue;
            }
            int end = i + 1;
            while (end < text.Length && (char.IsLetterOrDigit(text[end]) || text[end] == '_')) end++;
            string key = text.Substring(i + 1, end - i - 1);
            sb.Append(key.Length > 0 && TryTranslate(key, out string word) ? word : text.Substring(i, end - i));
            i = end;
        }
        return sb.ToString();
    }

    private bool TryTranslate(string key, out string word)
    {
        word = null;
        return m_tables.TryGetValue(m_language, out var table) && table.TryGetValue(key, out word)
            || m_tables.TryGetValue("English", out table) && table.TryGetValue(key, out word);
    }
}
