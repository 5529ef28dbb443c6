/*
 * Reacts to one Vuforia image target being found or lost and drives a per-card state machine that
 * loads, shows and hides a model for it. Tracking events only set the flags bin and blost, and
 * Load sets binok. Update ticks LoadStateFSM while brunningFSM is true, and the states in StateFSM
 * read those flags and call back into Load, QuickShow and Del. Loaded models go into the shared
 * Cache_Trackable_Obj on the armanagerobj object and are reused on later finds. Init must be
 * called before tracking events arrive, because it registers this handler and configures the state
 * machine.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using Vuforia;
using System.Diagnostics;

public class DynCardTrackableEventHandler : MonoBehaviour,
ITrackableEventHandler
{
	[HideInInspector]
	public AudioSource ausrc ;
	/// <summary>
	/// Set on each find and cleared by whichever state consumes it.
	/// </summary>
	[HideInInspector]
	public bool bin = false ;
	/// <summary>
	/// Set when Load has finished placing a model; WaitInState or OutWaitInState consumes it.
	/// </summary>
	[HideInInspector]
	public bool binok = false ;
	/// <summary>
	/// Set on each loss after the first one.
	/// </summary>
	[HideInInspector]
	public bool blost = false ;

	#region state machine  flag
	[HideInInspector]
	public bool brunningFSM = false ;
	#endregion

	/// <summary>
	/// Lets OnTrackingLost ignore the first loss report it receives.
	/// </summary>
	private bool bfirst = true ;

	public bool GetTracked = false;//是否被追蹤
	/// <summary>
	/// In trial mode (GlobalVal.btry), only cards with this set react to finds. Other cards open
	/// the activation dialog on a find instead.
	/// </summary>
	public bool btryversion = false ;
	public ArManager_UGUI armgr ;
	GameObject effectobj0 ;
	GameObject effectobj1 ;
	public Cache_Trackable_Obj ctobj ;

	#region STATE MACHINE
	LoadStateFSM loadstatefsm = new LoadStateFSM(); 
	public string animalname = string.Empty ;
	public AnyStartState anystate = new AnyStartState() ;
	public WaitInState waitstate = new WaitInState() ;
	public ShowState showstate = new ShowState() ;
	public OutWaitInState outstate = new OutWaitInState();
	public DelState delstate = new DelState();
	#endregion

	#region PRIVATE MEMBERS
	private TrackableBehaviour mTrackableBehaviour;
	private bool b_in_anim2 = false; 
	public VideoControll vcontroll ;
	/// <summary>
	/// Key used by PlaySound; QuickShow sets it to the shown entry's name just before playing.
	/// </summary>
	string _animalname ;//for audio
	#endregion // PRIVATE_MEMBER_VARIABLES

	#region PUBLIC_METHODS
	public void ChangeState(FSMState<DynCardTrackableEventHandler> newstate)
	{
		loadstatefsm.ChangeState(newstate) ;
	}

	/// <summary>
	/// Looks up both shared components by the armanagerobj tag and starts the machine in
	/// AnyStartState.
	/// </summary>
	public void Init()
	{
		mTrackableBehaviour = GetComponent<TrackableBehaviour>();
		if (mTrackableBehaviour)
		{
			mTrackableBehaviour.RegisterTrackableEventHandler(this);
		}
		armgr = GameObject.FindGameObjectWithTag("armanagerobj").GetComponent<ArManager_UGUI>() ;

		ctobj = GameObject.FindGameObjectWithTag("armanagerobj").GetComponent<Cache_Trackable_Obj>() ;
		loadstatefsm.Configure(this, anystate) ;
	}

	void OnEnable()
	{
		vcontroll=GameObject.FindObjectOfType<VideoControll>();
	}


	IEnumerator Start()
	{
		// Waits one frame before looking up the object tagged audiolistener.
		yield return 0 ;

		GameObject ausrcobj = GameObject.FindGameObjectWithTag("audiolistener") ;
		ausrc = ausrcobj.GetComponent<AudioSource>() ;


		GetTracked = false ;
	}

	//切換trackable狀態時
	public void OnTrackableStateChanged(
		TrackableBehaviour.Status previousStatus,
		TrackableBehaviour.Status newStatus)
	{
		//偵測到(追蹤)
		if (newStatus == TrackableBehaviour.Status.DETECTED ||
			newStatus == TrackableBehaviour.Status.TRACKED ||
			newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED)
		{
			if( GlobalVal.btry == false || (GlobalVal.btry && btryversion == true) )
			{
				OnTrackingFound() ;
			}
			else
			{
				armgr.ShowActivateDialog() ;//彈出sn輸入界面
			}
		}
		else
		{
			OnTrackingLost() ;
		}
	}
	#endregion // PUBLIC_METHODS

	#region PRIVATE_METHODS

	//偵測到(追蹤)
	private void OnTrackingFound()
	{
		//state machine
		brunningFSM = true ;
		bin = true ;
		// The trackable name is the cache key that WaitInState looks up.
		waitstate.animal_name = mTrackableBehaviour.TrackableName ;
		animalname = mTrackableBehaviour.TrackableName ;

		GetTracked = true ;//已被追蹤
		if(armgr != null)
		{
			vcontroll.scaleCount = 0 ;
			vcontroll.InitTrackFound() ;
			vcontroll.txtshow.text += "found: " + gameObject.name;
			armgr.lastcard = this ;
			// Listed once however often the card is reported found, so Remove on loss drops it.
			if(!armgr.trackList.Contains(this))
				armgr.trackList.Add(this);//加入tracklist

			print (gameObject.name);
		}
		else
		{
			vcontroll.txtshow.text += "armgr is null" ;
		}
		
	}

	/// <summary>
	/// The machine ticks only from a find until DelState clears brunningFSM.
	/// </summary>
	void Update()
	{
		//run state machine
		if(brunningFSM)
		{
			loadstatefsm.Update() ;
		}
	}

	public void ShowInfo()
	{
	}

	//LOST TRACK
	private void OnTrackingLost()	{
		// The first loss report only clears bfirst and changes no flags or lists.
		if(bfirst)
		{
			bfirst = false ;
			return ;
		}
		blost = true ;
		if( GlobalVal.btry == false || (GlobalVal.btry && btryversion == true) )
		{
			if(armgr != null)
			{
				vcontroll.scaleCount = 0 ;
				// Checked before this card is removed, so InitTrackLost runs when this is the only
				// card still listed or the list is empty.
				if(armgr.trackList.Count <= 1)
				{
					vcontroll.InitTrackLost();
				}
				armgr.lastcard = this ;
				armgr.trackList.Remove(this);//從trackList中去除
				vcontroll.txtshow.text =  "lost" ;
				
				if(this.transform.childCount > 0)
				{
					// Resets the first child's local scale to 0.05 on each axis.
					this.gameObject.transform.GetChild(0).localScale = new Vector3(0.05f,0.05f,0.05f) ;
				}
			}
		}
		// Whatever the branch above set, lastcard is null after each loss past the first.
		armgr.lastcard = null ;

		GetTracked = false;//已無被追蹤

		
		UnityEngine.Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " lost");
	}

	/// <summary>
	/// Destroys this card's particle effects, so the next QuickShow creates them again with the
	/// color current at that time. The model is only deactivated and stays in the cache for reuse.
	/// </summary>
	public void Del(CacheObj _cobj)
	{
		if(_cobj == null)
		{
			UnityEngine.Debug.LogError("[ERROR] Del _cobj is null") ;
			return ;
		}
		if(effectobj0 != null)
		{
			GameObject.Destroy(effectobj0) ;
			effectobj0 = null ;
		}
		if(effectobj1 != null)
		{
			GameObject.Destroy(effectobj1) ;
			effectobj1 = null ;
		}
		GameObject obj = _cobj.obj ;
		if( obj != null)
			obj.SetActive(false);
	}


	public IEnumerator Load(string _path)
	{
		print ("in load......" + _path) ;
		string path = "jar:file://" + Application.dataPath + "!/assets/" + "Item_Bundles/" + _path;
		print ("in load......" + path) ;
		WWW www = new WWW(path);
		while(!www.isDone)
		{
			yield return 0;
		}
		AssetBundle assetres = www.assetBundle ;
		// A failed load returns without setting binok, so WaitInState keeps waiting.
		if(assetres == null)
		{
			www.Dispose() ;
			yield break ;
		}
		UnityEngine.Object obj = assetres.mainAsset ;
		GameObject itemobj = Instantiate(obj) as GameObject ;
		itemobj.SetActive(false) ;

		print ("CheckandHandleObj: " + itemobj.name + " "  + itemobj) ;

		//名字 TRex(Clone) 處理
		string objname = itemobj.name ;
		// Strips the suffix that Instantiate adds: "TRex(Clone)" gives index 4 and becomes "TRex".
		// Because the test is index > 0, a name that starts with "(Clone" is left as it is.
		int index = itemobj.name.LastIndexOf("(Clone") ; 
		if(index > 0)
		{
			objname = itemobj.name.Substring(0, index);
			itemobj.name = objname ;
		}
		
		// The model is cached under this stripped name, which must equal the trackable name for
		// WaitInState's FindObj to find it.
		ctobj.CheckandHandleObj(itemobj.name, itemobj) ;
		// Unload(false) frees the bundle but keeps the instantiated model.
		assetres.Unload(false) ;
		www.Dispose() ;
		// Multiplies the model's scale by the card's local scale on each axis, before parenting.
		// For example, a model at (1,1,1) under a card at (2,2,2) becomes (2,2,2).
		Vector3 rootscale = transform.localScale ;
		Vector3 temp = itemobj.transform.localScale ;
		temp.x *= rootscale.x ;
		temp.y *= rootscale.y ;
		temp.z *= rootscale.z ;
		itemobj.transform.localScale = temp ;
		itemobj.transform.parent = transform ;
		itemobj.transform.localPosition = Vector3.zero ;
		itemobj.transform.localRotation = Quaternion.identity ;

		// The wrapper takes the card's name and pose. Cache eviction and ClearAll destroy it as
		// the model's parent.
		GameObject dummyroot = new GameObject(gameObject.name) ;
		dummyroot.transform.position = transform.position ;
		dummyroot.transform.rotation = transform.rotation ;
		dummyroot.transform.parent = transform ;
		itemobj.transform.parent = dummyroot.transform ;

		// Per-model yaw around the wrapper's local up axis comes from GlobalVal.dicroation; -90
		// degrees is used when no entry exists.
		if (GlobalVal.dicroation.ContainsKey(objname))
		{ 
			float rot = GlobalVal.dicroation [objname];
			dummyroot.transform.Rotate (Vector3.up, rot, Space.Self);
		}
		else
		{
			dummyroot.transform.Rotate (Vector3.up, -90f, Space.Self);
		}

		binok = true ;
	}
	
	public IEnumerator QuickShow(CacheObj _cobj)
	{
		print ("quickshow") ;

		// Wraps the counter so colorIndex stays within 0 to 4. The counter is incremented after
		// each show: 4 becomes 5, and the next show wraps it to 0.
		if(armgr.EffectsControlNum > 4)
		{
			armgr.EffectsControlNum = 0 ;
		}

		int colorIndex = armgr.EffectsControlNum;
		
		Color color = armgr.ChoosePSColor[colorIndex];

		color.a = 0.6f ;
		// The color is written into entries 0 to 4 of the shared prefab's colorAnimation before
		// cloning, so the clone starts with it. The effect is created once and reused until Del
		// destroys it.
		if(effectobj0 == null)
		{
			print ("Change color");
			ParticleAnimator particleAnimator0 = armgr.effectobj0.GetComponent<ParticleAnimator>();
			Color[] modifiedColors0 = particleAnimator0.colorAnimation ;

			modifiedColors0[0] = color;
			modifiedColors0[1] = color;
			modifiedColors0[2] = color;
			modifiedColors0[3] = color;
			modifiedColors0[4] = color;

			particleAnimator0.colorAnimation = modifiedColors0;
			effectobj0 =  Instantiate(armgr.effectobj0, transform.position, Quaternion.identity) as GameObject ;
			// EffectFollow copies the card's position and rotation every frame.
			EffectFollow ef=effectobj0.AddComponent<EffectFollow>();
			ef.target=transform;
		}
		effectobj0.GetComponent<ParticleEmitter>().enabled = true ;

		if(effectobj1 == null)
		{
			ParticleAnimator particleAnimator1 = armgr.effectobj1.GetComponent<ParticleAnimator>();
			Color[] modifiedColors1 = particleAnimator1.colorAnimation ;
			modifiedColors1[0] = color;
			modifiedColors1[1] = color;
			modifiedColors1[2] = color;
			modifiedColors1[3] = color;
			modifiedColors1[4] = color;
			particleAnimator1.colorAnimation = modifiedColors1;
			effectobj1 =  Instantiate(armgr.effectobj1, transform.position, Quaternion.identity) as GameObject ;
			EffectFollow ef=effectobj1.AddComponent<EffectFollow>();
			ef.target=transform;
		}
		effectobj1.GetComponent<ParticleEmitter>().enabled = true ;

		GameObject obj = _cobj.obj ;
		print ("OnItemShow 1") ;
		obj.SetActive(true) ;
		OnItemShow(obj) ;
		print(_cobj.name);
		// The sound path is looked up by the entry's name and the current audio language.
		string curlangname = EnumTool.EnumtoString (GlobalVal.audiolang);
		_animalname = _cobj.name;
		PlaySound(curlangname);
		
		// New emission stops after 0.6 seconds.
		yield return new WaitForSeconds(0.6f);
		print ("0000001");
		print (effectobj0);
		if(effectobj0 != null)
		{
			print ("0000002");
			effectobj0.GetComponent<ParticleEmitter>().emit = false ;
			print ("0000003");
		}
		print ("0000004");
		print (effectobj1);
		if(effectobj1 != null)
		{
			print ("0000005");
			effectobj1.GetComponent<ParticleEmitter>().emit = false ;
			print ("0000006");
		}

		armgr.EffectsControlNum = armgr.EffectsControlNum +1;
	}

	//////////////////////////////////////////
	private void OnItemShow(GameObject _obj)
	{
		if(_obj.GetComponent<Animation>() == null)
		{
			return ;
		}
		_obj.GetComponent<Animation>().Play("Take 000") ;
	}
	
	private void PlayRoar(string _animalname)
	{
		print (_animalname);
		print(_animalname + "..................................");
		StartCoroutine( AsynPlayRoar(_animalname) );
	}
	
	/// <summary>
	/// Plays through the card's own AudioSource, so StopRoar can cut it off. The clip is destroyed
	/// after its length has elapsed.
	/// </summary>
	private IEnumerator AsynPlayRoar(string _animalname)
	{
		string roarpath = GlobalVal.dicroar_path[_animalname] ;
		print(roarpath) ;
		string path = "jar:file://" + Application.dataPath + "!/assets/" + roarpath;
		print(path) ;
		WWW www = new WWW (path);
		yield return www;
		AudioClip ac = www.audioClip ;
		
		if (ac != null)
		{
			ausrc.clip = ac ;
			ausrc.Play() ;
			float audiolength = ac.length;
			yield return new WaitForSeconds (audiolength);
			Destroy (ac);
			ac = null; 
			Resources.UnloadUnusedAssets () ;
			
		}
		www.Dispose() ;
		
	}
	
	public void StopRoar()
	{
		if(ausrc != null)
		{
			ausrc.Stop() ;
		}
	}
	
	public void PlaySound(string _langname)
	{
		if (ArManager_UGUI.IsStopped)
		{
			return ;
		}
		
		StartCoroutine( AsynPlaySound(_animalname, _langname) );
	}
	
	/// <summary>
	/// Plays a one-shot clip at the listener's position through PlayClipAtPoint, which StopRoar
	/// does not reach, then destroys the clip after its length.
	/// </summary>
	private IEnumerator AsynPlaySound(string _animalname, string _langname)
	{
		string soundpath = GlobalVal.dicaudio_path[_animalname][_langname] ;
		print( soundpath ) ;
		string path = "jar:file://" + Application.dataPath + "!/assets/" + soundpath;
		print(path) ;
		WWW www = new WWW (path);
		yield return www;
		AudioClip ac = www.audioClip ;
		GameObject listener = GameObject.FindWithTag("audiolistener") ;
		Vector3 listenerpos = listener.transform.position ;
		AudioSource.PlayClipAtPoint(ac, listenerpos) ;
		float audiolength = ac.length ;
		yield return new WaitForSeconds (audiolength);
		Destroy (ac);
		ac = null; 
		www.Dispose() ;
		Resources.UnloadUnusedAssets () ;
	}

	#region 3D捕獲
	/// <summary>
	/// Needs the tapped name to be cached with a live object. Taps are ignored while the tap
	/// animation runs.
	/// </summary>
	public void OnTap(string _name)
	{
		print ("ontap dyn");
		CacheObj cobj = ctobj.FindObj(_name) ;
		if(cobj == null)
		{
			return ;
		}
		GameObject itemobj = cobj.obj ;
		if(itemobj == null)
		{
			return ;
		}
		
		if(b_in_anim2)
		{
			return ;
		}
		
		PlayRoar(_name) ;
		
		// The flag is set only once GotoTake000 will clear it, so a model without the animation
		// or its clip still takes later taps.
		if(itemobj.GetComponent<Animation>() == null) return ;
		itemobj.GetComponent<Animation>().Play("Take 001") ;
		
		AnimationClip ac = itemobj.GetComponent<Animation>().GetClip("Take 001");
		if(ac == null) return ;
		
		b_in_anim2 = true ;
		float dt = ac.length ;
		StartCoroutine(GotoTake000(itemobj, dt)) ;
	}
	//GotoTake000
	private IEnumerator GotoTake000(GameObject _itemobj, float _dt)
	{
		// After the tap clip's length, rewinds the animation, then plays Take 001 and Take 000 one
		// frame apart. This leaves the clip that OnItemShow starts playing and re-enables taps.
		yield return new WaitForSeconds(_dt) ;
		_itemobj.GetComponent<Animation>().Rewind() ;
		yield return 0 ;
		_itemobj.GetComponent<Animation>().Play("Take 001") ;
		yield return 0 ;
		_itemobj.GetComponent<Animation>().Play("Take 000") ;
		b_in_anim2 = false ;
	}
	#endregion // PRIVATE_METHODS

	#endregion // PRIVATE_METHODS
}
