/*
 * Runs the AR scene. It prepares the Vuforia object tracker and camera, caps the trackable cache
 * by device memory, preloads content and then turns on tap handling for recognised cards. It also
 * drives the language picker: each country button, named Button plus a Langue index, sets
 * GlobalVal.audiolang, swaps the flag sprite and replays the sound of the most recently tracked
 * card. Start is a coroutine that must finish camera and tracker setup before InitAllCountry,
 * SetLocalLan and InitLan wire up and label the buttons. Leaving the scene always clears the cache
 * and unloads assets before the next level loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Vuforia;
using System.Xml.Serialization;
using System.Security;
using System.Security.Cryptography;
using DG.Tweening;

/// <summary>
/// Awake fetches Cache_Trackable_Obj from this same object, so it must be present.
/// </summary>
[RequireComponent(typeof(Cache_Trackable_Obj))]
[RequireComponent(typeof(TapGesture))]
public class ArManager_UGUI : MonoBehaviour
{   
    /// <summary>
    /// InitAllCountry's listeners slide this panel back to (110, -390) when a country is picked.
    /// </summary>
    public RectTransform rectPanel;

    public UISelectList uiselectScript;
    
    //调试文本
    public Text showtext;
    public Text showtext2;

    //粒子特效
    public GameObject effectobj0;
    public GameObject effectobj1;
    public int EffectsControlNum;
    public Color[] ChoosePSColor;

    

    public DynCardTrackableEventHandler lastcard;
    /// <summary>
    /// Start creates trackList with capacity 5. Its last entry is the card whose sound replays
    /// after a language change.
    /// </summary>
    public List<DynCardTrackableEventHandler> trackList;

    //预加载
    private PreLoadAll preload;

    /// <summary>
    /// Set in Awake from CheckDeviceModeisDynLoad.
    /// </summary>
    private bool bdynloadmode;
    private bool ballloaded;

    private Cache_Trackable_Obj ctobj;
    public bool bDynLoadMode { set { bdynloadmode = value; } get { return bdynloadmode; } }
    public bool bAllLoaded { set { ballloaded = value; } get { return ballloaded; } }

    /// <summary>
    /// Because it is static, every instance shares it and it survives scene loads. ReSet holds it
    /// true for the one second the tracker is stopped.
    /// </summary>
    public static bool IsStopped = false;

    private ObjectTracker otracker;

    //对话框改为本地
    public void ShowActivateDialog()
    {
        // bdialog_shown is never cleared in this class, so each instance creates at most one
        // dialog.
        if (bdialog_shown) 
            return;
        bdialog_shown = true;
        GameObject produce = UnityEngine.Object.Instantiate(dialog_prefab) as GameObject;
        // Parenting to uiroot keeps the dialog inside the UI hierarchy, and the zero localPosition
        // places it at that root's origin.
        produce.transform.parent = uiroot.transform;
        produce.transform.localPosition = Vector3.zero;
        Dialog dia = produce.GetComponent<Dialog>();
        dia.mode = Mode.fromar;
        dia.Init();
    }

    public void DoCollider(bool _bshow = true) 
    {
        panel_collider.SetActive(_bshow);
    }

    
    // 页面上的按钮控制摄像头的类型
    public void SwitchCamera()
    {
        // Toggles the stored direction, then fully restarts the camera in it and applies
        // continuous autofocus to the restarted camera.
        if (cd == CameraDevice.CameraDirection.CAMERA_FRONT)
        {
            cd = CameraDevice.CameraDirection.CAMERA_BACK;
        }
        else
        {
            cd = CameraDevice.CameraDirection.CAMERA_FRONT;
        }
        CameraDevice.Instance.Stop();
        CameraDevice.Instance.Deinit();
        CameraDevice.Instance.Init(cd);
        CameraDevice.Instance.Start();
        CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO);
    }

    public void ClearCacheAll()
    {
        // The null check means nothing happens if Awake has not yet run. Return and OnRegister
        // call ClearAll directly.
        if (ctobj != null)
        {
            ctobj.ClearAll();
        }
    }

    public void Return()
    {
        // The cache is cleared first so its objects are no longer referenced when unused assets
        // are unloaded and the collector runs; only then is Homepage loaded.
        ctobj.ClearAll();
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
        Application.LoadLevel("Homepage");
    }

    public void ChangeLanguage()
    {
        Debug.Log("ChangeLanguage");
        // Shows the country list and sets countrybtnclicked, which LateUpdate clears at the end of
        // the frame.
        allcountrybtn.SetActive(true);
        allcountrybtnshown = true;
        countrybtnclicked = true;

        for (int i = 0; i < GlobalVal.newlangueSelected.Length; i++)
		{
		}

        //如果当前音频语言未定义 可能是触发加载游戏命令，而发来  -> 空选择 ， 读取一下音频语言 变成第一个语言选项  （加载这里判断）
        if (GlobalVal.audiolang == Langue.none)
        {
            // Picks the first enabled language. For example, with newlangueSelected = [false,
            // true, ...] audiolang becomes (Langue)1. If no language is enabled, audiolang stays
            // none.
            for (int i = 0; i < GlobalVal.newlangueSelected.Length; i++)
            {
                if (GlobalVal.newlangueSelected[i])
                {
                    GlobalVal.audiolang = (Langue)i;
                    break;
                }
            }
        }
    }


    public Button changelanguagebtn;
    public Text changlanguagebtntext;
    public GameObject allcountrybtn;
    /// <summary>
    /// Indexed by (int)Langue. Each button's name is Button followed by that same index, which
    /// SetSelectedAudioLang parses back.
    /// </summary>
    public GameObject[] country;
    public Sprite[] countrylogo;
    public GameObject uiroot;

    public GameObject dialog_prefab;
    public GameObject panel_collider;
    public bool bdialog_shown;
    //最终的国家切换 ui
    public Sprite[] countryflag;
    private bool allcountrybtnshown;

    public UISelectList UISelectScript;

    /// <summary>
    /// Set by language clicks and cleared in every LateUpdate, so it is only true for the rest of
    /// the frame in which it was set.
    /// </summary>
    public bool countrybtnclicked;





    void OnTap(TapGesture gesture){
        GameObject obj = gesture.Raycast.GameObject;
        // Taps that hit nothing, or that UISelectScript has flagged as UI clicks, are ignored.
        if(obj == null || UISelectScript.IsUIClick){
            return;
        }

        // The card handler sits on the grandparent of the object hit by the raycast. A hit object
        // with fewer than two ancestors would throw here.
        DynCardTrackableEventHandler card = obj.transform.parent.parent.GetComponent<DynCardTrackableEventHandler>();
        if(card != null){
            string name = card.gameObject.name;
            card.OnTap(name);
        }
    }

    //请求注册
    private void OnRegister(GameObject _obj)
    {
        print("OnRegister");
        // Same teardown order as Return, but the next scene is CheckQRCode.
        ctobj.ClearAll();
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
        Application.LoadLevel("CheckQRCode"); 
    }

    void InitAllCountry()
    {
        for (int i = 0; i < country.Length; i++)
        {
            // obj and btn are declared inside the loop, so each listener captures its own button.
            GameObject obj = country[i];
            Button btn = obj.GetComponent<Button>();
            btn.onClick.AddListener(() =>
            {

                // DOTween moves the panel over 0.3 seconds, and canclick lets the select list take
                // clicks again.
                rectPanel.DOAnchorPos(new Vector2(110, -390), 0.3f, false);
                uiselectScript.canclick = true;
            
                OnSelCountry(btn);
            
                // Example: a button named Button3 gives index 3. The flag is swapped only when
                // that slot of countryflag has a sprite assigned.
                int index = int.Parse(obj.name.Substring("Button".Length));
                if (countryflag[index])
                {
                    changelanguagebtn.GetComponent<UnityEngine.UI.Image>().sprite = countryflag[index];
                }
                // Replays the newest tracked card's sound in the audio language that OnSelCountry
                // has just set, so OnSelCountry must run first.
                if (trackList.Count > 0)
                {
                    trackList[trackList.Count - 1].PlaySound(EnumTool.EnumtoString(GlobalVal.audiolang));
                }

            });
        }
    }

    /// <summary>
    /// Applies a country choice. The audio language comes from the button name, and the language
    /// button's label is copied from the chosen button's child Text.
    /// </summary>
    public void OnSelCountry(Button arg0)
    {
        Debug.Log("Test Click");
        String name = arg0.gameObject.name;
        Debug.Log(name);
        countrybtnclicked = true;
        SetSelectedAudioLang(name);
        SetAudioLangUI();
        changlanguagebtntext.text = arg0.GetComponentInChildren<Text>().text;



    }

    /// <summary>
    /// 设置音频语言
    /// </summary>
    /// <param name="_name"></param>
    private void SetSelectedAudioLang(string _name)
    {
        //设置选中选择国家
        int length = "Button".Length;
        // The name must be Button followed by digits, or ToInt32 throws. The number is cast to
        // Langue without a range check.
        string result = _name.Substring(length);
        int val = System.Convert.ToInt32(result);
        print(val);
        Langue lang = (Langue)val;
        GlobalVal.audiolang = lang;
        changelanguagebtn.gameObject.SetActive(true);


    }
    //设置界面语言
    private void SetSelectedLang(string _name){
        //设置选中选择国家
        int length = "Button".Length;
        // Parses the name the same way as SetSelectedAudioLang, but sets the interface language
        // and closes the country list.
        string result = _name.Substring(length);
        int val = System.Convert.ToInt32(result);
        print(val);
        Langue lang = (Langue)val;
        GlobalVal.SetCurLang(lang);
        allcountrybtn.SetActive(false);
        changelanguagebtn.gameObject.SetActive(true);
        allcountrybtnshown = false;
    }

    private void SetAudioLangUI()
    {
        Langue audiolang = GlobalVal.audiolang;
        // Builds the display code: ja becomes jp, ko becomes kr, and the result is upper-cased, so
        // ko yields KR. The result is only logged.
        string str = System.Enum.GetName(typeof(Langue), audiolang);
        print(str);
        if(str.Equals("ja")){
            str = "jp";
        }
        else if(str.Equals("ko")){
            str = "kr";
        }
        print(str);
        str = str.ToUpper();
        print(str);
    }

    //界面/音频/场景
    private void SetLangUI()
    {
        //基本语言设置
        GlobalVal.ReadXml();
        // Writes the interface language name and then the audio language into showtext2 as a
        // trace.
        int val;
        Langue lang;
        string name;
        lang = Buy.CurrentLanSetting;
        
        //界面语言信息，信息中心语言（界面语言 = PC界面语言。富文本显示语言。 ）
        name = System.Enum.GetName(typeof(Langue), lang);
        print(name);
        showtext2.text = name + "\n";
        //音频语言
        lang = GlobalVal.audiolang;
        name = EnumTool.EnumtoString(lang);
        print(lang);
        val = (int)lang;
        print(val);

        showtext2.text += EnumTool.EnumtoString(lang) + "\n";
        showtext2.text += "-------------------------------------------------\n";
        
        //如果音频语言，不在语言范围里面，那么直接设置为第一个可选语言
        if (val < GlobalVal.newlangueSelected.Length)
        {
            if (!GlobalVal.newlangueSelected[val])
            {
                for (int i = 0; i < GlobalVal.newlangueSelected.Length; i++)
                {
                    if (GlobalVal.newlangueSelected[i])
                    {
                        lang = (Langue)i;
                        print(lang);
                        name = EnumTool.EnumtoString(lang);
                         showtext2.text += name + "\n";
                        break;
                    }
                }
            }
        }
        showtext2.text += "-------------------------------------------------------\n";
        showtext2.text += name + "\n";
        // The name, possibly replaced above, is parsed back so that GlobalVal.audiolang matches
        // what was shown.
        GlobalVal.audiolang = EnumTool.StringtoEnum(name);

        if(name.Equals("ja")){
            name = "jp";
        }
        else if(name.Equals("ko")){
            name = "kr";
        }
        name = name.ToUpper();
        print(name);
        showtext2.text += name + "\n";
    }



    /// <summary>
    /// Copy of Buy.CurrentLanSetting taken in Start. It indexes countryflag and country and selects
    /// the label set in SetLocalLan.
    /// </summary>
    Langue locallan;

    void Awake()
    {
        //判断是否插件移动设备，决定是否启动动态加载方式
        ctobj = GetComponent<Cache_Trackable_Obj>();
        // CheckDeviceModeisDynLoad always returns true, so dynamic loading is always on.
        bdynloadmode = CheckDeviceModeisDynLoad();
        int maxcount = CalcMaxDynLoadCount();
        ctobj.MaxCount = maxcount;
        preload = gameObject.GetComponent<PreLoadAll>();
        EffectsControlNum = 0;
    }

    /// <summary>
    /// 根据不同型号的手机，为不同的手机动态分配最大加载动物缓存的数量
    /// </summary>
    private int CalcMaxDynLoadCount()
    {
        // systemMemorySize is in megabytes. Example: 150 gives 12 cached objects; 100 also gives
        // 12 because the first test is strict; anything from 300 up gives 20.
        int basesize = SystemInfo.systemMemorySize;
        if (basesize < 100)
        {
            return 8;
        }
        else if (basesize < 200)
        {
            return 12;
        }
        else if (basesize < 300)
        {
            return 16;
        }

        return 20;
    }

    /// <summary>
    /// 判断该设备是否采取动态加载模式，如果确定为手机设备，那么将启动动态加载模式
    /// </summary>
    /// <returns></returns>
    private bool CheckDeviceModeisDynLoad()
    {
        return true;
    }

    IEnumerator Start()
    {
        // Waits for the asynchronous unload to finish before collecting, so assets left from the
        // previous scene are released first.
        AsyncOperation asy = Resources.UnloadUnusedAssets();
        while (!asy.isDone)
        {
            yield return 0;
        }

        System.GC.Collect();

        //获得目标追踪器 一显示摄像机
        Debug.Log("start to open   Ar camera ..............");

       

        // Polls one frame at a time until Vuforia supplies the ObjectTracker. If
        // Homepage_UGUI.bShowPermision becomes true, the whole setup is abandoned.
        while (otracker == null)
        {
            otracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
            
            Debug.Log("init  Ar camera please waiting................................... ");
            yield return 0;
            if (Homepage_UGUI.bShowPermision) yield break;
        }
        
        Debug.Log("camera init success................");
       
        Debug.Log("camera stop................");
        // Tracking stays stopped while the camera is reset and content preloads. It is started
        // again only after the preload completes.
        otracker.Stop();
        
        Debug.Log("camera stop success................");


        trackList = new List<DynCardTrackableEventHandler>(5);

        //设置语言 为了刷新界面
        locallan = Buy.CurrentLanSetting;
       
        // The audio language starts out equal to the interface language.
        GlobalVal.audiolang = locallan;
        SetLanguageIcon();
       

        //重设刷新摄像头 识别图
        CameraDevice.Instance.Stop();
        // The camera is torn down here, and 0.2 seconds later SwitchCamera reinitialises it.
        // Because cd starts as CAMERA_FRONT, this first switch selects the back camera.
        CameraDevice.Instance.Deinit();

        yield return new WaitForSeconds(0.2f);
        SwitchCamera();

        yield return new WaitForSeconds(0.5f);
        //读取setx文件语言设置
        GlobalVal.ReadXml();

        
        // Blocks until PreLoadAll has finished, before tracking starts.
        yield return StartCoroutine(preload.StartPreLoad());

        //开启摄像头
        Debug.Log("camera starting................");
        
        // Retries until Start succeeds, with no limit. Each pass resets extended tracking, stops,
        // waits 0.1 seconds and starts again.
        bool camerastate = otracker.Start();
        while (!camerastate)
        {
            // Fetches the tracker again if the reference has been lost.
            if (otracker == null)
            {
                otracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
                Debug.Log("otrack is lost.............................");
            }
            else
            {
                Debug.Log("otranck is not null........................");
            }

            if (otracker.ResetExtendedTracking())
            {
                Debug.Log("reset enviroument successs..........");
            }
            else
            {
                Debug.Log("reset enviroment failed.................");
            }
            otracker.Stop();
            yield return new WaitForSeconds(0.1f);
            camerastate = otracker.Start();
            Debug.Log("camera start error...................");
            yield return 0;

        }
       
        Debug.Log("camera start success................");

        //启动TapGesture识别器
        TapRecognizer tr = gameObject.GetComponent<TapRecognizer>();
        // OnTap is subscribed only here, after tracking is running.
        tr.OnGesture += new GestureRecognizerTS<TapGesture>.GestureEventHandler(OnTap);
        showtext.text = "OnTapStart";

        //初始化所有国家
        InitAllCountry();
        //设置本地语言
        SetLocalLan();
        // SetLocalLan needs every country button active to write its label, and it deactivates
        // them all at the end. InitLan must therefore follow to show the en, es, zh and ko buttons
        // again.
        InitLan();
        yield return 0;
    }

    public IEnumerator ReSet()
    {
        // Pauses tracking for one second and restarts it, with IsStopped true for that interval.
        ObjectTracker objtracker = TrackerManager.Instance.GetTracker<ObjectTracker>();

        IsStopped = true;
        objtracker.Stop();
        yield return new WaitForSeconds(1f);
        IsStopped = false;
        objtracker.Start();
    }
    /// <summary>
    /// 根据默认语言，来的到响应的国旗
    /// </summary>
    private void SetLanguageIcon()
    {
        // Indexes countryflag by the enum value, so countryflag needs an entry for every Langue
        // value that can be current.
        if (countryflag[(int)locallan])
        {
            changelanguagebtn.GetComponent<UnityEngine.UI.Image>().sprite = countryflag[(int)locallan];
        }
    }
    /// <summary>
    /// 开启默认语音
    /// </summary>
    private void InitLan(){
        country [(int)Langue.en].SetActive(true);
        country [(int)Langue.es].SetActive(true);
        country [(int)Langue.zh].SetActive(true);
        country [(int)Langue.ko].SetActive(true);
    }
    /// <summary>
    /// 国家列表初始化语言
    /// </summary>
    void SetLocalLan()
    {
        // GetComponentInChildren skips inactive objects by default, so every button is activated
        // before its label is written.
        foreach (GameObject obj in country)
        {
                obj.SetActive(true);
        }
        switch (locallan)
        {
                //中国
            case Langue.zh:
                changlanguagebtntext.text = "中  文";
                country[(int)Langue.ko].GetComponentInChildren<Text>().text = "韩  文";
                country[(int)Langue.es].GetComponentInChildren<Text>().text = "西班牙文";
                country[(int)Langue.en].GetComponentInChildren<Text>().text = "英  文";
                country[(int)Langue.zh].GetComponentInChildren<Text>().text = "中  文";
                break;
                //英国
            case Langue.en:
                changlanguagebtntext.text = "English";
                country[(int)Langue.ko].GetComponentInChildren<Text>().text = "Korean";
                country[(int)Langue.es].GetComponentInChildren<Text>().text = "Spanish";
                country[(int)Langue.en].GetComponentInChildren<Text>().text = "English";
                country[(int)Langue.zh].GetComponentInChildren<Text>().text = "Chinese";
                break;
            //西班牙
            case Langue.es:
                changlanguagebtntext.text = "Español";
                country[(int)Langue.ko].GetComponentInChildren<Text>().text = "Coreano";
                country[(int)Langue.es].GetComponentInChildren<Text>().text = "Español";
                country[(int)Langue.en].GetComponentInChildren<Text>().text = "Inglés";
                country[(int)Langue.zh].GetComponentInChildren<Text>().text = "El Chino";
                break;
            // The ko branch writes only the list labels and leaves changlanguagebtntext as it was.
            case Langue.ko:
                    country[(int)Langue.ko].GetComponentInChildren<Text>().text = "한국어";
                country[(int)Langue.es].GetComponentInChildren<Text>().text = "스페인어";
                country[(int)Langue.en].GetComponentInChildren<Text>().text = "영어";
                country[(int)Langue.zh].GetComponentInChildren<Text>().text = "중국어";
                break;
        }


        // The flag is assigned directly here, without the sprite check that SetLanguageIcon makes.
        changelanguagebtn.GetComponent<UnityEngine.UI.Image>().sprite = countryflag[(int)locallan];
        foreach (GameObject obj in country)
        {  
            obj.SetActive(false);
        }
    }

    void Update()
    {
        // Escape, which is also the Android back button in Unity, quits the app at once.
        if (Input.GetKey(KeyCode.Escape))
        {
            Application.Quit();
        }

        // Releasing the mouse clears the UI click flag, so OnTap stops ignoring later taps on
        // cards.
        if (Input.GetMouseButtonUp(0) && uiselectScript != null)
        {
            uiselectScript.IsUIClick = false;
        }
    }

    void LateUpdate()
    {
        countrybtnclicked = false;
    }

    private CameraDevice.CameraDirection cd = CameraDevice.CameraDirection.CAMERA_FRONT;

    private IEnumerator StartResetFocusMode()
    {
        // If a camera instance exists but Vuforia is not yet enabled, the camera is started
        // directly. Otherwise the code waits for an instance, pauses 0.3 seconds and runs a full
        // stop, deinit, init and start in direction cd.
        if (CameraDevice.Instance != null && !QCARRuntimeUtilities.IsQCAREnabled())
        {
            CameraDevice.Instance.Init(cd);
            CameraDevice.Instance.Start();
        }
        else
        {
            while (CameraDevice.Instance == null)
            {
                yield return 0;
            }
            yield return new WaitForSeconds(0.3f);

            CameraDevice.Instance.Stop();
            CameraDevice.Instance.Deinit();
       
            CameraDevice.Instance.Init(cd);
            CameraDevice.Instance.Start();
        }

        // Frame format and focus are applied only once Vuforia reports it is enabled, after a
        // further 0.3 seconds.
        while (!QCARRuntimeUtilities.IsQCAREnabled() || CameraDevice.Instance == null)
        {
            yield return 0;
        }

        Debug.Log("StartResetFocusMode......end2");
        yield return new WaitForSeconds(0.3f);
        CameraDevice.Instance.SetFrameFormat(Vuforia.Image.PIXEL_FORMAT.RGB888, true);
        CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO);
  
       
        Debug.Log("StartResetFocusMode......end");

     }



    void OnApplicationPause(bool pauseStatus)
    {
        Debug.Log("OnApplicationPause...." + pauseStatus);
        // Only resuming triggers the camera reset; pausing does not.
        if (!pauseStatus)
        {
            StartCoroutine(StartResetFocusMode());
        }
    }
}
