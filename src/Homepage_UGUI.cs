using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using System.Linq;
using LitJson;
using System.IO;


#if UNITY_IOS
using UnityEngine.iOS;
#endif

using ZXing;
using ZXing.QrCode;

public class Homepage_UGUI : MonoBehaviour
{
	public Text showtext;
	public AudioClip bu;

	public Text tstart;
	public Text tanim;
	public Text tinfo;
	public Text tbrowse;
	public Text tselelang;
	public Text txtprint;

	public Button[] cards;
	int curcardindex;
	public Light blinklight;
	public float blinkspeed;
	public float baseintense;
	public float waveintense;
	public float shiftdelaytime;

	public GameObject uiroot;
	public GameObject dialog_prefab;
	public GameObject panel_collider;
	public GameObject printTip;

	AudioSource audioSource;
	
	public Button btn_selectLan;
	public Button btn_setting;
	public Button btn_print;

	public GameObject maskobj;

	public GameObject panel_Lan;
	public GameObject panel_setting;

	bool isShowPanel;

	Langue lastlan = Langue.none;
	public Transform plane_bg;
	public Transform btn_SelectLan;

	public GameObject CameraPermision;
	public static bool bShowPermision = false;
	
	
	public static string GetCurrentLanguage()
	{
		AndroidJavaClass javaLocale = new AndroidJavaClass("java.util.Locale");
		AndroidJavaObject locale = javaLocale.CallStatic<AndroidJavaObject>("getDefault");
		string language = locale.Call<string>("getLanguage");
		javaLocale.Dispose();
		locale.Dispose();
		return language;
	
	}
	
	
	public void ShareFile(string _filename)
	{
		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		Debug.Log("jc:"+jc.ToString());
		AndroidJavaObject activity = jc.GetStatic<AndroidJavaObject>("currentActivity");
		Debug.Log("activity:"+activity.ToString());
		AndroidJavaClass jo = new AndroidJavaClass("com.kk.shareprint.MainActivity");
		Debug.Log("jo:"+jo.ToString());
		jo.CallStatic("ShareFile",activity,_filename);
		jc.Dispose();
		activity.Dispose();
		jo.Dispose();
	}

	void OnEnable()
	{
		btn_selectLan.onClick.AddListener (delegate {
			panel_Lan.SetActive(true);
			panel_setting.SetActive(false);
			maskobj.SetActive(true);
			
		});
		
		btn_setting.onClick.AddListener(delegate {
			panel_Lan.SetActive(false);
			panel_setting.SetActive(true);
			maskobj.SetActive(true);
			
		});
				
		btn_print.onClick.AddListener(delegate {

			maskobj.SetActive(true);

		});
	
	}


	public void ShowActivateDialog()
	{
		GameObject dialog = GameObject.Instantiate(dialog_prefab);
		dialog.transform.parent = uiroot.transform;
		Dialog d = dialog.GetComponent<Dialog>();
		d.mode = Mode.fromhome;
		d.Init();
	}

	public void DoCollider(bool _bshow=true)
	{
		panel_collider.SetActive(_bshow);
	}

	public void PlaySound()
	{
		AudioSource.PlayClipAtPoint(bu,Vector3.zero);
	}

	public void SetLangUI()
	{
		//curlang
		Langue lang = Buy.CurrentLanSetting;
		string strcurlang = Enum.GetName(typeof(Langue),lang);
		print(strcurlang);
		tstart.text = GlobalVal.dicuitext["0"][strcurlang];
		tanim.text = GlobalVal.dicuitext["1"][strcurlang];
		tinfo.text = GlobalVal.dicuitext["2"][strcurlang];
		tbrowse.text = GlobalVal.dicuitext["3"][strcurlang];
		tselelang.text = GlobalVal.dicuitext["11"][strcurlang];
		txtprint.text = GlobalVal.dicuitext["2"][strcurlang];
	}

	public void StartAr()
	{
		print("startar");
		HideAllCards();
		Application.LoadLevel("LoadAr");
	}

	void HideAllCards()
	{
		foreach (var item in cards) {
			GameObject g = item.gameObject;
			g.SetActive(false);
		}
	}

