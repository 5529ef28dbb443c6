using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using DG.Tweening;
using System.Xml;
using System.Runtime.InteropServices;
using Vuforia;
public class VideoControll : MonoBehaviour
{
	[HideInInspector]
    public int scaleCount=-1;
   /// <summary>
    /// 开始录制
    /// </summary>
    public Button btn_start;
    /// <summary>
    /// 分享or 保存
    /// </summary>
    public Button btn_share;
    /// <summary>
    /// 取消分享录像
    /// </summary>
    public Button btn_cancel;

    public Sprite[] cdsprite;
    public UnityEngine.UI.Image cdimage;
    /// <summary>
    /// 视频控制按钮 
    /// </summary>
    public Button btn_controll;
    //视频滚动条  （1s为单位）
    float time;
    int maxTime = 15;
    /// <summary>
    ///  视频滚动条 
    /// </summary>
    public Scrollbar sroll;
    /// <summary>
    /// 视频倒数时间
    /// </summary>
     float txttime=3;
    public Transform tran_contorll;

    public CanvasGroup waterGroup;
    public  CanvasGroup ui;
    public UnityEngine.UI.Image shortTip;

     bool isSupport;

    public GameObject btnControllObj;

    string videoPath;

    bool isStart;

    bool isCountDown;

    float startPostion;

    float endPostion;


    Text txtTip;

    //测试photo
    public UnityEngine.UI.Button btn_scalebig;
     public UnityEngine.UI.Button btn_scaleSmall;
     public UnityEngine.UI.Button btn_Reset;
     public UnityEngine.UI.Button btn_saveImag;
      public UnityEngine.UI.Button btn_back;
      public UnityEngine.UI.Text txtshow;

       public UnityEngine.UI.Text txtCancel;
        public UnityEngine.UI.Text txtShare;

    string isFirstStart = "0";

    string isSupportDevice = string.Empty;

    private string tipContext;

     Vector2 tip_TopPos = new Vector2(0, 55);

    ArManager_UGUI armgr;

        float[] scaleArr = { 0.05f,0.0625f, 0.075f, 0.0875f };

    Dictionary<string, Bean> configdir;

    Langue currentLan;

    public string shareSetting;

    bool isCenter;

    string appName;

    public UnityEngine.UI.Text photoWaterTxt;

    /// <summary>
    /// for ios
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    [DllImport("__Internal")]
    private static extern int SaveRecordVideo(string path);


    public void InitTrackFound()
    {
        // Resets the button state to the smallest scale index.
        scaleCount = 0;
        btn_scalebig.interactable = true;
        btn_scaleSmall.interactable = false;
        btn_Reset.interactable = true;
        // During a recording, photo and record stay disabled. Record also needs support and a
        // share setting other than "no".
        if (!isRecording)
        {
            btn_saveImag.interactable = true;
            if (isSupport&&shareSetting != "no")
            {
                btn_start.interactable = true;
                
            }
        }
    }

    


    public void InitTrackLost()
    {
        btn_scalebig.interactable = false;
        btn_scaleSmall.interactable = false;
        btn_Reset.interactable = false;
        btn_saveImag.interactable = false;
        btn_start.interactable = false;
    }

    private bool canMove = true;
    /// <summary>
    /// 中文分享[微博,微信,朋友圈]
    /// 其他国家标准[只保存]
    /// </summary>
    /// <returns></returns>
    bool IsZHEnviroument()
    {
        // True only for "zh"; any other setting counts as save-only.
        if (shareSetting.Equals("zh"))
        {
            return true;
        }
        return false;
    }


    void Awake()
    {

        if (GetSetting.GetInstance.IsIPhoneX())
        {
            btn_back.GetComponent<RectTransform>().anchoredPosition = new Vector2(102f, -38.7f);
        }

        if (GetSetting.GetInstance.isPad())
        {
            sroll.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(701, 86);
        }



        print("videocontroll awkae..............");
    	currentLan = Buy.CurrentLanSetting;
		shareSetting = GetSetting.GetInstance.setting;

       // "no" turns recording off for this scene.
       if (shareSetting.Equals("no"))
        {
            btn_start.interactable = false;
        }
    }

