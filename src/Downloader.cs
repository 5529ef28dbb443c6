/*
 * Checks for and fetches updated ad bundles in the background. Awake reads the stored version and
 * latest counters and builds the online version and ad paths for the device language. Start waits
 * default_wait plus half a second and then runs Download. Download fetches the version bundle,
 * reads the server version and an optional minimum app version from it, and downloads the ad
 * bundle only when the server version is newer, recording success in PlayerPrefs. Progress and
 * errors are appended to the text field.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.UI;

/// <summary>
/// 广告辅助类
/// </summary>
public class Downloader : MonoBehaviour
{
    private AssetBundle bundle1;
    private AssetBundle bundle2;
    private int version;
    /// <summary>
    /// Number of completed version checks. Each check uses latest + 1 as its cache version, so a
    /// copy cached by an earlier successful check is not reused.
    /// </summary>
    private int latest;
    private int ver_infile = AdUtils.default_version;
    private string lang = string.Empty;
    private string ver_path;
    private string ad_path;

    public Text text;

    void Awake()
    {
        version = PlayerPrefs.GetInt(AdUtils.key_version, AdUtils.default_version);
        latest  = PlayerPrefs.GetInt(AdUtils.key_latest, AdUtils.default_version);
        text.text = string.Empty;
        
        lang    = AdUtils.GetLanguage();
        text.text += string.Format("Nation = {0}", lang);


        ver_path = AdUtils.GetOnlinePath(AdUtils.version_name, lang);
        ad_path  = AdUtils.GetOnlinePath(AdUtils.ad_name, lang);

        DontDestroyOnLoad(this.gameObject);
        // The parent is kept as well, so this object must have a parent or Awake throws.
        DontDestroyOnLoad(this.gameObject.transform.parent.gameObject);
    }

    IEnumerator Start()
    {
        yield return new WaitForSeconds(AdUtils.default_wait + 0.5f);
        yield return StartCoroutine(Download());
        
    }

    IEnumerator Download()
    {
        text.text += string.Format("Network type : {0}", Application.internetReachability);
        // Only a local area network connection, such as Wi-Fi, goes ahead; mobile data or no
        // network skips the update.
        if (Application.internetReachability != NetworkReachability.ReachableViaLocalAreaNetwork)
        {
            yield break;
        }

        Debug.Log(string.Format("Latest = {0} version = {1}, ver_path = {2}", latest, version, ver_path));

        text.text += string.Format("Begin to download latest = {0}, ver_path = {1}", latest + 1, ver_path);

        using (WWW www = WWW.LoadFromCacheOrDownload(ver_path, latest + 1))
        {
            yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.Log(www.error);
                text.text += string.Format(" Download version.unity3d due to {0}", www.error);
                yield break;            
            }

            bundle1 = www.assetBundle;
            TextAsset ta = bundle1.mainAsset as TextAsset;
            // Example: the text 7\tx\ty\t2.0 gives ver_infile 7, and since 2.5 >= 2.0 the ad path
            // switches to the ad_new folder. With three or fewer columns, the original folder
            // stays.
            string[] arr = ta.text.Trim().Split(AdUtils.tab);

            ver_infile = Convert.ToInt32(arr[0]);

            if (arr.Length > 3) // 有了第四列 后缀
            {
                float latest_ver = Convert.ToSingle(arr[3]);
                float cur_ver = Convert.ToSingle(AdUtils.current_version);
                if (cur_ver >= latest_ver)
                {
                    ad_path = AdUtils.GetOnlinePath2(AdUtils.ad_name, lang);  
                }
            }


            www.assetBundle.Unload(false);
            // latest is saved only after the version bundle loads, so a failed check is retried
            // with the same number next time.
            PlayerPrefs.SetInt(AdUtils.key_latest, latest + 1);
            PlayerPrefs.Save();

            text.text += " Downloaded version.unity3d";
        }

        // Example: a stored version of 7 with server 7 stops here. Server 8 continues, and the ad
        // bundle is cached under version 8.
        if (version >= ver_infile)
        {
            text.text += string.Format("Server version = {0}, cur = {1}, quit", ver_infile, version);
            yield break;
        }

        text.text += string.Format("Server version = {0}, cur = {1}, download it.", ver_infile, version);
        version = ver_infile;

        using (WWW www = WWW.LoadFromCacheOrDownload(ad_path, version))
        {
            yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                text.text += string.Format(" Failed to download ad.unity3d due to {0}", www.error);
                Debug.Log(www.error);
                yield break;
            }

            bundle2 = www.assetBundle;
            if (bundle2 != null)
            {
                // key_version is updated only if the bundle actually loaded, so a failed ad
                // download is retried on a later run.
                PlayerPrefs.SetInt(AdUtils.key_version, version);
                PlayerPrefs.Save();
                Debug.Log(string.Format("Downloaded completed. version = {0} @ path = {1}", version, ad_path));
                text.text += string.Format(" Downloaded completed, version = {0}, path = {1}", version, ad_path);
                // Unload(false) frees the bundle but keeps any assets already loaded from it. The
                // download itself stays in the cache.
                bundle2.Unload(false);
            }
        }
        
    }
}
