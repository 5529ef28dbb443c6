/*
 * Loads the DynLoad XML resource at Awake into the static dicitempath. Each child element's tag
 * maps to a dictionary holding that element's android_path attribute. It also sets the Vuforia
 * camera to continuous autofocus once Vuforia is running: Start does this at scene start, and
 * ReSetFocusMode does it again after a one-second delay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Vuforia;
using System.Xml.Serialization;
using System.Security;
using Mono.Xml;
using System.Text;

/// <summary>
/// 系统配置类
/// </summary>
public class Configs : MonoBehaviour {
    static int count = 0;
        
    //动态加载资源文件名字和路径
    public static Dictionary<string,Dictionary<string,string>> dicitempath = new Dictionary<string,Dictionary<string, string>>();
	// Use this for initialization
	IEnumerator Start () 
    {
        // Polls every frame until Vuforia is enabled and a camera instance exists, and only then
        // sets the focus mode.
        count = 0;
		// 设置摄像头对焦 模式为continuous auto.
        while (!QCARRuntimeUtilities.IsQCAREnabled() || CameraDevice.Instance == null)
        {
            yield return 0;
        }

        print("SetFocusMode..........");
        print("CameraDevice.Instance: "+CameraDevice.Instance);
         bool bfocusset = CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO);
        print("focus set: " + bfocusset);
	}

    void OnApplicationFocus()
    {
    }



    public void ReSetFocusMode()
    {
        StartCoroutine(StartResetFocusMode());
    }

    /// <summary>
    /// 设置focusmode
    /// </summary>
    /// <returns></returns>
    private IEnumerator StartResetFocusMode()
    {
        while (!QCARRuntimeUtilities.IsQCAREnabled() || CameraDevice.Instance == null)
        {
            yield return 0;
        }
        yield return new WaitForSeconds(1f);

        print("CameraDevice.instance: " + CameraDevice.Instance);
        bool bfocusset = CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO);
        print("focus set: " + bfocusset);
    }

    void Awake()
    {
        // dicitempath is static and Add throws on a repeated key, so it is emptied before every
        // read. Two elements with the same tag would still throw.
        dicitempath.Clear();
        Read();
    }

    /// <summary>
    /// 读取xml 文件
    /// </summary>
    private void Read()
    {

        SecurityParser sp = new SecurityParser();
        Debug.Log(sp);

        string dyn = "DynLoad";

        // Resources.Load returns null when DynLoad is missing, and ToString then throws. For a
        // text asset, ToString yields the file's content.
        string filedyn = Resources.Load(dyn).ToString();

        //编码处理，防止乱码
        byte[] text = Encoding.UTF8.GetBytes(filedyn);
        filedyn = Encoding.UTF8.GetString(text, 0, text.Length);

        Debug.Log(filedyn);

        sp.LoadXml(filedyn);
        SecurityElement se = sp.ToXml();
        foreach (SecurityElement se2 in se.Children)
        {
            print(se2.Tag);
            Dictionary<string, string> itempath = new Dictionary<string, string>();
            //获得android上路径
            string android_path = se2.Attribute("android_path");
            print(android_path);
            itempath.Add("android_path", android_path);
            dicitempath.Add(se2.Tag, itempath);
        }
    }
}