    public void OnSaveScreenshotPress()
    {
        // Sets enabled rather than interactable, blocking repeat presses for 2.5 s without
        // disturbing the tracking-driven interactable state.
        StartCoroutine(DelayEvent(btn_saveImag,2.5f));
        StartCoroutine(DelayEvent(btn_start,2.5f));
        ScreenshotManager.SaveScreenshot("pocketzoo", appName, "jpeg", default(Rect));
        // Hides the panel UI and shows the watermark; ScreenshotTaken restores both when the image
        // arrives.
        ui.alpha = 0;
        waterGroup.alpha = 1;

    }

    private IEnumerator DelayEvent(UnityEngine.UI.Button btn,float time)
    {
        btn.enabled = false;
        yield return new WaitForSeconds(time);
        btn.enabled = true;
    }



    [SerializeField]
    Texture2D shareImage;

    void ScreenshotTaken(Texture2D image)
    {
        ui.alpha = 1;
        waterGroup.alpha = 0;
       
        shareImage = image;
    }


    void ScreenshotSaved(string path)
    {
        // On success, shows Share/Cancel with the photo prompt. On failure, shows a centred tip
        // instead.
        if (ScreenshotManager.saved == SaveStatus.SAVED)
        {
            isCenter = false;
            btnControllObj.SetActive(true);
            btnControllObj.transform.Find("btn_share").GetComponentInChildren<Text>().text = configdir["btn_share"].GetValue(EnumTool.EnumtoString(currentLan));
            tipContext = "sharePhoto";
            txtTip.rectTransform.anchoredPosition = Vector2.zero;
            txtTip.text = configdir[tipContext].GetValue(EnumTool.EnumtoString(currentLan));
            shortTip.rectTransform.DOScale(1, 0.3f);
        }
        else
        {
            isCenter = true;
            StartCoroutine(ShowTip("savefailed"));
        }

    }

    #region share

    public WeChatPluginScript wechatShareManager;

    /// <summary>
    /// share by texture
    /// </summary>
    public void ShareImageTexture(Texture2D shareImage)
    {
        wechatShareManager.m_shareType = WeChatPluginScript.ShareType.SHARETYPE_IMAGE;
        wechatShareManager.m_contentImageType = WeChatPluginScript.imageUploadType.TYPE_TEXTURE;
        wechatShareManager.m_contentImage = shareImage;
        wechatShareManager.Share();
    }

    #endregion

    void InitUI()
    {
        txtCancel.text = configdir["btn_cancel"].GetValue(EnumTool.EnumtoString(currentLan));
        txtShare.text = configdir["btn_share"].GetValue(EnumTool.EnumtoString(currentLan));
    }

