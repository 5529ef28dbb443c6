/*
 * Shows a model on an image target whose asset bundle is loaded on demand. Vuforia calls
 * OnTrackableStateChanged, which either leaves for the LoadQR scene or runs OnTrackingFound.
 * OnTrackingFound reuses an object from the Cache_Trackable_Obj cache through QuickShow, or else
 * starts the Load coroutine, which reads the bundle from the APK, registers the new object with
 * the cache and parents it under the target. OnTrackingLost destroys the particle effects and
 * hides the object, deferring through WaitingForLoading while a load runs. OnTap plays 'Take 001'
 * and GotoTake000 returns to 'Take 000'; the loading flag, itemobj and foundcount are shared by
 * these paths.
 */
using UnityEngine;
using System.Collections;
using Vuforia;
using System;

public class New_Trackable_Dyn : MonoBehaviour, ITrackableEventHandler
{
	public GUIText gtext;
	
	public bool btryversion=false;
	
	private bool beingtracked;
	private ArManager_UGUI armgr;
	GameObject effectobj0,effectobj1;
	private Cache_Trackable_Obj ctobj;
	private TrackableBehaviour mTrackableBehaviour;
	GameObject itemobj;
	bool loading=false;
	
	/// <summary>
	/// Counts found events not yet matched by a lost event; OnTrackingFound only starts a load when
	/// it is 0, and OnTrackingLost never lets it drop below 0.
	/// </summary>
	int foundcount;
	/// <summary>
	/// True while 'Take 001' plays after a tap, so further taps are ignored until GotoTake000 or a
	/// lost event clears it.
	/// </summary>
	bool b_in_anim2;

	/// <summary>
	/// Must be called once after the component is added: it needs a TrackableBehaviour on this
	/// object and an 'ArManagerObj' object carrying ArManager_UGUI and Cache_Trackable_Obj.
	/// </summary>
	public void Init()
	{
		// for debugging
		print("dynload init...");
		// Clearing gtext turns off all the debug text writes below unless it is assigned again.
		gtext=null;
		
		mTrackableBehaviour = GetComponent<TrackableBehaviour>();
		if (mTrackableBehaviour)
		{
			mTrackableBehaviour.RegisterTrackableEventHandler(this);
		}
		
		armgr = GameObject.Find("ArManagerObj").GetComponent<ArManager_UGUI>();
		ctobj = GameObject.Find("ArManagerObj").GetComponent<Cache_Trackable_Obj>();
	}

	void Start()
	{
		b_in_anim2=false;
	}

