/*
 * Holds one text in eight languages and converts implicitly to the string for the active language.
 * That language is a shared static id, found on the first conversion from Unity's system language,
 * then the UI culture, then the current culture, else English; Next steps through the ids.
 */
using System.Globalization;
using UnityEngine;

[System.Serializable]
public struct MultiLang {
    public string English;

    public string Chinese;

    public string French;

    public string German;

    public string Japanese;

    public string Korean;

    public string Polish;

    public string Russian;

    /// <summary>
    /// Shared language id: 0 English, 1 Chinese, 2 Polish, 3 Russian, 4 Japanese, 5 French, 6
    /// German, 7 Korean; -1 means not yet resolved.
    /// </summary>
    public static int RegionId = -1;

    /// <summary>
    /// All three Chinese variants map to 1; other languages give -1 so the caller tries the next
    /// source.
    /// </summary>
    private static int UnityLangToId(SystemLanguage unityLang)
    {
        switch (unityLang)
        {
            case SystemLanguage.ChineseTraditional:
            case SystemLanguage.ChineseSimplified:
            case SystemLanguage.Chinese:
                return 1;
            case SystemLanguage.English:
                return 0;
            case SystemLanguage.Polish:
                return 2;
            case SystemLanguage.Russian:
                return 3;
            case SystemLanguage.Japanese:
                return 4;
            case SystemLanguage.French:
                return 5;
            case SystemLanguage.German:
                return 6;
            case SystemLanguage.Korean:
                return 7;
            default:
                return -1;
        }
    }

    /// <summary>
    /// Same ids keyed by two-letter ISO codes; null or unlisted codes give -1.
    /// </summary>
    private static int IsoLangToId(string isoCode)
    {
        if (isoCode != null) {
            switch (isoCode) {
                case "en":
                    return 0;
                case "zh":
                    return 1;
                case "pl":
                    return 2;
                case "ru":
                    return 3;
                case "ja":
                    return 4;
                case "fr":
                    return 5;
                case "de":
                    return 6;
                case "ko":
                    return 7;
            }
        }
        return -1;
    }

    public static implicit operator string(MultiLang l)
    {
        var id = RegionId;
        if (id == -1) {
            // A failed lookup stores -1 so the next check runs; the last fallback stores 0, so
            // detection runs once.
            id = RegionId = UnityLangToId(Application.systemLanguage);
            if (id == -1)
                id = RegionId = IsoLangToId(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
            if (id == -1)
                id = RegionId = IsoLangToId(CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
            if (id == -1)
                id = RegionId = 0;
            Debug.Log("Region set to " + id);
        }
        string txt = null;
        switch (id)
        {
            default:
                txt = l.English;
                break;
            case 1:
                txt = l.Chinese;
                break;
            case 2:
                txt = l.Polish;
                break;
            case 3:
                txt = l.Russian;
                break;
            case 4:
                txt = l.Japanese;
                break;
            case 5:
                txt = l.French;
                break;
            case 6:
                txt = l.German;
                break;
            case 7:
                txt = l.Korean;
                break;
        }
        // An empty translation falls back to English.
        if (string.IsNullOrEmpty(txt))
            txt = l.English;
        return txt;
    }

    /// <summary>
    /// Increments and wraps at 8: 7 becomes 0, and unset -1 becomes 0.
    /// </summary>
    public static void Next()
    {
        RegionId = ++RegionId % 8;
    }
}