    void OnEnable()
    {
        print("vidoe controlll enadble..................");
    
        ScreenshotManager.OnScreenshotTaken += ScreenshotTaken;

        ScreenshotManager.OnScreenshotSaved += ScreenshotSaved;


        isSupport = Everyplay.IsRecordingSupported();

        Everyplay.ReadyForRecording += ReadyForRecording;


        btn_saveImag.onClick.AddListener(OnSaveScreenshotPress);
        btn_start.onClick.AddListener(() => 
        {
           
            StartCoroutine(StartRecord());

        });

        btn_share.onClick.AddListener(() =>
        {
           

            // Capture buttons come back only while at least one target is tracked. Recording also
            // requires support and a share setting other than "no".
            if (armgr.trackList.Count>0)
            {
                if (isSupport&&shareSetting != "no")
                {
                    btn_start.interactable = true;
                }
                btn_saveImag.interactable = true;
            }
            btn_back.interactable = true;
             
            btnControllObj.SetActive(false);
            // The action runs only after the tip has shrunk, about 0.3 s later.
            shortTip.rectTransform.DOScale(0, 0.3f).OnComplete(() =>
 {
     // isRecording is still true after EndRecod, so this button saves the clip. After a photo, or
     // after Cancel cleared the flag, it shares the photo instead.
     if (isRecording)
     {
         isRecording = false;
#if UNITY_IOS
         SaveRecordVideo(GetRecordPath());
#else
         // Time.time becomes the file name, e.g. 12.34 gives Popupzoo-12.34.mp4.
         StartCoroutine(SaveVideo(Time.time.ToString()));
#endif
     }
     else
     {
         if (!wechatShareManager.m_isWeChatInstalled)
         {
             isCenter = true;
             StartCoroutine(ShowTip("notInstall", () =>
                {
                    Application.OpenURL("http://weixin.qq.com/");
             

                }));
         }
         else
         {
             // The AR camera is stopped and deinitialised before the image is handed to WeChat.
             CameraDevice.Instance.Stop();
             CameraDevice.Instance.Deinit();

             ShareImageTexture(shareImage);
         }
     }
 });

        });
        btn_cancel.onClick.AddListener(() => 
        {
            if (armgr.trackList.Count > 0)
            {
                btn_saveImag.interactable = true;
                if (isSupport&&shareSetting != "no")
                {
                    btn_start.interactable = true;
                }
            }

            btn_back.interactable = true;
            // Clearing the flag makes a later Share press take the photo path.
            isRecording = false;
            btnControllObj.SetActive(false);
            shortTip.rectTransform.DOScale(0, 0.3f);
        });

        btn_Reset.onClick.AddListener(() => 
        {
            StartCoroutine(armgr.ReSet());
            
        });
        //放大
        btn_scalebig.onClick.AddListener(() => 
        {
            scaleCount++;
            // scaleArr has four entries; disabling the buttons at 3 and 0 keeps scaleCount within
            // 0..3. From 2, one press gives 3 and a scale of 0.0875.
            if (scaleCount>=3)
            {
                btn_scalebig.interactable = false;
            }

            btn_scaleSmall.interactable = true;
            foreach (DynCardTrackableEventHandler item in armgr.trackList)
            {
                item.transform.GetChild(0).localScale = scaleArr[scaleCount] * Vector3.one;
            }
            
        });
        //缩小
        btn_scaleSmall.onClick.AddListener(()=>
        {
            scaleCount--;
            if (scaleCount <=0)
            {
                btn_scaleSmall.interactable = false;
            }

            btn_scalebig.interactable = true;
            foreach (DynCardTrackableEventHandler item in armgr.trackList)
            {
                item.transform.GetChild(0).localScale = scaleArr[scaleCount] * Vector3.one;
            }
            
            
        });
        btn_back.onClick.AddListener(() =>
        {
           Application.LoadLevel("HomePage");
        });

      
    }

    string path;


    bool isRecording;

    public bool ExistPath()
    {
        // Android session folder derived from persistentDataPath; only the first subfolder is
        // used.
        string fileMainPath = UnityEngine.Application.persistentDataPath.Replace("files", "cache") + "/sessions";
        string[] subFile = System.IO.Directory.GetDirectories(fileMainPath);

        if (subFile.Length > 0)
        {
           
			  path = subFile[0];
            return true;
        }
        else
        {
            return false;
        }

       
    }

    IEnumerator SaveVideo(string name)
    {
        yield return 0;
        string fileName = "/screen-0.mp4";

        string videoname= string.Empty;

        if (System.IO.Directory.Exists("/mnt/sdcard/DCIM/Camera"))
        {
            videoname = "/mnt/sdcard/DCIM/Camera/Popupzoo-" + name + ".mp4";
        }
        else
        {
            videoname = "/mnt/sdcard/DCIM/Popupzoo-" + name+".mp4";
        }

       
        if (ExistPath())
        {
            // Overwrites any earlier copy with the same name.
            System.IO.File.Copy(path + fileName, videoname, true);

            yield return new WaitForSeconds(0.5f);

            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            // Passes the copied path to a Refresh method on the current Android activity.
            jo.Call("Refresh", new object[] { videoname });
        }
        else
        {
            Debug.Log("not find video file");
        }

    }

    string GetRecordPath()
    {
        // Session folder derived from temporaryCachePath. Returns the first mp4 in the first
        // subfolder, or null if none is found.
        string fileMainPath = Application.temporaryCachePath.Replace("Library/Caches", "tmp/Everyplay/session");
        string[] subFile = System.IO.Directory.GetDirectories(fileMainPath);

        if (subFile.Length > 0)
        {
            string fileSubPath = subFile[0];

            string[] arr = System.IO.Directory.GetFiles(fileSubPath);
            for (int i = 0; i < arr.Length; i++)
            {
                if (arr[i].EndsWith("mp4"))
                {
                    return arr[i];
                }
            }
        }
        return null;
    }