	///////////////////////////////////////////////
	public void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus)
	{
		// Detected, tracked and extended-tracked all count as found; any other status counts as
		// lost.
		if (newStatus == TrackableBehaviour.Status.DETECTED || 
				newStatus == TrackableBehaviour.Status.TRACKED ||
				newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED)
		{
			// for debugging
			print("OnTrackableStateChanged");
			
			beingtracked=true;

			// The card is shown when GlobalVal.btry is false, or when it is true and this card has
			// btryversion set; otherwise the camera is stopped and deinitialised, unused assets
			// are freed and the LoadQR scene is loaded.
			if(!GlobalVal.btry||(GlobalVal.btry && btryversion))
			{	
				beingtracked=false;
				OnTrackingFound();
			}
			else
			{
				beingtracked=false;
				CameraDevice.Instance.Stop();
				CameraDevice.Instance.Deinit();
				print("CameraDevice.Instance.Deinit();");
				Resources.UnloadUnusedAssets();
				System.GC.Collect();

				Application.LoadLevel("LoadQR");
			}
		}
		else
		{
			beingtracked=false;
			OnTrackingLost();
		}
	}
	
	void OnTrackingFound()
	{
		print("OnTrackingFound dyn");

		string name=mTrackableBehaviour.TrackableName;
		print("animal_name: "+name);

		//show cache gameobj
		CacheObj cobj=ctobj.FindObj(name);

		// A hit in the cache skips loading; foundcount still goes up so the next lost event can
		// pair with it.
		if(cobj!=null)
		{
			StartCoroutine(QuickShow(cobj));

			foundcount++;

			return;
		}
		//end show cache

		//Load then show obj
		print("new dynload");

		// The trackable name must be a key of Configs.dicitempath with an 'android_path' entry,
		// which names the bundle file.
		string _respath=Configs.dicitempath[name]["android_path"];

		if(gtext!=null)
		{	
			gtext.text=_respath;
		}
		
		print("foundcount in found: "+foundcount);
		// Only a found with no unmatched earlier found loads: with foundcount 0 it becomes 1 and
		// loading proceeds, while a second found before any lost returns at once.
		if(foundcount>0)
		{
			return;
		}else{
			foundcount++;
		}
		
		// A load already running, or an object already loaded, keeps a second coroutine from
		// starting.
		if(loading) return;
		if(itemobj!=null) return;

		loading=true;		
		StartCoroutine(Load(_respath));
		
		Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " found");
	}

	IEnumerator Load(string _path) //动态加载资源
	{
		if(gtext!=null)
		{	
			gtext.text=_path;//记录加载的对象，以便Debug
		}

		// Each effect is spawned at the target with an EffectFollow aimed at it, and is reused if
		// it still exists.
		if(effectobj0==null)
		{
			effectobj0=Instantiate(armgr.effectobj0, transform.position, Quaternion.identity) as GameObject;
			EffectFollow ef=effectobj0.AddComponent<EffectFollow>();
			ef.target=transform;
		}
		if(effectobj1==null)
		{
			effectobj1=Instantiate(armgr.effectobj1, transform.position, Quaternion.identity) as GameObject;
			EffectFollow ef=effectobj1.AddComponent<EffectFollow>();
			ef.target=transform;
		}

		if(gtext!=null)
		{	
			gtext.text+="\n";
			gtext.text+=transform.position.ToString("f4");
		}

		// Bundles sit inside the APK under assets/Item_Bundles, so the path uses the jar:file
		// scheme with a '!' separator.
		string path = "jar:file://" + Application.dataPath + "!/assets/Item_Bundles/"+_path;//严格区分大小写
		if(gtext!=null)
		{	
			gtext.text=path;
		}

		WWW www = new WWW( path );
		// Polls once per frame until the request finishes.
		while ( ! www.isDone )
		{
			yield return 0;
		}
		AssetBundle assetres = www.assetBundle;
		// A failed download clears the flag, so the card loads again when it is found again.
		if(assetres==null)
		{
			loading=false;
			www.Dispose();
			yield break;
		}
		UnityEngine.Object obj = assetres.mainAsset;

		// Instantiate appends '(Clone)' to the name, which OnItemShow and PlayRoar rely on to find
		// the sound child.
		itemobj = Instantiate(obj) as GameObject;

		print("CheckandHandleObj: "+itemobj.name+" "+itemobj);
		// The new object is handed to the cache under the trackable name, so a later found can
		// take the QuickShow path.
		ctobj.CheckandHandleObj(mTrackableBehaviour.TrackableName, itemobj);

		// Unload(false) frees the bundle but keeps the instantiated object.
		assetres.Unload(false);
		www.Dispose();

		//缩放比例有些问题
		if(gtext!=null)
		{	
			gtext.text=transform.localScale.ToString("f4")+"\n";
		}
		Vector3 rootscale=transform.localScale;
		if(gtext!=null)
		{	
			gtext.text+=itemobj.transform.localScale.ToString("f4")+"\n";
		}
		
		 // Scales the item per axis by the target's local scale, e.g. an item at (2,2,2) on a
		 // target at (0.5,1,0.5) becomes (1,2,1).
		 Vector3 temp=itemobj.transform.localScale;
		 temp.x*=rootscale.x;
		 temp.y*=rootscale.y;
		 temp.z*=rootscale.z;
		 itemobj.transform.localScale=temp;
		if(gtext!=null)
		{	
			gtext.text+=itemobj.transform.localScale.ToString("f4")+"\n";
		}
		
		// Setting parent keeps the world transform, so Unity recomputes localScale here; the gtext
		// lines record the scale after each step.
		itemobj.transform.parent=transform;
		if(gtext!=null)
		{	
			gtext.text+=itemobj.transform.localScale.ToString("f4")+"\n";
		}
		
		// Zero local position and identity rotation put the item exactly on the target.
		itemobj.transform.localPosition=Vector3.zero;
		itemobj.transform.localRotation=Quaternion.identity;
		if(gtext!=null)
		{	
			gtext.text+=itemobj.transform.localScale.ToString("f4")+"\n";
		}
		
		itemobj.SetActive(true);
		
		if(gtext!=null)
		{	
			gtext.text+=itemobj.transform.localScale.ToString("f4")+"\n";
		}

		// Loading is cleared before the frame wait, so WaitingForLoading can hide the object if
		// tracking was lost during the load.
		loading=false;
		yield return 0;

		print("OnItemShow 0");
		OnItemShow(itemobj);
		// Plays the second AudioSource on the sound child, if it has one.
		PlayRoar(itemobj,1);
		if(effectobj0!=null)
		{
			// The first effect stops emitting at once and the second one second later.
			effectobj0.GetComponent<ParticleEmitter>().emit=false;
		}
		yield return new WaitForSeconds(1);
		if(effectobj1!=null)
		{
			effectobj1.GetComponent<ParticleEmitter>().emit=false;
		}
	}


	IEnumerator QuickShow(CacheObj _cobj)
	{
		print("quickshow");
		if(effectobj0==null)
		{
			effectobj0=Instantiate(armgr.effectobj0, transform.position, Quaternion.identity) as GameObject;
			EffectFollow ef=effectobj0.AddComponent<EffectFollow>();
			ef.target=transform;
		}
		effectobj0.GetComponent<ParticleEmitter>().enabled=true;

		if(effectobj1==null)
		{
			effectobj1=Instantiate(armgr.effectobj1, transform.position, Quaternion.identity) as GameObject;

			EffectFollow ef=effectobj1.AddComponent<EffectFollow>();
			ef.target=transform;
		}
		effectobj1.GetComponent<ParticleEmitter>().enabled=true;

		// The cached object is reactivated as it is, without reparenting or rescaling.
		GameObject obj=_cobj.obj;

		print("OnItemShow 1");
		obj.SetActive(true);
		OnItemShow(obj);
		PlayRoar(obj,1);

		// Emission stops on the first effect after 0.5 seconds and on the second after 1.5
		// seconds.
		yield return new WaitForSeconds(0.5f);

		if(effectobj0!=null)
		{
			effectobj0.GetComponent<ParticleEmitter>().emit=false;
		}

		yield return new WaitForSeconds(1);

		if(effectobj1!=null)
		{
			effectobj1.GetComponent<ParticleEmitter>().emit=false;
		}
	}
	
	////////////////////处理item显示
	void OnItemShow(GameObject _obj)
	{
		string _namezh=_obj.name;
		// The name must contain '(Clone'; the part before it is the base name used for child
		// lookups.
		int _lastind=_namezh.LastIndexOf("(Clone");
		_namezh=_namezh.Substring(0,_lastind);
		string _nameen=_namezh;
		_namezh+="_zh";
		_nameen+="_en";
		
		Transform _audtranzh=_obj.transform.Find(_namezh);
		GameObject _audiozh=(_audtranzh==null)? null : _audtranzh.gameObject;
		print("audio_zh: "+_audiozh);

		Transform _audtranen=_obj.transform.Find(_nameen);
		GameObject _audioen=(_audtranen==null)? null : _audtranen.gameObject;
		print("audio_en: "+_audioen);
		
		// An object without an Animation skips the idle clip; otherwise 'Take 000' plays.
		if(_obj.GetComponent<Animation>()==null) return;
		_obj.GetComponent<Animation>().Play("Take 000");
		
	}
	
	////////////////////处理屏幕输入
	public void OnTap()
	{
		armgr.showtext.text="New OnTapFirst";
		// Taps before an object is loaded do nothing.
		if(itemobj==null) return;

		if(b_in_anim2)
		{}
		else
		{
			// The first AudioSource starts before the Animation check, so an item without
			// animation still makes its sound.
			PlayRoar(itemobj,0);
			if(itemobj.GetComponent<Animation>()==null) return;
			b_in_anim2=true;
			itemobj.GetComponent<Animation>().Play("Take 001");	
			// The clip length sets how long GotoTake000 waits, e.g. a 2.5 s clip switches back
			// after 2.5 s.
			AnimationClip _clip = itemobj.GetComponent<Animation>().GetClip("Take 001");
			float _dt =  _clip.length;
			StartCoroutine( GotoTake000(_dt));
		}
	}
	
	///////////////////触发物体动作与其它表现
	IEnumerator GotoTake000(float _dt)
	{
		yield return new WaitForSeconds(_dt);

		// After the wait the clip is rewound and replayed for one frame before 'Take 000' starts.
		itemobj.GetComponent<Animation>().Rewind();
		yield return 0;
		
		itemobj.GetComponent<Animation>().Play("Take 001");
		yield return 0;//after first time play, "Take 000" not palyed, don't know why, a test
		
		itemobj.GetComponent<Animation>().Play("Take 000");
		// The flag clears here, so taps are accepted again; then the tap sound stops and the idle
		// sound starts.
		b_in_anim2=false;
		
		PlayRoar(itemobj,0,false);
		PlayRoar(itemobj,1);
	}

	/// <summary>
	/// Finds the child named after the object minus its '(Clone' suffix and plays or stops one of
	/// its AudioSources; _audioind must be below their count, e.g. index 1 needs at least two
	/// sources, or nothing happens.
	/// </summary>
	void PlayRoar(GameObject _obj, int _audioind, bool _bplay=true)
	{
		print(_obj.name);
		string _namezh=_obj.name;
		int _lastind=_namezh.LastIndexOf("(Clone");
		print(_lastind);
		_namezh=_namezh.Substring(0,_lastind);
		print(_namezh);

		Transform tran=_obj.transform.Find(_namezh);
		if(tran==null) 
		{
			if(gtext!=null)
				gtext.text+="quit 0\n";
			return ;
		}
		print("tran: "+tran);
		if(gtext!=null)
		{
			gtext.text+="ready...";
		}
		
		
		print("tran: "+tran);
		GameObject _rootobj=tran.gameObject;
		AudioSource[] _auds=_rootobj.GetComponents<AudioSource>();
		if(gtext!=null)
		{
			gtext.text+="aus.length: "+_auds.Length+" <  "+(_audioind+1)+"\n";
		}
		if(_auds.Length<(_audioind+1)) return;
		if(_bplay)
		{
			_auds[_audioind].Play();
		}else
		{
			_auds[_audioind].Stop();
		}
	}

	/// <summary>
	/// Plays the first AudioSource on the same base-named child, and does nothing if the child or
	/// the source is missing.
	/// </summary>
	void PlayRoar(GameObject _obj)
	{
		print(_obj.name);
		string _namezh=_obj.name;
		int _lastind=_namezh.LastIndexOf("(Clone");
		_namezh=_namezh.Substring(0,_lastind);
		
		Transform tran=_obj.transform.Find(_namezh);
		if(tran==null) return ;
		GameObject _rootobj=tran.gameObject;
		print("wavobj: "+_rootobj);
		
		if(_rootobj==null) return;
		
		if(_rootobj.GetComponent<AudioSource>()!=null)
		{
			_rootobj.GetComponent<AudioSource>().Play();
		}
	}

	/// <summary>
	/// Waits frame by frame for a running Load to finish, then hides the new object, covering a
	/// target lost while loading.
	/// </summary>
	IEnumerator WaitingForLoading()
	{
		while(loading)
		{
			yield return 0;
		}
		
		if(itemobj!=null)
		{	
			itemobj.SetActive(false);
		}
	}

	void OnTrackingLost()
	{
		// Effects are destroyed, not hidden; the next show creates new ones.
		if(effectobj0!=null)
		{
			Destroy(effectobj0);
		}
		if(effectobj1!=null)
		{
			Destroy(effectobj1);
		}
		b_in_anim2=false;
		
		print("foundcount in lost: "+foundcount);
		// A lost event with no unmatched found only removes the effects and clears the tap flag.
		if(foundcount<=0)
		{
			return;
		}else{
			foundcount--;
		}
		
		// With no object yet but a load running, hiding is deferred to WaitingForLoading.
		if(itemobj!=null) 
		{
			itemobj.SetActive(false);
		}else if(loading)
		{
			StartCoroutine(WaitingForLoading());
		}
		
		Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " lost");
	}
}
