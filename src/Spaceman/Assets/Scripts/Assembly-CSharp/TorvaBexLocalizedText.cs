// The game's localized text: a key resolved through I2 with replacement pairs filled in, set on a
// sibling TextMeshPro text, plus the registry that re-localizes every text when the language changes.
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;

/// <summary>
/// TorvaBexLocalizedTextLord calls Localize on each registered implementation when the language is
/// set.
/// </summary>
public interface TorvaBexLocalizedTextObject_Interface
{
    void Localize();
    void SetKey(string key);
    void ChangeFont();
}

/// <summary>
/// One substitution for a translated string: every occurrence of toReplace becomes the replacement
/// text.
/// </summary>
public class TorvaBexReplacementPair
{
    public string toReplace;
    public string replacement;
    public bool isTMPSprite;

    public TorvaBexReplacementPair(string toReplace, string replacement, bool isTMPSprite = false)
    {
        this.toReplace = toReplace;
        this.replacement = replacement;
        this.isTMPSprite = isTMPSprite;
    }

    public TorvaBexReplacementPair(string toReplace, int number) : this(toReplace, number.ToString())
    {
    }

    // Sprite replacements are given as localization terms naming the sprite tag.
    public string GetReplacementText()
    {
        // When the sprite term has no translation, the raw replacement is used as is; a null
        // replacement becomes an empty string.
        if (isTMPSprite && !string.IsNullOrEmpty(replacement))
        {
            string translated = LocalizationManager.GetTranslation(replacement);
            if (!string.IsNullOrEmpty(translated))
            {
                return translated;
            }
        }
        return replacement ?? "";
    }
}

/// <summary>
/// A font's position in baseFonts is its ID, and the entry at that ID in a language's list is its
/// replacement in that language.
/// </summary>
public class TorvaBexFontLibrary
{
    public List<TMP_FontAsset> baseFonts = new List<TMP_FontAsset>();
    public Dictionary<string, List<TMP_FontAsset>> languageFonts = new Dictionary<string, List<TMP_FontAsset>>();

    /// <summary>
    /// Unknown fonts are appended, so IDs follow the order in which fonts are first seen and never
    /// change while the library lives.
    /// </summary>
    public int GetBaseId(TMP_FontAsset font)
    {
        int index = baseFonts.IndexOf(font);
        if (index < 0)
        {
            baseFonts.Add(font);
            index = baseFonts.Count - 1;
        }
        return index;
    }

    /// <summary>
    /// Uses the current language's list when it has a non-null font at that ID; otherwise it
    /// returns the base font itself, or null for an ID outside baseFonts.
    /// </summary>
    public TMP_FontAsset GetReplacement_TMP_FONT(int baseId)
    {
        string language = LocalizationManager.CurrentLanguage ?? "";
        if (languageFonts.TryGetValue(language, out List<TMP_FontAsset> fonts) && baseId < fonts.Count && fonts[baseId] != null)
        {
            return fonts[baseId];
        }
        return baseId >= 0 && baseId < baseFonts.Count ? baseFonts[baseId] : null;
    }
}

public class TorvaBexLocalizedTextLord
{
    private static TorvaBexLocalizedTextLord _instance;

    public TorvaBexFontLibrary fontLib = new TorvaBexFontLibrary();
    private readonly List<TorvaBexLocalizedTextObject_Interface> _texts = new List<TorvaBexLocalizedTextObject_Interface>();

    public static TorvaBexLocalizedTextLord GetInstance()
    {
        if (_instance == null)
        {
            _instance = new TorvaBexLocalizedTextLord();
        }
        return _instance;
    }

    public void AddText(TorvaBexLocalizedTextObject_Interface text)
    {
        if (!_texts.Contains(text))
        {
            _texts.Add(text);
        }
    }

