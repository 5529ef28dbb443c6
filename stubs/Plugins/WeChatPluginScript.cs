// Stand-in for the WeChat sharing plug-in: WeChat is not installed on this device, so
// m_isWeChatInstalled stays false; Share() only logs what it would share.
using UnityEngine;

public class WeChatPluginScript : MonoBehaviour
{
    public enum ShareType { SHARETYPE_TEXT, SHARETYPE_IMAGE }
    public enum imageUploadType { TYPE_TEXTURE, TYPE_PATH }

    public ShareType m_shareType;
    public imageUploadType m_contentImageType;
    public Texture2D m_contentImage;
    public bool m_isWeChatInstalled;

    public void Share() => Debug.Log("[wechat] share " + m_shareType + " " + (m_contentImage ? m_contentImage.width + "x" + m_contentImage.height : "nothing"));
}
