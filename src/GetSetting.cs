using System;
using UnityEngine;

/// <summary>
/// The video-sharing setting that Buy saves, and the screen's shape.
/// </summary>
public class GetSetting
{
    private static GetSetting instance = new GetSetting();

    public static GetSetting GetInstance
    {
        get { return instance; }
    }

    /// <summary>
    /// "zh", "en" or "no", as Buy saves it; "en" until it is set.
    /// </summary>
    public string setting
    {
        get { return PlayerPrefs.GetString("videosetting", "en"); }
    }

    float AspectRatio()
    {
        float w = Math.Max(Screen.width, Screen.height);
        float h = Math.Min(Screen.width, Screen.height);
        return w / h;
    }

    /// <summary>
    /// The tall iPhone X screens (2436x1125 and alike) are over 2:1.
    /// </summary>
    public bool IsIPhoneX()
    {
        return AspectRatio() > 2.1f;
    }

    /// <summary>
    /// Tablets are near 4:3.
    /// </summary>
    public bool isPad()
    {
        return AspectRatio() < 1.45f;
    }
}
