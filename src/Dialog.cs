/*
 * Shows a confirmation dialog that sends the user to the LoadQR scene. The dialog can be opened
 * from the homepage or from the AR screen, and mode says which. Init must be called after mode is
 * set. It wires the buttons, fills in the localized texts, finds the owning screen by tag, and
 * asks that screen to switch its colliders. Confirming shuts down the AR camera when needed,
 * stores mode in GlobalVal, frees unused assets and loads LoadQR. Cancelling destroys the dialog
 * and undoes the collider change.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Text;
using System;
using Vuforia;

public class Dialog : MonoBehaviour {
    public Button btn_ok;
    public Button btn_cancel;
    public Text txt_title;
    public Text txt_ok;
    public Text txt_cancel;
    public Button btn_URL;
    Homepage_UGUI home;
	ArManager_UGUI armgr;

	public Mode mode;

    void Start()
    {
		btn_URL.onClick.AddListener(()=>{
            Application.OpenURL("http://www.sample-maker.example/");
        });

        // Moves the link button to a fixed spot for each language so it lines up with the web
        // address inside the localized title text.
        switch (Buy.CurrentLanSetting)
        {
            case Langue.zh:
                btn_URL.GetComponent<RectTransform>().anchoredPosition = new Vector2(208,97);
                break;
            case Langue.en:
                btn_URL.GetComponent<RectTransform>().anchoredPosition = new Vector2(105, 85);
                break;
            case Langue.es:
                btn_URL.GetComponent<RectTransform>().anchoredPosition = new Vector2(123, 80);
                break;
            case Langue.ko:
                btn_URL.GetComponent<RectTransform>().anchoredPosition = new Vector2(-217, 115);
                break;
        }

    }

    void GoToCheckQC()
    {
		if (mode == Mode.fromar)
        {
            // When coming from AR, the owner's dialog flag is cleared, its cache is emptied, and
            // the camera device is stopped and deinitialised before the scene switches.
            armgr.bdialog_shown = false;
            armgr.ClearCacheAll();
            if(CameraDevice.Instance!=null)
            {
                CameraDevice.Instance.Stop();
                CameraDevice.Instance.Deinit();
            }
				
		}
        GlobalVal.mode = mode;
        StartCoroutine(GotoCheckQC2());
    }


    IEnumerator GotoCheckQC2()
    {
        // Waits for unused assets to finish unloading and forces a garbage collection before
        // loading the next scene.
        AsyncOperation asy = Resources.UnloadUnusedAssets();
        while (!asy.isDone) yield return 0;
        GC.Collect();
        Application.LoadLevel("LoadQR");
    }

    void CancelCheckQC()
	{
        if (mode == Mode.fromar)
        {
            armgr.bdialog_shown = false;
        }
        // The owner's collider state is restored after this object is scheduled for destruction.
        // Destroy only takes effect at the end of the frame, so the switch below still runs.
        gameObject.SetActive(false);
        Destroy(gameObject);
        switch(mode)
        {
            case Mode.normal:
                home.DoCollider(false);
                break;
            case Mode.fromar:
                armgr.DoCollider(false);
                break;

        }
		
    }
    /// <summary>
    /// Sets up the owner reference (home or armgr) that the cancel and confirm paths depend on, so
    /// Init must run before either button can be used.
    /// </summary>
    public void Init()
    {
        btn_ok.onClick.AddListener(GoToCheckQC);
        btn_cancel.onClick.AddListener(CancelCheckQC);
        SetUI();
        switch (mode)
        {
            case Mode.normal:
                home = GameObject.FindGameObjectWithTag("homepageobj").GetComponent<Homepage_UGUI>();
                home.DoCollider(true);
                break;
            case Mode.fromar:
                armgr = GameObject.FindGameObjectWithTag("armanagerobj").GetComponent<ArManager_UGUI>();
                armgr.DoCollider(true);
                break;
        }
    }

    void SetUI()
    {
        Langue lang = Buy.CurrentLanSetting;
        string langname = EnumTool.EnumtoString(lang);

        string str1 = GlobalVal.dicuitext["23"][langname];

        StringBuilder sbr = new StringBuilder(str1);
        string find = "www.sample-maker.example";
        int start = str1.IndexOf(find);
        int len = find.Length;
        if (start >= 0)
        {
            // The closing tags are inserted first. Inserting them after the opening tags would
            // shift the text and make start+len point to the wrong place. For example, with start
            // 10 and len 5, "</i></color>" goes in at 15, then the opening tags go in at 10.
            sbr.Insert(start+len, "</i></color>");
            sbr.Insert(start, "<color=#0000ffff><i>");
        }

        txt_title.text = sbr.ToString();
        txt_ok.text = GlobalVal.dicuitext["24"][langname];
        txt_cancel.text = GlobalVal.dicuitext["25"][langname];


    }

   
}
