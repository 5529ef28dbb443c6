/*
 * Unity component with a UI Text, a path, a started flag and a scene name.
 */
using UnityEngine;
using UnityEngine.UI;
public class My2DownloadOBBHelper : MonoBehaviour {
    private string expPath;
    private bool downloadStarted;
    public Text txt;
    public string nextScene = "mytest";
}