	public void PlayAnim()
	{
		print("playanim");
		Handheld.PlayFullScreenMovie("neobear.mp4", Color.black, FullScreenMovieControlMode.CancelOnInput);
	}


	public void Discover()
	{
		printTip.SetActive(true);
	}

	public void Explore()
	{
		print("explore");
		Application.LoadLevelAsync("Browse");
	}
	
	public void SeleLang()
	{
		Application.LoadLevel("Help");
	}
	
	
	void Awake()
	{
		if(GetSetting.GetInstance.IsIPhoneX()){
			plane_bg.localScale = new Vector3(140,51.60994f,73);
			plane_bg.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(693,-1,10);
			btn_SelectLan.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(120,-80,0);
		}
		audioSource = GetComponent<AudioSource>();
		Resources.UnloadUnusedAssets();
		CheckLocalLang2();
		InitDownloadedLang2();

		InitLanguage();

		
		
	}

	void InitLanguage()
	{
		Langue newlan = GetLocalLang();
		if(!PlayerPrefs.HasKey("LanguageFlag")){
			lastlan = GetLocalLang();
			PlayerPrefs.SetInt("LanguageFlag", 0);
			PlayerPrefs.SetString("lastLan", EnumTool.EnumtoString(lastlan));
		}else{
			lastlan = EnumTool.StringtoEnum(PlayerPrefs.GetString("lastLan"));
			if(newlan != lastlan){
				PlayerPrefs.SetString("lastLan", EnumTool.EnumtoString(newlan));
				PlayerPrefs.DeleteKey("FirstStart");
			}
		}
		PlayerPrefs.SetInt("lan_en", 1);
		PlayerPrefs.SetInt("lan_zh", 1);
		PlayerPrefs.SetInt("lan_ko", 1);
		PlayerPrefs.SetInt("lan_es", 1);

	}

	void FirstSetAudioLang()
	{
		if(PlayerPrefs.HasKey("AudioLang")){
			string[] audiolang = GlobalVal.GetAudioLang();
			for (int i = 0; i < audiolang.Length; i++) {
				int index = (int)EnumTool.StringtoEnum(audiolang[i]);
				if(GlobalVal.langueDownloaded[index]){
				}
			}
			
		}else{
			Langue cur = GlobalVal.GetCurLang();
			System.Collections.Generic.List<string> namelist = new System.Collections.Generic.List<string>();
			namelist.Add(EnumTool.EnumtoString(cur));
			string[] newnamelist = new string[namelist.Count];
			namelist.CopyTo(newnamelist);
			GlobalVal.SetAudioLang(newnamelist);
		}
	}

	void CheckLocalLang2()
	{
		string temp = GlobalVal.GetCurLangName();
		print("001 curlangname: "+temp);
		if(!temp.Equals(string.Empty)){
			print("002");
			if(GlobalVal.alllanguage.Contains(temp)){
				print("003 curlangname: "+temp);
				GlobalVal.SetCurLang(temp);
				GlobalVal.audiolang = EnumTool.StringtoEnum(temp);
			}else{
				print("004 curlangname: "+temp);
				GlobalVal.SetCurLang(GlobalVal.alllanguage[0]);
				GlobalVal.audiolang = EnumTool.StringtoEnum(GlobalVal.alllanguage[0]);
			}
		}else{
			showtext.text = string.Empty;
			Langue localang = GetLocalLang();
			string strcurlang = EnumTool.EnumtoString(localang);
			print("005 langname: "+strcurlang);
			print(strcurlang);
			showtext.text += strcurlang+"\n";
			if(GlobalVal.alllanguage.Contains(strcurlang)){
				print("006 langname: "+strcurlang);
				print("00000000000000");
				GlobalVal.SetCurLang(strcurlang);
				GlobalVal.audiolang = EnumTool.StringtoEnum(strcurlang);
			}else{
				print("11111111111111111111111");
				print("007 langname: "+strcurlang);
				GlobalVal.SetCurLang(Langue.en);
				GlobalVal.audiolang = Langue.en;
			}
		}
	}

	void InitDownloadedLang2()
	{
		for (int i = 0; i < 10; i++) {
			Langue lang = (Langue)i;
			string name = EnumTool.EnumtoString(lang);
			if(GlobalVal.alllanguage.Contains(name))
				GlobalVal.langueDownloaded[i] = true;
		}
	}