    void ReadyForRecording(bool enabled)
    {
        isSupport = enabled;
    }

    /// <summary>
    /// 录制视频关闭时，重新开启视频，设置视频滚动条，
    /// </summary>
    void Start()
    {
        
        InitTrackLost();

        scaleCount = 0;


        armgr = FindObjectOfType<ArManager_UGUI>();

        startPostion = tran_contorll.localPosition.x;
        // The toggle slides the panel 100 units left and back in 0.3 s. canMove true means the
        // next click slides it out.
        endPostion = startPostion - 100;
        btn_controll.onClick.AddListener(() =>
        {
            if (canMove)
            {
                tran_contorll.DOLocalMoveX(endPostion, 0.3f);
            }

            else
            {
                tran_contorll.DOLocalMoveX(startPostion, 0.3f);
            }

            canMove = !canMove;

        });
        txtTip = shortTip.GetComponentInChildren<Text>();

        configdir = new Dictionary<string, Bean>(10);

        ReadConfig();

        InitUI();

        // The watermark text follows the language: zh, ko, or an English default.
        if (currentLan == Langue.zh)
        {
            appName = "口袋动物园";
        }
        else if (currentLan == Langue.ko)
        {
           appName = "포켓 동물원";
        }
        else
        {
          appName = "POPUP ZOO";
        }

        photoWaterTxt.text = appName;

    }

    /// <summary>
    /// Expects root &gt; one element per key with a name attribute &gt; zh/en/es/ko children
    /// carrying a Content attribute. A duplicate name throws in Dictionary.Add. A missing language
    /// stays null.
    /// </summary>
    void ReadConfig()
    {
        XmlDocument xml = new XmlDocument();
        xml.LoadXml(file.text);
        XmlNode xn = xml.SelectSingleNode("root");

        XmlNodeList xtlList = xn.ChildNodes;

        foreach (var item in xtlList)
        {
            // Every child of root is cast to XmlElement, so a comment or text node there throws
            // InvalidCastException.
            XmlElement elt = (XmlElement)item;
            XmlNodeList xnl = elt.ChildNodes;
            Bean bean = new Bean();
            string key = elt.GetAttribute("name");

            foreach (XmlElement xt in xnl)
            {
                if (xt.Name.Equals("zh"))
                {
                  bean.ZH = xt.GetAttribute("Content");
                }
                else if (xt.Name.Equals("en"))
                {
                    bean.EN = xt.GetAttribute("Content");
                }
                else if (xt.Name.Equals("es"))
                {
                    bean.ES = xt.GetAttribute("Content");
                }
                else if (xt.Name.Equals("ko"))
                {
                    bean.KO = xt.GetAttribute("Content");
                }
            }

          configdir.Add(key, bean);
        }
    }

    public  TextAsset file;
    

    IEnumerator StartRecord()
    {
        // Back, record and photo stay disabled until Share or Cancel re-enables them.
        isRecording = true;
        btn_back.interactable = false;
        btn_start.interactable = false;
        btn_saveImag.interactable = false;
        if (isSupport)
        {
            
            isCountDown = true;
            cdimage.gameObject.SetActive(true);
            txttime = 3;
            isCenter = false;
            StartCoroutine(ShowTip("startRec"));
            // Matches the 3-second countdown driven by txttime in Update.
            yield return new WaitForSeconds(3);
            //3秒后启动其他事件

            time = 0;
            sroll.size = 0;
            sroll.gameObject.SetActive(true);
            // The progress bar and watermark start together with the recording.
            Everyplay.StartRecording();
            
            isStart = true;
            waterGroup.alpha = 1;
        }
        else
        {
            // Without recording support, the flag and the three buttons are put back at once.
            isRecording = false;
            isCenter = true;
            StartCoroutine(ShowTip("nosupport"));
            btn_back.interactable = true;
            btn_start.interactable = true;
            btn_saveImag.interactable = true;

        }
    }


