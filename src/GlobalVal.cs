/*
 * Holds the app's shared state in static fields: lookup tables that ReadXml fills from
 * lang/ui.xml, the language list and per-slot flags, the trial and mode flags, and the current
 * language. ReadXml rebuilds the four tables on each successful read. The current language is kept
 * in two private fields, and the SetCurLang overloads always update both. The audio language
 * choice is kept in PlayerPrefs instead, as one comma-joined string.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security;
using Mono.Xml;

/// <summary>
/// 全局变量: the texts and sound paths of lang/ui.xml, the languages, trial mode and the mode the
/// activation screen was opened in.
/// </summary>
public static class GlobalVal
{
    //界面文字 id -> langid -> text
    public static Dictionary<string, Dictionary<string, string>> dicuitext = new Dictionary<string, Dictionary<string, string>>();
    //动物解说 name -> langid -> path
    public static Dictionary<string, Dictionary<string, string>> dicaudio_path = new Dictionary<string, Dictionary<string, string>>();
    //动物叫声 name -> path
    public static Dictionary<string, string> dicroar_path = new Dictionary<string, string>();
    //模型朝向 name -> degrees
    public static Dictionary<string, float> dicroation = new Dictionary<string, float>();

    //界面语言
    public static List<string> alllanguage = new List<string> { "en", "zh", "es", "ko" };
    /// <summary>
    /// Both arrays have ten slots; in newlangueSelected, slots 2, 5, 8 and 9 start true.
    /// </summary>
    public static bool[] langueDownloaded = new bool[10];
    public static bool[] newlangueSelected = { false, false, true, false, false, true, false, false, true, true };
    public static Langue audiolang = Langue.none;

    //试玩: only the trial cards show until the app is activated
    public static bool btry = true;
    public static Mode mode = Mode.normal;

    static string[] trycards = { "Bear", "Tiger" };
    static Langue curlang = Langue.none;
    static string curlangname = string.Empty;

    /// <summary>
    /// Reads lang/ui.xml from the package, afresh on each call, before returning.
    /// </summary>
    public static void ReadXml()
    {
        // A jar:file URL with "!/" names an entry inside the application's package archive, here
        // assets/lang/ui.xml.
        string path = "jar:file://" + Application.dataPath + "!/assets/lang/ui.xml";
        WWW www = new WWW(path);
        // The loop spins until the request completes, so the calling thread is held for the whole
        // read.
        while (!www.isDone) { }
        // On a failed read the error is logged and the tables keep their previous contents,
        // because clearing happens only after this check.
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError(www.error);
            return;
        }

        dicuitext.Clear();
        dicaudio_path.Clear();
        dicroar_path.Clear();
        dicroation.Clear();

        SecurityParser sp = new SecurityParser();
        sp.LoadXml(www.text);
        SecurityElement root = sp.ToXml();
        // Sections without children are skipped because Children is null for them; section tags
        // other than the four below are ignored, and a repeated id or name overwrites the earlier
        // entry.
        foreach (SecurityElement section in root.Children)
        {
            if (section.Children == null)
            {
                continue;
            }
            foreach (SecurityElement se in section.Children)
            {
                switch (section.Tag)
                {
                    case "uitext":
                        dicuitext[se.Attribute("id")] = ReadLangs(se, "Content");
                        break;
                    case "audio":
                        dicaudio_path[se.Attribute("name")] = ReadLangs(se, "path");
                        break;
                    case "roar":
                        dicroar_path[se.Attribute("name")] = se.Attribute("path");
                        break;
                    case "rotation":
                        // The degree is parsed with the invariant culture, so "90.5" reads the
                        // same under any device locale; a value that is not a number throws and
                        // leaves the tables partly filled.
                        dicroation[se.Attribute("name")] = float.Parse(se.Attribute("degree"), CultureInfo.InvariantCulture);
                        break;
                }
            }
        }
    }

    static Dictionary<string, string> ReadLangs(SecurityElement se, string attr)
    {
        Dictionary<string, string> dic = new Dictionary<string, string>();
        if (se.Children != null)
        {
            foreach (SecurityElement child in se.Children)
            {
                // Each child element adds one entry: a child with langid "zh" maps "zh" to the
                // value of its attr attribute.
                dic[child.Attribute("langid")] = child.Attribute(attr);
            }
        }
        return dic;
    }

    public static void SetCurLang(Langue lang)
    {
        curlang = lang;
        // The enum and the name are set together so that GetCurLang and GetCurLangName stay in
        // step.
        curlangname = EnumTool.EnumtoString(lang);
    }

    public static void SetCurLang(string langname)
    {
        curlang = EnumTool.StringtoEnum(langname);
        curlangname = langname;
    }

    public static Langue GetCurLang()
    {
        return curlang;
    }

    /// <summary>
    /// Empty until a language is set.
    /// </summary>
    public static string GetCurLangName()
    {
        return curlangname;
    }

    public static void SetAudioLang(string[] langnames)
    {
        PlayerPrefs.SetString("AudioLang", string.Join(",", langnames));
    }

    public static string[] GetAudioLang()
    {
        // Empty entries are dropped, so a key that was never set, read as an empty string, yields
        // an empty array; ["en", "zh"] is stored as "en,zh" and read back as the same two names.
        return PlayerPrefs.GetString("AudioLang").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
    }

    public static bool CheckifTry(string cardname)
    {
        // Only "Bear" and "Tiger" pass, compared exactly and with case, so "bear" does not.
        return Array.IndexOf(trycards, cardname) >= 0;
    }
}