	public static Langue GetLocalLang()
	{
		string langname = GetCurrentLanguage();
		print("langname: "+langname);
		langname = langname.Substring(0, 2);
		bool isdeflan = IsDefaultLan(langname);
		if(isdeflan){
			Langue lang = EnumTool.StringtoEnum(langname);
			return lang; 
		}
		return Langue.en;
	}
		
	private static bool IsDefaultLan(string lan)
	{
		if(lan.Equals("zh") || lan.Equals("ko") || lan.Equals("es"))
			return true;
		return false;
	}
	// Use this for initialization
	void Start()
	{
		audioSource.Play();
		UnityEngine.Random.seed = (int)DateTime.Now.Ticks;
		RandomBlink();
		int activenum = PlayerPrefs.GetInt("Activated");
		if(activenum == 1)
			GlobalVal.btry = false;
		else
			GlobalVal.btry = true;
		GlobalVal.ReadXml();
		SetLangUI();
		//show permision dialog
		if(bShowPermision)
		{
			ShowPermision();
			bShowPermision = false;
		}
	}
	// Update is called once per frame
	void Update()
	{
		BlinkLight(Time.time);
		if(Input.GetKey(KeyCode.Escape)){
			Application.Quit();
		}
		
		if(Input.GetMouseButtonDown(0)){
			Debug.Log("Update...2");
			RaycastHit hit;
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			if(Physics.Raycast(ray,out hit)){
				if(hit.collider.name.EndsWith("Tip"))
				{
					
					Debug.Log("UI tip");
				}
			}else
			{
				Debug.Log("UI other");
				panel_Lan.SetActive(false);
				panel_setting.SetActive (false);
				printTip.SetActive(false);
				maskobj.SetActive(false);
			}
		}
		
	}

	void RandomBlink()
	{
		int index = UnityEngine.Random.Range(0,199967);
		index = (index % 4);
		while(index == curcardindex){
			index = UnityEngine.Random.Range(0,199967);
			index = (index % 4);
		}
		curcardindex = index;
		Vector3 v = cards[curcardindex].gameObject.transform.position;

		Vector3 lightv = v;
		lightv.z =( blinklight.transform.position.z );
		blinklight.transform.position = lightv;

		Invoke("RandomBlink",shiftdelaytime);
	}

	void BlinkLight(float _t)
	{
		if(blinklight == null){
			return;
		}
		blinklight.intensity = Mathf.Sin(_t * blinkspeed) * waveintense + baseintense;
	}

	void ShowAnimal(GameObject _obj)
	{
		GameObject o = _obj.transform.GetChild(0).gameObject;
		o.SetActive(true);
		StartCoroutine(DelayedHide(o));
	}

	IEnumerator DelayedHide(GameObject _obj)
	{
		yield return new WaitForSeconds(2);
		_obj.SetActive(false);
	}

	public void SendFile()
	{
		Debug.Log("send file !!!!!!!!!!!!");
		StartCoroutine(SendFile2());
	}

	IEnumerator SendFile2()
	{
		yield return 0;
		string srcfile = "jar:file://" + Application.dataPath+"!/assets/popupzoo.pdf";
		string desfile = Application.persistentDataPath+"/popupzoo.pdf";
		
		WWW www = new WWW(srcfile);
		yield return www;
		byte[] fileData = www.bytes;
		Debug.Log("001");
		FileStream desFS = new FileStream (desfile,FileMode.Create);
		desFS.Write (fileData, 0, fileData.Length);
		desFS.Flush ();
		desFS.Close();
		desFS.Dispose();
		Debug.Log(desfile);
		
		ShareFile(desfile);
		
	}
	

	public void ShowPermision()
	{
		CameraPermision.SetActive(true);
		GameObject Camera_back = CameraPermision.transform.Find("Text").gameObject;
		Langue lang = Buy.CurrentLanSetting;
		string strcurlang = EnumTool.EnumtoString(lang);
		string strTranslate = GlobalVal.dicuitext["29"][strcurlang];
		Camera_back.GetComponent<Text>().text = strTranslate;
		Invoke("ClosePermision",2.0f);
	}
	
	public void ClosePermision()
	{
		CameraPermision.SetActive(false);
	}
	
	
}
