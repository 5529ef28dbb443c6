/*
 * Scans a QR code from the Vuforia camera feed and uses its 18-character text as a license key to
 * register the device with a regional license server. Start waits for Vuforia, the tracker and a
 * usable video mode, sizes the scan rectangles, then hands off to CatchCameraImgLoop. Each pass of
 * that loop decodes one grayscale frame with ZXing into key, then calls CheckLic and, if the
 * device is not registered, Activate. Both server calls report only through shared fields
 * (bregisted, bactivated, bneterror, the counts and the error code), which the loop reads after
 * each yield.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Vuforia;
using UnityEngine.UI;
using ZXing;
using ZXing.Common;
using Image = Vuforia.Image;

public class CheckQrCodeLogin : MonoBehaviour
{
	public Text scantip;
	public Button returnbtn;
	public Button returnbtn1;
	public GameObject wait_loading;
	public Text wait_label;

	AsyncOperation asyncop = null;

	/// <summary>
	/// Fraction trimmed from each side of the camera image when Start computes camcapturerect.
	/// </summary>
	Vector2 xyscale;
	/// <summary>
	/// Screen-space square, 60% of the screen height and centered; HandleImg crops RGB565 and
	/// RGB888 frames with it.
	/// </summary>
	Rect capturerect ;

	Rect camcapturerect;
	float startscanheight;
	float endscanheight;
	float curheight;
	MultiFormatReader reader;
	BinaryBitmap binmap;
	int imgW;
	int imgH;
	string deviceid;
	/// <summary>
	/// Holds decoded text only when it is exactly 18 characters long, otherwise empty; the scan
	/// loop keeps running while it is empty or the device is neither registered nor activated.
	/// </summary>
	string key = string.Empty;
	/// <summary>
	/// Sent as the pid parameter in both license requests.
	/// </summary>
	string cardno = "001";
	string returned_msg = string.Empty;
	/// <summary>
	/// Filled from the reply's ErrorCode by HandleJson, 0 when the reply has none;
	/// GetErrorCodeString turns it into text.
	/// </summary>
	int returned_errorcode = -1;
	/// <summary>
	/// Set when a code of a length other than 18 was decoded; reset at the start of each loop pass.
	/// </summary>
	bool binvalidkey;
	bool bregisted;
	bool  bactivated;
	int AlreadyActive;
	int TotalActive;
	/// <summary>
	/// Set by CheckLic or Activate on an HTTP error or a 20-second timeout, and cleared when each
	/// request starts.
	/// </summary>
	bool bneterror;
	RepInfoNew repinfo = new RepInfoNew ();

	QCARBehaviour vuforia;

	Texture2D capturetex;

	Vuforia.ObjectTracker otracker;

	private void Awake()
	{
		// Only devices that GetSetting reports as iPhone X get the shifted return button.
		if (GetSetting.GetInstance.IsIPhoneX ()) {
			returnbtn.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (104.4f, -26.6f);
		}
	}

	void OnApplicationFocus()
	{
	}


	void SetLangUI()
	{
		// ReadXml runs here, before the scan loop's later dicuitext lookups; entries are indexed
		// by text id, then by the Langue member name from Enum.GetName.
		GlobalVal.ReadXml ();
		Langue curlang = GlobalVal.GetCurLang ();
		string langname = Enum.GetName (typeof(Langue), curlang);
		print (langname);
		scantip.text = GlobalVal.dicuitext ["4"] [langname];

	}

	// Star indicator at tips areas

	void indicatorStar(string msg)
	{
		wait_loading.SetActive(true);
		wait_label.text = msg;	
		wait_label.gameObject.SetActive (true);
	}

	// indicator should stop at tips areas

	void indicatorStop(string msg)
	{
		// The label stays visible with the final message while the spinner hides; hidewaitlabel
		// removes the label later.
		wait_label.text = msg;	
		wait_loading.SetActive(false);
	}

	// Tips areas dissepear

	void hidewaitlabel()
	{
		wait_label.gameObject.SetActive (false);
	}

	// Return to task selection without changing anything 

	public void OnReturn(GameObject _obj)
	{
		// LoadScene picks the destination from GlobalVal.mode.
		StartCoroutine (LoadScene());
	}

	// Temporarily unavailable

	void OnTry(GameObject _obj)
	{
		wait_loading.SetActive(true);
		wait_label.gameObject.SetActive (true);
		// The returned AsyncOperation is not kept, so the spinner stays up until the scene
		// switches.
		Application.LoadLevelAsync ("Ar");
	}

	/// <summary>
	/// Becomes true once SetFrameFormat succeeds; it gates DrawCrop in OnGUI and stops
	/// CatchCameraImg from setting the format again.
	/// </summary>
	private bool arcameraformat_inited = false;
	/// <summary>
	/// Side of the centered scan square in camera pixels; DrawCrop recomputes it on every GUI pass
	/// and HandleImg then rescales it to the buffer width.
	/// </summary>
	private int cropSize = 0;
	private float cropRate = 0.6f;
	private float screenSize;
	private int cameraWidth, cameraHeight;

	/// <summary>
	/// Finds the scale at which the camera image covers the screen, then converts 60% of the
	/// screen's matching side back into camera pixels.
	/// </summary>
	void DrawCrop()
	{
		int wid = Screen.width;
		int hei = Screen.height;

		cameraWidth = CameraDevice.Instance.GetVideoMode (CameraDevice.CameraDeviceMode.MODE_DEFAULT).width;
		cameraHeight = CameraDevice.Instance.GetVideoMode(CameraDevice.CameraDeviceMode.MODE_DEFAULT).height;

		float rate = 1f;
		// rate first fits the screen width, then the height if the width-fitted image is still too
		// short. Example: a 1280x720 camera on a 1920x1080 screen gives rate 1.5, and 1080 is not
		// greater than 720*1.5, so rate stays 1.5.
		if (wid > cameraWidth) {
			rate = (wid * 1f / cameraWidth * 1f);
		} 
		if (hei > cameraHeight * rate) {
			rate = hei * 1f / cameraHeight * 1f;
		}

		int fitcameraside = 0;
		int fitdeviceside = 0;
		// A landscape camera image is measured against the screen height; continuing the example,
		// screenSize is 648 and cropSize is (1080/1.5)*0.6 = 432.
		if (cameraWidth > cameraHeight) {
			fitcameraside = cameraHeight;
			fitdeviceside = Screen.height;
		} else {
			fitcameraside = cameraWidth;
			fitdeviceside = Screen.width;
		}

		screenSize = fitdeviceside * 0.6f;
		cropSize = (int)((fitdeviceside / rate) * 0.6);
	}

	void OnGUI()
	{
		// This runs on every GUI event, so cropSize is reset from the camera mode before HandleImg
		// rescales it for a frame.
		if (arcameraformat_inited)
			DrawCrop ();
	}
	IEnumerator Start()
	{
		// A temporary heavy resource, and memory cleaning.
		AsyncOperation asy = Resources.UnloadUnusedAssets ();
		while (!asy.isDone) {
			yield return 0;
		}
		GC.Collect ();
		// Init vuforia and camera.
		while(!QCARRuntimeUtilities.IsQCAREnabled ()||CameraDevice.Instance ==null)
		{
			yield return 0;
		}

		// Camera focus & display language

		while(otracker==null)
		{
			// The tracker may not exist yet while Vuforia initializes, so this retries every
			// frame.
			otracker = TrackerManager.Instance.GetTracker <Vuforia.ObjectTracker>() ;
			Debug.Log ("init  Ar camera please waiting................................... ");
			yield return 0;
		}

		// The focus result is only logged; scanning goes on even if continuous autofocus is
		// refused.
		bool bfocusset = CameraDevice.Instance.SetFocusMode (CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO);
		print ("focus set: " + bfocusset);

		SetLangUI ();

		// UI SIZE & POSITION
		screenSize = Screen.height * 0.6f;
		// Centered square of 60% of the screen height; on 1920x1080, screenSize is 648, x is 636
		// and y is 216.
		curheight = Screen.height / 2 + screenSize / 2;

		capturerect.width = screenSize;
		capturerect.height = screenSize;
		capturerect.x = Screen.width / 2 - screenSize / 2;
		capturerect.y = Screen.height / 2 - screenSize / 2;
		double res = Screen.width * 1f / Screen.height * 1f;
		double uiheigth = 768f;
		double uiwidth = 768f * res;

		if (returnbtn != null) {
			// Both return buttons go through OnReturn to LoadScene.
			returnbtn.onClick.AddListener (()=> OnReturn (returnbtn.gameObject));
		}

		if (returnbtn1 != null) {
			returnbtn1.onClick.AddListener (()=> OnReturn (returnbtn1.gameObject));
		}
		print ("0001");
		vuforia =this.gameObject.GetComponent (typeof(QCARBehaviour)) as QCARBehaviour;
		print ("0002");
		// One reader is reused for every decode.
		reader = new MultiFormatReader ();
		deviceid = AdUtils.GetDeviceID ();

		// The loop waits until the QCARBehaviour on this GameObject is enabled.
		while (!vuforia.enabled) {
			yield return 0;
		}
		print ("0003");
		while (CameraDevice.Instance == null) {
			yield return 0;
		}

		
		print ("0004");

		// Trying to set image width & height
		yield return 0;

		if (CameraDevice.Instance != null) {
			imgW = CameraDevice.Instance.GetVideoMode (CameraDevice.CameraDeviceMode.MODE_DEFAULT).width;
			imgH= CameraDevice.Instance.GetVideoMode (CameraDevice.CameraDeviceMode.MODE_DEFAULT).height;
			print ("0005");
			// The video mode can report zero dimensions until the camera runs, so it is polled
			// every frame; HandleImg later uses imgW to rescale cropSize.
			while (imgW == 0 || imgH == 0) {
				yield return 0;
				imgW = CameraDevice.Instance.GetVideoMode (CameraDevice.CameraDeviceMode.MODE_DEFAULT).width;
				imgH= CameraDevice.Instance.GetVideoMode (CameraDevice.CameraDeviceMode.MODE_DEFAULT).height;
			}

			print ("0006");


			// Trims an xyscale fraction from each edge; with xyscale.x 0.1 and imgW 640, x is 64
			// and width is 512.
			camcapturerect.x = imgW * xyscale.x;
			camcapturerect.y = imgH * xyscale.y;
			camcapturerect.width = imgW * (1 - 2 * xyscale.x);
			camcapturerect.height = imgH * (1 - 2 * xyscale.y);
		}
		// Start finishes only when the scan loop ends.
		yield return StartCoroutine (CatchCameraImgLoop ());

	}

	IEnumerator CatchCameraImgLoop()
	{
		print ("0007");
		// Exits once a key is held and either CheckLic reported the device registered or Activate
		// succeeded.
		while (string.IsNullOrEmpty(key) || (!bregisted && !bactivated)) {
			binvalidkey = false;
			// Decoding writes key and binvalidkey; a failed frame grab leaves key as it was.
			yield return StartCoroutine (CatchCameraImg(Image.PIXEL_FORMAT.GRAYSCALE));
			print ("0008");

			// The device IP is fetched once and reused as the ip parameter of Activate.
			if (NetTool.IP.Equals(string.Empty)) {
				yield return StartCoroutine (NetTool.GetIP ())	;
			}

			// Registed(regist & time limit) status & current device status check.
			if (!string.IsNullOrEmpty (key)) {
				
				string langname = GlobalVal.GetCurLangName ();

				indicatorStar (GlobalVal.dicuitext ["18"] [langname]);
				// On success CheckLic sets bregisted and the activation counts; on failure it sets
				// bneterror and leaves bregisted unchanged.
				yield return StartCoroutine (CheckLic (cardno, deviceid));
				if (!bregisted) {

					if (bneterror) {
						Debug.Log ("网络错误!!!!!!!!!!!!!!!!!!!!!!!!!");
						string tips = GlobalVal.dicuitext ["19"] [langname];
						indicatorStop (tips);
						yield return new WaitForSeconds (3);
						hidewaitlabel ();

						// continue skips the half-second pause at the bottom and scans again at
						// once.
						continue;
					}

					// Completely new device activation.
					yield return StartCoroutine (Activate (key, cardno, deviceid, NetTool.IP));
					if (bactivated) {

						// The Activated flag and the language taken from the key's prefix are
						// stored in PlayerPrefs, so they persist across runs.
						PlayerPrefs.SetInt ("Activated", 1);

						string nation = GetNation (key);
						PlayerPrefs.SetString ("PocketZoo_Language", nation);

						// Never try with the registed device
						GlobalVal.btry = false;

						string tips =GlobalVal.dicuitext ["12"] [langname] + "\n" ;

						// Remaining activations are TotalActive minus AlreadyActive; with 5 in
						// total and 2 used, the message shows 2 and 3.
						tips += GlobalVal.dicuitext ["15"] [langname]  + AlreadyActive + GlobalVal.dicuitext ["16"] [langname]  + (TotalActive - AlreadyActive) + GlobalVal.dicuitext ["17"] [langname] ;

						indicatorStop (tips);
						yield return new WaitForSeconds (3);

						// LoadScene is started without waiting; the loop condition then fails
						// because bactivated is true, so the loop ends.
						StartCoroutine (LoadScene ());
					} else {
						Debug.Log ("激活失败");
						Debug.Log (returned_errorcode);

						// returned_errorcode comes from the last parsed server reply.
						indicatorStop (GetErrorCodeString (returned_errorcode));
						yield return new WaitForSeconds (3);
						hidewaitlabel ();
					}
				} else {
					// An already registered device gets the same stored flags and message as a
					// fresh activation.
					PlayerPrefs.SetInt ("Activated", 1);

					string nation = GetNation (key);
					PlayerPrefs.SetString ("PocketZoo_Language", nation);

					GlobalVal.btry = false;

					Debug.Log ("已经激活");

					string tips =GlobalVal.dicuitext ["12"] [langname] + "\n" ;

					tips += GlobalVal.dicuitext ["15"] [langname]  + AlreadyActive + GlobalVal.dicuitext ["16"] [langname]  + (TotalActive - AlreadyActive) + GlobalVal.dicuitext ["17"] [langname] ;

					indicatorStop (tips);
					yield return new WaitForSeconds (3);
					StartCoroutine (LoadScene ());
				}
			} else if (binvalidkey) {
				indicatorStar (string.Empty);
				indicatorStop (GetErrorCodeString (6));
				yield return new WaitForSeconds (3);
				hidewaitlabel ();
			}

			// Half-second pause between scan attempts.
			yield return new WaitForSeconds (0.5f);
		}
	}

	string GetErrorCodeString(int _errorcode)
	{
		string langname = GlobalVal.GetCurLangName ();
		string ret = string.Empty;
	
		// Only codes 11 and 6 have their own texts; 0 and every other value use text id 13.
		if (_errorcode == 11) {
			ret = GlobalVal.dicuitext ["20"] [langname];
		} else 	if (_errorcode == 6) {
			ret = GlobalVal.dicuitext ["21"] [langname];
		} 
		else {
			ret = GlobalVal.dicuitext ["13"] [langname];
		}
		
		print (ret);
		return ret;
	}

	/// <summary>
	/// Needs at least two characters, which the 18-character keys always have. A lowercase first
	/// letter gives "cn" only for the exact prefix "cn" and "us" for any other, so "fr" gives "us";
	/// an uppercase or non-letter first character gives "cn".
	/// </summary>
	string GetNation(string _key)
	{
		string lang = _key.Substring (0, 2);
		if (lang [0] >= 'a' && lang [0] <= 'z') {
			if (lang.Equals ("cn")) {
				return "cn";
			} else	if (lang.Equals ("us")) {
				return "us";
			} else {
				return "us";
			}
		} else {
			return "cn";
		}
	}

	// Check WEB flag
	IEnumerator CheckLic(string _card, string _devid)
	{
		// The server region follows the key's prefix; cardno goes as pid and the device id as did.
		string nation = GetNation (key);
		string url;
		if (nation.Equals ("cn")) {
			print ("cn");
			 url = string.Format ("http://cn.license.example:8888/checklic_device.do?pid={0}&did={1}", _card, _devid);
		} else {
			print ("us");
			url = string.Format ("http://us.license.example:8888/checklic_device.do?pid={0}&did={1}", _card, _devid);
		}


		bneterror = false;
		WWW www = new WWW (url);
		float starttime = Time.time;
		bool bw3error = false;
		while(!www.isDone)
		{
			float curtime = Time.time;
			if (curtime - starttime > 20) {
				bw3error = true;
				break;
			}
			yield return 0;
		}
		if (!string.IsNullOrEmpty (www.error) || bw3error) {
			bneterror = true;
			yield break;
		}

		string message = www.text;
		string msg =string.Empty;
		// AlreadyActive, TotalActive and returned_errorcode are overwritten on every parsed reply,
		// with 0 for any field the reply lacks.
		bool bresult = HandleJson (message, out msg, out AlreadyActive, out TotalActive,out returned_errorcode);
		bregisted = bresult;
		returned_msg = msg;
	}


	/// <summary>
	/// Reads Statue and Message, which must be present, and the optional AlreadyActive, TotalActive
	/// and ErrorCode, which default to 0. Statue's text goes through bool.Parse, so it must read
	/// true or false in any case, and a non-numeric count makes int.Parse throw.
	/// </summary>
	bool HandleJson(string _txt, out string _message, out int _AlreadyActive, out int _TotalActive, out int _returned_errorcode)
	{
		print (_txt);
		LitJson.JsonData jd = LitJson.JsonMapper.ToObject (_txt);
		LitJson.JsonData statue = jd ["Statue"];
		LitJson.JsonData message = jd ["Message"];
		LitJson.JsonData AlreadyActive = null;
		LitJson.JsonData TotalActive = null;
		LitJson.JsonData ErrorCode = null;


		if (jd.ContainsKey ("AlreadyActive")) {
			print ("00");
			AlreadyActive = jd ["AlreadyActive"];
		} 

		if (jd.ContainsKey ("TotalActive")) {
			print ("01");
			TotalActive = jd ["TotalActive"];
		}

		if (jd.ContainsKey ("ErrorCode")) {
			print ("02");
			ErrorCode = jd ["ErrorCode"];
		}

		_message = message.ToString();
		bool bresult = bool.Parse (statue.ToString ());
		_AlreadyActive = (AlreadyActive == null) ? 0 : int.Parse (AlreadyActive.ToString ());
		print ("_AlreadyActive: " + _AlreadyActive);
		_TotalActive = (TotalActive == null) ? 0 : int.Parse (TotalActive.ToString ());
		print ("_TotalActive: " + _TotalActive);
		_returned_errorcode = (ErrorCode == null) ?0 :int.Parse (ErrorCode.ToString());
		print ("_returned_errorcode: " + _returned_errorcode);

		return bresult;
	}

	// Activate at web part 
	IEnumerator Activate (string _key, string _card, string _devid, string _ip)
	{
		// The region comes from the key field rather than _key; the only caller passes key, so the
		// two are the same.
		string nation = GetNation (key);
		string url;
		if(nation.Equals("cn"))
		{
			print("cn");
		url = string.Format ("http://cn.license.example:8888/activation_device.do?key={0}&pid={1}&did={2}&ip={3}",_key, _card, _devid, _ip);
		}else{print("us");
			url = string.Format ("http://us.license.example:8888/activation_device.do?key={0}&pid={1}&did={2}&ip={3}",_key, _card, _devid, _ip);
		}

		bneterror = false;
		Debug.Log (_card);
		Debug.Log (_devid);
		Debug.Log (_ip);
		WWW www = new WWW (url);
		float starttime = Time.time;
		bool bw3error = false;
		while(!www.isDone)
		{
			float curtime = Time.time;
			if (curtime - starttime > 20) {
				bw3error = true;
				break;
			}
			yield return 0;
		}


		// On error or timeout only bneterror is set, so bactivated keeps its previous value.
		if (!string.IsNullOrEmpty (www.error) || bw3error) {
			print ("www: " + www.error);
			bneterror = true;
			yield break;
		}

		string message = www.text;
		string msg = string.Empty;
		// Unlike CheckLic, the parsed message text is not stored.
		bool bresult = HandleJson (message, out msg, out AlreadyActive, out TotalActive, out returned_errorcode);
		bactivated = bresult;
	}


	// Enter the AR environmengt
	IEnumerator LoadScene()
	{
		// Each branch unloads unused assets, collects memory and waits a second before a
		// synchronous load; a mode other than fromar or web loads nothing.
		if (GlobalVal.mode == Mode.fromar) {
			
			AsyncOperation asy = Resources.UnloadUnusedAssets ();
			while (!asy.isDone) {
				yield return 0;
			}
			GC.Collect ();
			yield return new WaitForSeconds (1f);
			Application.LoadLevel ("LoadAr");
		} else if(GlobalVal.mode == Mode.web)
		{
			
			AsyncOperation asy = Resources.UnloadUnusedAssets ();
			while (!asy.isDone) {
				yield return 0;
			}
			GC.Collect ();
			yield return new WaitForSeconds (1f);
			Application.LoadLevel ("Homepage");
		}
		yield return 0;
	}

	/// <summary>
	/// Reads a screen rectangle after rendering, converts it with HandleTexture and applies the
	/// same 18-character rule as GetCameraImage. The texture is destroyed before decoding, so
	/// nothing is kept between calls.
	/// </summary>
	public IEnumerator CatchCameraImg(Rect _capturerect )
	{	BinaryBitmap binmap=null;
		capturetex = new Texture2D ((int)_capturerect.width, (int)_capturerect.height);
		// ReadPixels reads the rendered frame, so it must come after WaitForEndOfFrame.
		yield return new WaitForEndOfFrame ();
		capturetex.ReadPixels (_capturerect, 0,0);

		yield return new WaitForSeconds (0.1f);

		capturetex.Apply ();
		HandleTexture (out binmap);
		if (capturetex != null) {
			Destroy (capturetex);
			capturetex = null;
		}

		if (binmap != null) {
			
			Result result = reader.decode (binmap);
			string qrcode = string.Empty;
			if(result!=null)
			{
				qrcode =result.Text.Trim();
				Debug.Log ("qrcode length: "+qrcode.Length);
			}
			if (qrcode.Length > 0 && qrcode.Length != 18)
			{
				binvalidkey = true;
			}
			if(qrcode.Length!=18)
				key = string.Empty;
			else
				key = qrcode;
			binmap = null;

		}



		yield return 0;
	}

	/// <summary>
	/// Gives a null bitmap when no capture texture exists.
	/// </summary>
	void HandleTexture( out BinaryBitmap _binmap)
	{	
		if (capturetex == null) {
			_binmap = null;
			return;
		}
		HandleTexture (capturetex, out _binmap);
	}

	void HandleTexture (Texture2D _img,out BinaryBitmap _binmap)
	{
		int w = _img.width;
		int h = _img.height;

		Color32[] cols = _img.GetPixels32 ();
		// Three bytes per pixel in r, g, b order with alpha dropped; a 100x100 texture gives 30000
		// bytes.
		byte[] bits = new byte[cols.Length * 3];
		int i = 0;
		for (int n = 0; n < cols.Length;n++){
			
				bits [i++] = cols [n].r;
				bits [i++] = cols [n].g;
				bits [i++] = cols [n].b;
		}

		RGBLuminanceSource rSrc = new RGBLuminanceSource (bits, w, h);
		HybridBinarizer bin = new HybridBinarizer(rSrc);
		BinaryBitmap binmap = new BinaryBitmap (bin);

		_binmap = binmap;
	

	}

	/// <summary>
	/// The format is set only once; if SetFrameFormat fails, the flag stays false and the next call
	/// tries again.
	/// </summary>
	public IEnumerator CatchCameraImg( Image.PIXEL_FORMAT _format)
	{
		if (!arcameraformat_inited) {
			arcameraformat_inited = CameraDevice.Instance.SetFrameFormat (_format, true);
		}
		if (!arcameraformat_inited) {
			yield break;
		}

		yield return StartCoroutine (GetCameraImage (_format));
	}

	/// <summary>
	/// 捕获视频帧
	/// </summary>
	Vuforia.Image img;
	/// <summary>
	/// img is requested once and the same object goes to HandleImg on later calls; while it is null
	/// nothing is decoded and key keeps its value.
	/// </summary>
	private IEnumerator GetCameraImage(Image.PIXEL_FORMAT _format)
	{
		if (img == null) {
			img = CameraDevice.Instance.GetCameraImage (_format);

			if (img == null) {
				yield break;
			}
		}

		HandleImg (img, out binmap);
		
		// A null decode result leaves qrcode empty, which clears key; a non-empty text of another
		// length also sets binvalidkey.
		if (binmap != null && binmap.Width>0) {

			Result result = reader.decode (binmap);
			string qrcode = string.Empty;
			if(result!=null)
			{
				qrcode =result.Text.Trim();
			}
			if (qrcode.Length > 0 && qrcode.Length != 18)
			{
				binvalidkey = true;
			}
			if(qrcode.Length!=18)
				key = string.Empty;
			else
				key = qrcode;
			binmap = null;

		}
	}

	/// <summary>
	/// 截取二维码区域并处理(另外进行一定的缩放处理)
	/// </summary>
	void HandleImg(Image _img, out BinaryBitmap _binmap)
	{	


		int w = _img.Width;
		int h = _img.Height;
		_binmap = null;

		// RGB565 and RGB888 frames are cropped with the screen-space capturerect, and grayscale
		// frames, the format the scan loop requests, to a centered square; any other format leaves
		// _binmap null.
		if (_img.PixelFormat == Image.PIXEL_FORMAT.RGB565) {
			RGBLuminanceSource rSrc = new RGBLuminanceSource (_img.Pixels, _img.BufferWidth, _img.BufferHeight, RGBLuminanceSource.BitmapFormat.RGB565);
			RGBLuminanceSource rFinalSrc = Crop (rSrc, capturerect);

			_binmap = new BinaryBitmap (new HybridBinarizer (rFinalSrc));
		} else if (_img.PixelFormat ==Image.PIXEL_FORMAT.RGB888) {
			RGBLuminanceSource rSrc = new RGBLuminanceSource (_img.Pixels, _img.BufferWidth, _img.BufferHeight, RGBLuminanceSource.BitmapFormat.RGB24);
			RGBLuminanceSource rFinalSrc = Crop (rSrc, capturerect);
			_binmap = new BinaryBitmap (new HybridBinarizer (rFinalSrc));
		}  else if (_img.PixelFormat == Image.PIXEL_FORMAT.GRAYSCALE) {
			RGBLuminanceSource rSrc = new RGBLuminanceSource (_img.Pixels, _img.BufferWidth, _img.BufferHeight, RGBLuminanceSource.BitmapFormat.Gray8);

			Rect clipRect = new Rect ();
			// Scales cropSize from video-mode pixels to buffer pixels. Example: buffer 1280x720,
			// imgW 1280 and cropSize 432 give a square at x 424, y 144 with side 432.
			float rate =(float)_img.BufferWidth/ (float)imgW;
			cropSize = (int)(cropSize*rate);
			clipRect.width =cropSize;
			clipRect.height = cropSize;
			clipRect.x = _img.BufferWidth / 2f - clipRect.width / 2;
			clipRect.y = _img.BufferHeight/ 2f - clipRect.height / 2;
			RGBLuminanceSource rFinalSrc = Crop (rSrc, clipRect);
			_binmap = new BinaryBitmap (new HybridBinarizer (rFinalSrc));
		}

	}
	/// <summary>
	/// 截图
	/// </summary>
	private RGBLuminanceSource Crop(RGBLuminanceSource _src, Rect _rect)
	{
		// The as cast yields null if crop returns anything other than an RGBLuminanceSource.
		RGBLuminanceSource cropSrc = (BaseLuminanceSource)_src.crop ((int)_rect.x, (int)_rect.y, (int)_rect.width, (int)_rect.height) as RGBLuminanceSource;

		return cropSrc;
	}

	void Update()
	{
		// Escape quits the application at any point during scanning.
		if (Input.GetKey (KeyCode.Escape)) {
			Application.Quit ();
		}
	}

}
