/*
 * On Awake, loads the DynLoad resource as XML text, parses it and reads the android_path attribute
 * of each top-level child into a per-child dictionary.
 */
using UnityEngine;
using System.Security;
using Mono.Xml;
using System.Collections.Generic;

public class testxml : MonoBehaviour {

	void Awake () {

        Read();
	}
	
	void Start () {

    }

	void Update () {

	}

    void Read()
    {
        SecurityParser sp = new SecurityParser();
        
        Debug.Log(sp);
        string dyn = "DynLoad";
        // ToString on the loaded text asset gives the text that LoadXml parses; Load returns null
        // if no DynLoad resource exists.
        string filedyn = Resources.Load(dyn).ToString();
        Debug.Log(filedyn);
        sp.LoadXml(filedyn);

        SecurityElement se = sp.ToXml();

        foreach(SecurityElement _child in se.Children)
        {
            print(_child.Tag);
            Dictionary<string, string> dic = new Dictionary<string, string>();
            string strTagDev = _child.Attribute("android_path");    // this ll return device that I need to read
            print(strTagDev);
            dic.Add("android_path", strTagDev);
        }

    }
}