    public void OnLanguageSet()
    {
        // Drops entries that are null or whose Unity object was destroyed (Unity's == reports
        // those as null), then localizes from a copy, so a Localize that registers a new text does
        // not break the loop.
        _texts.RemoveAll(t => t == null || (t is Object o && o == null));
        foreach (TorvaBexLocalizedTextObject_Interface text in _texts.ToArray())
        {
            text.Localize();
        }
    }
}

public class TorvaBexLocalizedText : MonoBehaviour, TorvaBexLocalizedTextObject_Interface
{
    public enum FontBehavior
    {
        Localized,
        None
    }

    public string key;
    public FontBehavior fontBehavior = FontBehavior.Localized;
    public TextMeshProUGUI textMeshProUGUI;

    private TorvaBexReplacementPair[] _replacements = new TorvaBexReplacementPair[0];
    /// <summary>
    /// Stays -1 until ChangeFont first records the text's starting font; later calls reuse that ID,
    /// so a swapped-in language font is never taken for a new base font.
    /// </summary>
    private int _fontIndex = -1;
    private bool _initialized;

    private void Awake()
    {
        Init();
    }

    /// <summary>
    /// Runs once, from Awake or from the first SetKey or GetFontSize; it finds the sibling text,
    /// registers with the registry, and localizes at once only if a key is already set.
    /// </summary>
    public void Init()
    {
        if (_initialized)
        {
            return;
        }
        _initialized = true;
        if (textMeshProUGUI == null)
        {
            textMeshProUGUI = GetComponent<TextMeshProUGUI>();
        }
        TorvaBexLocalizedTextLord.GetInstance().AddText(this);
        if (!string.IsNullOrEmpty(key))
        {
            Localize();
        }
    }

    public void SetKey(string newKey)
    {
        SetKey(newKey, new TorvaBexReplacementPair[0]);
    }

    /// <summary>
    /// Init is called first so a text given a key before its Awake is still registered; Init may
    /// already localize, and Localize then runs again.
    /// </summary>
    public void SetKey(string newKey, params TorvaBexReplacementPair[] replacements)
    {
        key = newKey;
        _replacements = replacements ?? new TorvaBexReplacementPair[0];
        Init();
        Localize();
    }

    public void Localize()
    {
        if (textMeshProUGUI == null)
        {
            return;
        }
        // An empty key gives empty text before replacements; a key with no translation is shown as
        // the key itself.
        string text = "";
        if (!string.IsNullOrEmpty(key))
        {
            text = LocalizationManager.GetTranslation(key);
            if (string.IsNullOrEmpty(text))
            {
                text = key;
            }
        }
        // Pairs apply in order to the whole string, so a later pair also acts on text inserted by
        // an earlier one. Example: "Deal {0} damage" with ("{0}", 5) becomes "Deal 5 damage".
        foreach (TorvaBexReplacementPair pair in _replacements)
        {
            if (pair != null && !string.IsNullOrEmpty(pair.toReplace))
            {
                text = text.Replace(pair.toReplace, pair.GetReplacementText());
            }
        }
        textMeshProUGUI.text = text;
        ChangeFont();
    }

    public void ChangeFont()
    {
        if (fontBehavior == FontBehavior.None || textMeshProUGUI == null)
        {
            return;
        }
        TorvaBexFontLibrary lib = TorvaBexLocalizedTextLord.GetInstance().fontLib;
        if (_fontIndex < 0)
        {
            _fontIndex = lib.GetBaseId(textMeshProUGUI.font);
        }
        TMP_FontAsset font = lib.GetReplacement_TMP_FONT(_fontIndex);
        if (font != null)
        {
            textMeshProUGUI.font = font;
        }
    }

    public void ChangeToLocalizedFont()
    {
        ChangeFont();
    }

    /// <summary>
    /// Calls Init first so the text component is found even before Awake; returns 0 when there is
    /// none.
    /// </summary>
    public int GetFontSize()
    {
        Init();
        return textMeshProUGUI != null ? Mathf.RoundToInt(textMeshProUGUI.fontSize) : 0;
    }
}
