/*
 * Holds the shared constants for the ad bundle update: PlayerPrefs keys, platform folder prefixes,
 * per-language server hosts and file naming pieces, plus helpers that build bundle locations from
 * them. The static constructor fills urls with the four supported languages. GetPath and GetPath2
 * use the urls keys to decide whether a language is supported, and fall back to en when it is not.
 * Downloader reads the stored version keys and calls GetLanguage, GetOnlinePath and GetOnlinePath2
 * to locate the version and ad bundles. GetAdText gives the ad button caption for each language.
 */
#pragma warning disable 0414, 0219
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// 只要提供游戏简单功能，尽量保持AdUtils代码不变
/// </summary>
public static class AdUtils
{
    /// <summary>
    /// 这个是本地保存的当前广告包的版本， 初始为0
    /// </summary>
    public const string key_version = "PocketZoo_Version";

    /// <summary>
    /// 这个是本地保存的扫描到的最新的广告版本
    /// </summary>
    public const string key_latest  = "PocketZoo_Latest";

    /// <summary>
    /// 计算得来的语言
    /// 自动计算出语言，不需要人工确认
    /// 后台自动下载相应版本的广告包
    /// </summary>
    public const string key_language = "PocketZoo_Language";

    /// <summary>
    /// 获得内置版本的路径
    /// </summary>
    public const string local_android = "t_android";

    /// <summary>
    /// 获得android在线版本的路径  前缀
    /// </summary>
    public const string android     = "android";

    /// <summary>
    /// 获得内置ios的路径
    /// </summary>
    public const string local_ios   = "t_ios";

    /// <summary>
    /// 获得ios在线版本的路径
    /// </summary>
    public const string ios         = "ios";

    /// <summary>
    /// Only GetPath recognises this prefix, and it maps to one fixed file under the working
    /// directory whatever the type and language.
    /// </summary>
    public const string local_pc    = "t_pc";

    /// <summary>
    /// 获得电脑在线版本的路径
    /// </summary>
    public const string pc          = "pc";

    /// <summary>
    /// 搜索最大的广告数
    /// 2147483647
    /// </summary>
    public const int max_latest     = int.MaxValue;

    /// <summary>
    /// 默认初始版本是0
    /// </summary>
    public const int default_version= 0;

    /// <summary>
    /// 中文服务器地址
    /// </summary>
    public const string zh_url      = "cn.update.example";

    /// <summary>
    /// 英文服务器地址
    /// </summary>
    public const string en_url		= "global.update.example";

    /// <summary>
    /// 西班牙文服务器地址
    /// </summary>
    public const string es_url		= "global.update.example";
    /// <summary>
    /// es and ko share the en host, so zh is the only language sent to a separate server.
    /// </summary>
    public const string ko_url		= "global.update.example";
    /// <summary>
    /// 默认出问题的url
    /// </summary>
    public const string default_url = "http://www.maker.example";

    /// <summary>
    /// 如果有广告需要更新，后台可以下载； 仅此而已。 
    /// 
    /// </summary>
    public const string url_prefix  = "http://";

    /// <summary>
    /// 加载完成之后等待 完成的时间
    /// </summary>
    public const float default_wait = 3f;


    /// <summary>
    /// These codes are the keys of urls and the cases of GetAdText, and both treat any other
    /// language string as en.
    /// </summary>
    public const string language_zh = "zh";
    public const string language_en = "en";
    public const string language_es = "es";
    public const string language_ko = "ko";
    /// <summary>
    /// GetLanguage_ByLic compares the stored key_language value against nation_zh, ignoring case.
    /// </summary>
    public const string nation_zh = "cn";
    public const string nation_en = "us";

    /// <summary>
    /// 扩展名为包
    /// </summary>
    public const string bundle_ext  = "unity3d";

    /// <summary>
    /// version_name and ad_name form the type part of a bundle name, so GetOnlinePath(version_name,
    /// "en") ends in android_version_en.unity3d.
    /// </summary>
    public const string version_name = "version";
    public const string ad_name     = "ad";
    public const string button_name = "button";
    /// <summary>
    /// Downloader parses this as a float and compares it with the fourth column of the version file
    /// to decide whether to use the ad_new folder.
    /// </summary>
    public const string current_version = "2.5";
    /// <summary>
    /// tab separates the columns of the downloaded version text.
    /// </summary>
    public const char tab           = '\t';
    public const char newline       = '\n';
    /// <summary>
    /// 网址 自己确定国家的版本
    /// </summary>
    private static Dictionary<string, string> urls = new Dictionary<string, string>();
    private static Dictionary<string, int>    dg   = new Dictionary<string, int>();
    /// <summary>
    /// Runs once before the class is first used, so GetPath never sees an empty urls. Add throws on
    /// a duplicate key, so each language must appear exactly once.
    /// </summary>
    static AdUtils()
    {
        urls.Add(language_zh, zh_url);
        urls.Add(language_en, en_url);
        urls.Add(language_es, es_url);
        urls.Add(language_ko, ko_url);
    }

