/*
 * Plays a language audio clip from StreamingAssets, then reads lang/ui.xml into two lookup tables,
 * audio paths and UI texts. Each table is keyed first by an element's name or id and then by
 * langid.
 */
using UnityEngine;
using System.Security;
using System.Collections;
using System.Collections.Generic;
using Mono.Xml;

public class test : MonoBehaviour {
    AudioSource ausrc;
    static string path;
    AudioClip ac;
    Dictionary<string, Dictionary<string, string>> dicaudio_path = new Dictionary<string, Dictionary<string, string>>();
    Dictionary<string, Dictionary<string, string>> dicuitext = new Dictionary<string, Dictionary<string, string>>();
	void Start () {

        string str;
        str = "zh_TW";
        int loc;
        // Keeps the part before the underscore, turning "zh_TW" into "zh".
        loc = str.IndexOf("_");
        str = str.Substring(0, loc);
        print(str);

        path = "file:///" + Application.streamingAssetsPath + "/" + "lang" + "/" + "bear_en.mp3";
        ausrc = gameObject.AddComponent<AudioSource>();

        WWW www = new WWW(path);
        // Busy-waits until the clip has loaded, holding up Start and the frame until then.
        while (!www.isDone) { }
        ac = www.audioClip;

        Vector3 campos = Camera.main.transform.position;
        AudioSource.PlayClipAtPoint(ac,campos);

        StartCoroutine(ReadXml());
    }

    void Update()
    {
        
    }

    IEnumerator ReadXml()
    {
        //读取xml
        SecurityParser SP = new SecurityParser();
        string path = "file:///" + Application.streamingAssetsPath + "/" + "lang" + "/" + "ui.xml";
        WWW www = new WWW(path);
        // Yields until the download finishes before its text is read.
        yield return www;
        string xmltext = www.text;
        print(xmltext);
        SP.LoadXml(xmltext);
        SecurityElement SE = SP.ToXml();
        // Only direct children tagged audio or uitext are used; any other tag is skipped.
        foreach(SecurityElement se in SE.Children)
        {
            if(se.Tag.Equals("audio"))
            {
                GetAudioPathInfo(se);
            }
            else if(se.Tag.Equals("uitext"))
            {
                GetUITextInfo(se);
            }
        }
    }

    void GetAudioPathInfo(SecurityElement _se)
    {
        // Cleared first, so a later audio element replaces the table built from an earlier one.
        dicaudio_path.Clear();
        foreach (SecurityElement se in _se.Children)
        {
            string name = se.Attribute("name");
            Dictionary<string, string> dic = new Dictionary<string, string>();
            foreach(SecurityElement _child in se.Children)
            {
                string langid = _child.Attribute("langid");
                string path = _child.Attribute("path");
                print(name+" "+langid+" "+path);
                // Dictionary.Add throws on a duplicate langid or name, and on a null key when the
                // attribute is missing.
                dic.Add(langid,path);
            }
            dicaudio_path.Add(name, dic);
        }
    }
    void GetUITextInfo(SecurityElement _se)
    {
        dicuitext.Clear();
        foreach (SecurityElement se in _se.Children)
        {
            string name = se.Attribute("id");
            Dictionary<string, string> dic = new Dictionary<string, string>();
            foreach (SecurityElement _child in se.Children)
            {
                string langid = _child.Attribute("langid");
                // Same shape as the audio table, but keyed by id and holding the Content
                // attribute.
                string path = _child.Attribute("Content");
                print(name + " " + langid + " " + path);
                dic.Add(langid, path);
            }
            dicuitext.Add(name, dic);
        }
    }

}
