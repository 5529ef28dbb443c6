/*
 * Shows one of five model prefabs at the world origin and lets touch input browse, turn and
 * inspect it. Next and Prev destroy the current model and spawn the neighbouring prefab. Rot spins
 * the model about the world Y axis and orbits the main camera up and down around lookatpoint. Zoom
 * moves the camera along that same orbit, with the distance limited to minz..maxz and the pitch to
 * minangle..maxangle. Start must run before Zoom or Rot, because it captures the camera and the
 * starting orbit radius. OnTap plays the model's animation and its sound.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(FingerAction_Browse))]
public class Browse : MonoBehaviour
{
    /// <summary>
    /// Next and Prev wrap the index over 0..4, so at least five prefabs are expected here.
    /// </summary>
    public GameObject[] animals;
    public int curindex = 0;

    public float minangle = 5;
    public float maxangle = 85;
    public float minz = 7;
    public float maxz = 20;
    /// <summary>
    /// Orbit radius, meaning the camera's distance from lookatpoint. Start measures it, Zoom keeps
    /// it within minz..maxz, and RotCam uses it as the pivot distance.
    /// </summary>
    float curz = 0;

    public float rotspeed = 0.1f;
    public float zoomspeed = 0.1f;
    public Transform returnBtn;
    public Transform leftBtn;
    public Transform rightBtn;
    Quaternion currot = Quaternion.identity;
    /// <summary>
    /// Default spawn yaw of -45°. Only the prefab at index 1 is spawned at +45° instead.
    /// </summary>
    Quaternion q45 = Quaternion.Euler(new Vector3(0, -45, 0));
    /// <summary>
    /// Step size, in the same units as Rot's camera input, that Rot uses to split a pitch change so
    /// the limits are checked along the way.
    /// </summary>
    public float minrot = 0.01f;

    public GameObject Cur_AnimalObj
    {
        get { return cur_animalobj; }
        set { cur_animalobj = value; }
    }



    public GameObject cur_animalobj;
    public Transform lookatpoint;

    GameObject camobj;

    public void Next()
	{
        print("next");
		curindex++;
		curindex %= 5;
        Destroy(cur_animalobj);
        // The model at index 1 is spawned facing the opposite diagonal from all the others.
        if(curindex==1)
            cur_animalobj = Instantiate(animals[curindex], Vector3.zero,Quaternion.Euler(new Vector3(0,45,0))) as GameObject;
        else
            cur_animalobj = Instantiate(animals[curindex], Vector3.zero, q45) as GameObject;

        // Every prefab needs a ParticleEmitter somewhere in its hierarchy, because pe is used
        // straight away. The emitter is disabled now, and DisablePE turns its emission off one
        // second later.
        ParticleEmitter pe= cur_animalobj.GetComponentInChildren<ParticleEmitter>();
        pe.enabled = false;
        StartCoroutine(DisablePE(pe));

    }
	public void Prev()
	{
        print("prev");
		curindex--;
		// Stepping back from 0 wraps to the last index, 4.
		if (curindex < 0)
			curindex = 4;
        Destroy(cur_animalobj);
        if (curindex == 1)
            cur_animalobj = Instantiate(animals[curindex], Vector3.zero, Quaternion.Euler(new Vector3(0, 45, 0))) as GameObject;
        else
            cur_animalobj = Instantiate(animals[curindex], Vector3.zero, q45) as GameObject;

        ParticleEmitter pe = cur_animalobj.GetComponentInChildren<ParticleEmitter>();
        pe.enabled = false;
        StartCoroutine(DisablePE(pe));
    }
	public void Zoom(float _dis)
    {
        // Converts the camera's current pitch to radians. Zooming changes only the distance and
        // keeps this angle.
        float lx = camobj.transform.eulerAngles.x*Mathf.Deg2Rad;
        curz -= _dis * zoomspeed;
        if (curz < minz)
        {
            curz = minz;
        }
        if (curz > maxz)
        {
            curz = maxz;
        }
        Vector3 pos = lookatpoint.position;
        Vector3 newpos = pos;
        // The camera is placed on the +Z side of lookatpoint at the current pitch. For example, at
        // 30° pitch with curz 10, it sits 5 units above the point and about 8.66 units in front of
        // it.
        newpos.y += curz * Mathf.Sin(lx);
        newpos.z += curz * Mathf.Cos(lx);
        camobj.transform.position = newpos;
    }
    public void Rot(float _degreeobj,float _degreecam)
    {
        // The model always turns by the full input. The camera's share is applied in steps so it
        // stops cleanly at a pitch limit.
        RotObj(_degreeobj * rotspeed);
        if (_degreecam >= 0)
        {
            float d = minrot;
            // Each loop pass applies one step of minrot scaled by rotspeed. The loop returns early
            // as soon as RotCam reports that a limit was hit.
            while (d <= _degreecam)
            {              
                bool res = RotCam(minrot * rotspeed);
                if (!res)
                {
                    return;
                }
                d += minrot;
            }
            // Applies the part left over after the whole steps. For example, with input 0.035 and
            // minrot 0.01, three steps run, d ends at 0.04, and f = 0.035 − 0.03 = 0.005.
            float f = _degreecam - (d - minrot);
            RotCam(f * rotspeed);
        }
        else
        {
            float d = -minrot;
            while (d >= _degreecam)
            {              
                bool res = RotCam(-minrot * rotspeed);
                if (!res)
                {
                    return;
                }
                d -= minrot;
            }
            // Mirror of the positive branch. With input −0.035, three negative steps run, and f =
            // −0.035 − (−0.03) = −0.005.
            float f = _degreecam - (d + minrot);
            RotCam(f * rotspeed);
        }
      
    }
   
    private void RotObj(float _degree)
    {
        cur_animalobj.transform.Rotate(Vector3.up, _degree, Space.World);
        currot = cur_animalobj.transform.rotation;
    }
    /// <summary>
    /// Orbits the camera about lookatpoint. It moves forward by curz onto the pivot, pitches there,
    /// then backs out by curz. It returns false, after rotating back to the nearest limit, when the
    /// pitch leaves minangle..maxangle.
    /// </summary>
    private bool RotCam(float _degree)
    {
        // Since the camera faces lookatpoint, moving forward by curz along its own Z axis lands
        // exactly on it.
        camobj.transform.Translate(0, 0, curz, Space.Self);
        camobj.transform.Rotate(Vector3.right, _degree);
        if (camobj.transform.eulerAngles.x < minangle)
        {
            float dg = minangle - camobj.transform.eulerAngles.x;
            camobj.transform.Rotate(Vector3.right, dg);
            camobj.transform.Translate(0, 0, -curz, Space.Self);
            return false;
        }
        else if (camobj.transform.eulerAngles.x > maxangle)
        {
            float dg = maxangle - camobj.transform.eulerAngles.x;
            camobj.transform.Rotate(Vector3.right, dg);
            camobj.transform.Translate(0, 0, -curz, Space.Self);
            return false;
        }
        else
        {
            camobj.transform.Translate(0, 0, -curz, Space.Self);
            return true;
        }
    }

    /// <summary>
    /// OnTap only reacts while this is true. Return clears it before the Homepage scene loads.
    /// </summary>
    bool isClickUI = true;
    public void Return()
    {
        isClickUI = false;
        print("return");
        Application.LoadLevel("Homepage");
    }

    // Use this for initialization
    void Start()
    {
        camobj = Camera.main.gameObject;
        camobj.transform.LookAt(lookatpoint.position);
        curz = (camobj.transform.position - lookatpoint.position).magnitude;
        // Steps onto the pivot, sets the pitch to minangle, and steps back out. The camera
        // therefore starts at the lowest allowed angle but keeps its original distance.
        camobj.transform.Translate(0, 0, curz, Space.Self);

        Vector3 oldeuler = camobj.transform.eulerAngles;
        print("oldeuler: " + oldeuler);
        oldeuler.x = minangle;
        camobj.transform.eulerAngles = oldeuler;
        camobj.transform.Translate(0, 0, -curz, Space.Self);


        // The first model always uses the default -45° yaw, even when curindex starts at 1.
        cur_animalobj = Instantiate(animals[curindex], Vector3.zero, q45) as GameObject;
        ParticleEmitter pe = cur_animalobj.GetComponentInChildren<ParticleEmitter>();
        pe.enabled = false;
        StartCoroutine(DisablePE(pe));

    }
    IEnumerator DisablePE(ParticleEmitter _pe)
    {
        // Gives the emitter one second before emission is switched off. The null check covers a
        // model that was destroyed in the meantime.
        yield return new WaitForSeconds(1f);
        if(_pe!=null)
            _pe.emit = false;
    }

    void Awake()
    {
        // On iPhone X screens, the three navigation buttons are moved to fixed anchored positions.
        if (GetSetting.GetInstance.IsIPhoneX())
        {
            returnBtn.GetComponent<RectTransform>().anchoredPosition = new Vector2(112,-26);
            leftBtn.GetComponent<RectTransform>().anchoredPosition = new Vector2(110, 0);
            rightBtn.GetComponent<RectTransform>().anchoredPosition = new Vector2(-110, 0);
        }
    }



    Langue GetLocalLang()
    {
        // Uses only the first two letters of the device language code. Any code that EnumTool does
        // not recognise falls back to Langue.en.
        string langname = GetCurrentLanguage();
        print("langname: " + langname);
        langname = langname.Substring(0, 2);
        bool isexists = EnumTool.CheckLangnameValid(langname);
        if (isexists)
        {
            Langue lang = EnumTool.StringtoEnum(langname);
            return lang;
        }
        return Langue.en;
    }

    // Update is called once per frame
    void Update()
    {
		// Holding Escape, which is the Android back key, quits the application.
		if (Input.GetKey(KeyCode.Escape))
		{
			Application.Quit();
		}			
	}

    void PlayRoar(GameObject _obj)
    {
        print(_obj.name);
        string s = _obj.name;
        // Unity appends "(Clone)" to instantiated objects, so for example "Cat(Clone)" is cut back
        // to "Cat" to find the child that holds the sound.
        int index = s.LastIndexOf("(Clone");
        s = s.Substring(0, index);
        print(s);
        Transform audiotrans = _obj.transform.Find(s);
          if (audiotrans!=null)   
              audiotrans.GetComponent<AudioSource>().Play();
      
    }
    public void OnTap()
    {
        if (cur_animalobj != null)
        {
            if (isClickUI)
            {
                isClickUI = true;
                // Plays "Take 001" and then queues "Take 000" with a 0.3 second fade. After that
                // it plays the AudioSource on the child named after the prefab.
                cur_animalobj.GetComponent<Animation>().CrossFade("Take 001");
                cur_animalobj.GetComponent<Animation>().CrossFadeQueued("Take 000", 0.3f, QueueMode.PlayNow);

                GameObject audioobj = cur_animalobj.transform.Find(cur_animalobj.name.Substring(0, cur_animalobj.name.LastIndexOf("(Clone"))).gameObject;
                audioobj.GetComponent<AudioSource>().Play();
            }
        }
    }
    /// <summary>
    /// Reads the default locale's language code through the Android Java Locale class. The Java
    /// handles are disposed before the result is returned.
    /// </summary>
    public static string GetCurrentLanguage()
    {
        AndroidJavaClass cls_Locale = new AndroidJavaClass("java.util.Locale");
        AndroidJavaObject objLocale = cls_Locale.CallStatic<AndroidJavaObject>("getDefault");
        string strLang = objLocale.Call<string>("getLanguage", new object[] { });
        cls_Locale.Dispose();
        objLocale.Dispose();
        return strLang;
    }
}