    IEnumerator EndRecod()
    {
        // Stops the recording and hides the bar before the 0.3 s pause that leads to the save
        // prompt.
        Everyplay.StopRecording();
        sroll.gameObject.SetActive(false);
        isStart = false;
        waterGroup.alpha = 0;
        yield return new WaitForSeconds(0.3f);

        btnControllObj.SetActive(true);

        tipContext = "save2Album";
        txtTip.rectTransform.anchoredPosition = Vector2.zero;
        // The share button is relabelled with the "btn_save" text for clips.
        btnControllObj.transform.Find("btn_share").GetComponentInChildren<UnityEngine.UI.Text>().text = configdir["btn_save"].GetValue(EnumTool.EnumtoString(currentLan));
        txtTip.text = configdir[tipContext].GetValue(EnumTool.EnumtoString(currentLan));
        shortTip.rectTransform.DOScale(1, 0.3f);
    }

    /// <summary>
    /// 测试媒体数据上传
    /// </summary>
    void SetMataData()
    {


        Everyplay.SetMetadata("gamelevel", "test game level");
        
    }

    //动态转化语言
    IEnumerator ShowTip(string tip, System.Action act = null)
    {
        // The key must exist in configdir, or the indexer throws KeyNotFoundException. configdir
        // is filled in Start.
        txtTip.text = configdir[tip].GetValue(EnumTool.EnumtoString(currentLan));
        // Callers set isCenter before starting this; it picks centre or top placement.
        if (isCenter)
        {
            txtTip.rectTransform.anchoredPosition = Vector2.zero;
        }
        else
        {
            txtTip.rectTransform.anchoredPosition = tip_TopPos;
        }

        shortTip.rectTransform.DOScale(1, 0.3f);
        // The tip stays fully shown for 2 s, then shrinks, then runs act if one was given.
        yield return new WaitForSeconds(2);
        shortTip.rectTransform.DOScale(0, 0.3f).OnComplete(() =>
             {
                 if (act != null)
                 {
                     act();
                 }
             });


    }


    void OnDisable()
    {
        btn_start.onClick.RemoveAllListeners();
        btn_cancel.onClick.RemoveAllListeners();
        btn_share.onClick.RemoveAllListeners();
        btn_saveImag.onClick.RemoveAllListeners();
        btn_Reset.onClick.RemoveAllListeners();
        btn_scalebig.onClick.RemoveAllListeners();
        btn_scaleSmall.onClick.RemoveAllListeners();
        btn_back.onClick.RemoveAllListeners();
        ScreenshotManager.OnScreenshotTaken -= ScreenshotTaken;

        ScreenshotManager.OnScreenshotSaved -= ScreenshotSaved;

        Everyplay.ReadyForRecording -= ReadyForRecording;
    }

    void Update()
    {
        if (isCountDown)
        {
            if(txttime > 1.1f)
            {
                txttime -= Time.deltaTime;
                // Rounds to the nearest whole second, so 2.6 shows sprite 2 and 1.4 shows sprite
                // 0. cdsprite needs at least three entries, index 0 being the "1" image. Stopping
                // at 1.1 keeps the rounded value at 1 or more.
                int seconds = int.Parse(txttime.ToString("0"));
                cdimage.sprite = cdsprite[seconds-1];
            }
            else
            {
                cdimage.gameObject.SetActive(false);
            }

        }

       
        if(isStart)
        {
            time += Time.deltaTime;
            // The fill grows linearly to maxTime, e.g. 7.5 s of 15 gives 0.5.
            sroll.size = time / maxTime;
            if(time >= maxTime)
            {
                // EndRecod clears isStart before its first yield, so this fires only once per
                // clip.
                StartCoroutine(EndRecod());
                sroll.gameObject.SetActive(false);
            }
        }
    }
}

/// <summary>
/// Holds one string per supported language for a single text key.
/// </summary>
class Bean
{
    public Bean(string zh,string en,string es,string ko)
    {
        ZH = zh;
        EN = en;
        ES = es;
        KO = ko;
    }

    public Bean()
    { }

    public string ZH { get; set; }

    public string EN { get; set; }

    public string ES { get; set; }

    public string KO { get; set; }

    /// <summary>
    /// Unknown language codes fall back to the Chinese text.
    /// </summary>
    public string GetValue(string str)
    {
        switch (str)
        {
            case "zh":
                return ZH;
            case "en":
                return EN;
            case "es":
                return ES;
            case "ko":
                return KO;
            default:
                return ZH;
        }
    }

}