    /// <summary>
    /// 通过不同的语言 返回相应的自动加载文字
    /// </summary>
    /// <param name="lang"></param>
    /// <returns></returns>
    public static string GetAdText(string lang)
    {
        string text = string.Empty;
        switch (lang)
        {
            case language_zh:
                text = "了解更多";
                break;
            case language_es:
                text = "Aprender más";
                break;
            case language_ko:
                text = "자세히 알아보기";
                break;
            // en, every unknown code and null all fall through to the English caption.
            case language_en:
            default:
                text = "Learn more";
                break;
        }
        return text;
    }

    /// <summary>
    /// Always builds the built-in Android path, whatever platform is running: a jar:file location
    /// inside the package's assets/ad folder.
    /// </summary>
    public static string GetLocalPath(string type, string lang)
    {
        return GetPath(local_android, type, lang);
    }

    public static string GetOnlinePath(string type, string lang)
    {
        return GetPath(android, type, lang);
    }

    /// <summary>
    /// 得到文件的路径
    /// </summary>
    /// <param name="platform"></param>
    /// <param name="type"></param>
    /// <param name="lang"></param>
    /// <returns></returns>
    private static string GetPath(string platform, string type, string lang)
    {
        //如果语言类型，不在范围中，就设置为英文
        if (!urls.ContainsKey(lang))
        {
            lang = language_en;
        }

        if (platform == local_pc)
        {
            // Ignores type and lang. The PC build always reads ad.unity3d from the assetbundles/PC
            // folder under the working directory, with backslashes turned into forward slashes so
            // the file URL is valid.
            return "file://" + System.Environment.CurrentDirectory.Replace("\\", "/") + "/assetbundles/PC/ad.unity3d"; 
        }

        if (platform == pc)
        {
            return string.Format("{0}{1}/update/ad/{2}_{3}_{4}.{5}", url_prefix, urls[lang], pc, type, lang, bundle_ext);
        }

        if (platform == local_android)
        {
            return string.Format("jar:file://{0}!/assets/ad/{1}_{2}_{3}.{4}", Application.dataPath, android, type, lang, bundle_ext);
        }

        if (platform == android)
        {
            return string.Format("{0}{1}/update/ad/{2}_{3}_{4}.{5}", url_prefix, urls[lang], android, type, lang, bundle_ext);
        }

        if (platform == local_ios)
        {
            return string.Format("file:///{0}/Raw/ad/{1}_{2}_{3}.{4}", Application.dataPath, ios, type, lang, bundle_ext);
        }

        if (platform == ios)
        {
            return string.Format("{0}{1}/update/ad/{2}_{3}_{4}.{5}", url_prefix, urls[lang], ios, type, lang, bundle_ext);
        }

        // An unrecognised platform string gives an empty path instead of throwing.
        return string.Empty;
    }

    /// <summary>
    /// Uses the same naming as GetPath but under update/ad_new, and only for the online android and
    /// ios prefixes. Any other platform gives an empty string.
    /// </summary>
    private static string GetPath2(string platform, string type, string lang)
    {
        //如果语言类型，不在范围中，就设置为英文
        if (!urls.ContainsKey(lang))
        {
            lang = language_en;
        }

        if (platform == android)
        {
            return string.Format("{0}{1}/update/ad_new/{2}_{3}_{4}.{5}", url_prefix, urls[lang], android, type, lang, bundle_ext);
        }

        if (platform == ios)
        {
            return string.Format("{0}{1}/update/ad_new/{2}_{3}_{4}.{5}", url_prefix, urls[lang], ios, type, lang, bundle_ext);
            
        }

        return string.Empty;
    }

    public static string GetOnlinePath2(string type, string lang)
    {
        return GetPath2(android, type, lang);
    }

    /// <summary>
    /// 得到语言 
    /// </summary>
    /// <returns></returns>
    public static string GetLanguage()
    {
        // Converts the language enum from Homepage_UGUI into its string form with EnumTool.
        return EnumTool.EnumtoString(Homepage_UGUI.GetLocalLang());
    }

    /// <summary>
    /// A stored key_language takes priority over the device language. An empty value falls back to
    /// GetLanguage, "cn" in any letter case maps to zh, and any other stored value, "us" included,
    /// maps to en.
    /// </summary>
    public static string GetLanguage_ByLic(){
        string language = PlayerPrefs.GetString(key_language, string.Empty);
        if (string.IsNullOrEmpty(language))
        {
            return GetLanguage();
        }

        if (language.ToLower() == nation_zh)
        {
            return language_zh;
        }

        return  language_en;
    }

    /// <summary>
    /// 获得唯一设备ID
    /// </summary>
    /// <returns></returns>
    public static string GetDeviceID()
    {
        return SystemInfo.deviceUniqueIdentifier;
    }
}
