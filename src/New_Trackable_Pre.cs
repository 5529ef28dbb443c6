/*
 * Shows a model preloaded as the first child of its image target; PreLoadAll adds this component,
 * calls Init and parents the item, and OnTrackableStateChanged ignores Vuforia events until
 * ArManager_UGUI.bAllLoaded is set. On found it spawns two following particle effects, activates
 * and animates the child, and queues timed emission stops that Update drains through DoEffectOff.
 * On lost it clears that queue, destroys the effects and hides the child. OnTap plays 'Take 001'
 * and GotoTake000 returns to 'Take 000'.
 */
using UnityEngine;
using System.Collections;

using Vuforia;
using System.Collections.Generic;
using System;

public class New_Trackable_Pre : MonoBehaviour, ITrackableEventHandler
{
	public bool btryversion=false;
	
	private bool beingtracked;
	private TrackableBehaviour mTrackableBehaviour;
	private GameObject itemobj;
	private ArManager_UGUI armgr;
	GameObject effectobj0,effectobj1;
	/// <summary>
	/// Pending emission stops in time order; OnTrackingFound enqueues the 0.5 s entry before the
	/// 1.5 s one, so checking only the head is enough.
	/// </summary>
	Queue<EffectOffData> que_effectoff=new Queue<EffectOffData>();

	public void Init()
	{
		// for debugging
		print("preload init...");
		
		armgr = GameObject.Find("ArManagerObj").GetComponent<ArManager_UGUI>();
		print("armgr: "+armgr);
		mTrackableBehaviour = GetComponent<TrackableBehaviour>();
		if (mTrackableBehaviour)
		{
			mTrackableBehaviour.RegisterTrackableEventHandler(this);
		}
	}

	void Start()
	{
	}
	
	void Update()
	{
		DoEffectOff(Time.time);		
	}
	
	/// <summary>
	/// Removes at most one due entry per frame, e.g. entries at 10.5 and 11.5 with Time.time at
	/// 11.6 are handled on two successive frames.
	/// </summary>
	void DoEffectOff(float _time)
	{
		if(que_effectoff.Count<=0)
		{
			return;
		}
		
		EffectOffData temp=que_effectoff.Peek();
		if(temp.time>_time)
		{	
			return;
		}
		
		temp=que_effectoff.Dequeue();
		// Id 0 stops the first effect and id 1 the second; any other id is dropped.
		byte ind=temp.id;
		if(ind==0)
		{
			if(effectobj0!=null)
			{
				effectobj0.GetComponent<ParticleEmitter>().emit=false;
			}
		}else if(ind==1)
		{
			if(effectobj1!=null)
			{
				effectobj1.GetComponent<ParticleEmitter>().emit=false;
			}
		}
	}

	///////////////////////////////////////////////
	public void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus)
	{
		// Events that arrive before preloading ends are dropped, so nothing is shown before every
		// item exists.
		if(!armgr.bAllLoaded)
		{
			return;
		}
		if (newStatus == TrackableBehaviour.Status.DETECTED || 
				newStatus == TrackableBehaviour.Status.TRACKED ||
				newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED)
		{
			// for debugging
			print("OnTrackableStateChanged");
			
			beingtracked=true;
			
			// The card is shown when GlobalVal.btry is false or this card has btryversion set;
			// otherwise the camera shuts down and LoadQR loads.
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

				Application.LoadLevel("LoadQR");//由于游戏线框大小一致并且适配iphone,所以读取同样加载画面里的一样
			}
		}
		else
		{
			beingtracked=false;
			OnTrackingLost();
		}
	}

	///////////////////////////////////////////////
	private void OnTrackingFound()
	{
		if(effectobj0==null)//仅在第0帧，出现特效，后续仅显示或隐藏
		{
			effectobj0=Instantiate(armgr.effectobj0, transform.position, Quaternion.identity) as GameObject;
			EffectFollow ef=effectobj0.AddComponent<EffectFollow>();
			ef.target=transform;
		}
		if(effectobj1==null)//仅在第0帧，出现特效，后续仅显示或隐藏
		{
			effectobj1=Instantiate(armgr.effectobj1, transform.position, Quaternion.identity) as GameObject;
			EffectFollow ef=effectobj1.AddComponent<EffectFollow>();
			ef.target=transform;
		}

		// A target with no child gets only the effects and no queued stops.
		if(transform.childCount>0)
		{
			Transform childtran=transform.GetChild(0);
			GameObject childobj=childtran.gameObject;
			childobj.SetActive(true);
			this.itemobj=childobj;
			OnItemShow(childobj);
			PlayRoar(childobj,1);

			//delay close effect0 1
			EffectOffData temp;
			temp=new EffectOffData();
			temp.id=0;
			// Times are absolute: a found at Time.time 10 queues stops at 10.5 and 11.5.
			temp.time=Time.time+0.5f;
			que_effectoff.Enqueue(temp);
			
			temp=new EffectOffData();
			temp.id=1;
			temp.time=Time.time+1.5f;
			que_effectoff.Enqueue(temp);
		}
	}
	
	void OnTrackingLost()
	{
		// Clearing first keeps stale stops from acting on effects created by a later found.
		que_effectoff.Clear();
		if(effectobj0!=null)
		{
			Destroy(effectobj0);
		}
		if(effectobj1!=null)
		{
			Destroy(effectobj1);
		}
		// Only the first child is hidden, matching the one shown on found.
		if(transform.childCount<=0) return;
		
		Transform childtran=transform.GetChild(0);
		GameObject childobj=childtran.gameObject;
		childobj.SetActive(false);
	}
	
	////////////////////处理item显示
	void OnItemShow(GameObject _obj)
	{
		string _namezh=_obj.name;
		int _lastind=_namezh.LastIndexOf("(Clone");
		// The item name must contain '(Clone'; the part before it names the sound child.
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

		// 'Take 000' plays only when the item has an Animation.
		if(_obj.GetComponent<Animation>()==null) return;
		_obj.GetComponent<Animation>().Play("Take 000");
	}

	//////////play animal sound
	void PlayRoar(GameObject _obj, int _audioind, bool _bplay=true)
	{
		print(_obj.name);
		string _namezh=_obj.name;
		int _lastind=_namezh.LastIndexOf("(Clone");
		print(_lastind);
		_namezh=_namezh.Substring(0,_lastind);
		print(_namezh);
		
		Transform tran=_obj.transform.Find(_namezh);
		if(tran==null) return ;
		print("tran: "+tran);
		
		print("tran: "+tran);
		GameObject _rootobj=tran.gameObject;
		AudioSource[] _auds=_rootobj.GetComponents<AudioSource>();
		// E.g. index 1 needs at least two AudioSources on the child; with fewer nothing plays.
		if(_auds.Length<(_audioind+1)) return;
		if(_bplay)
		{
			_auds[_audioind].Play();
		}else{
			_auds[_audioind].Stop();
		}
	}

	/////////////////////////处理屏幕输入
	public void OnTap()
	{
		armgr.showtext.text="New .....OnTapFirst";

		// There is no busy flag here, so each tap restarts 'Take 001' and starts another
		// GotoTake000.
		if(itemobj==null) return;
		PlayRoar(itemobj,0);
		if(itemobj.GetComponent<Animation>()==null) return;
		itemobj.GetComponent<Animation>().Play("Take 001");	
		
		AnimationClip _clip = itemobj.GetComponent<Animation>().GetClip("Take 001");
		float _dt =  _clip.length;
		StartCoroutine( GotoTake000(_dt));
	}
	
	/////////////////////触发物体动作与其它表现
	IEnumerator GotoTake000(float _dt)
	{
		// After the clip length the clip is rewound and played one more frame, then 'Take 000'
		// resumes with the tap sound stopped and the idle sound started.
		yield return new WaitForSeconds(_dt);
		itemobj.GetComponent<Animation>().Rewind();
		yield return 0;
		
		itemobj.GetComponent<Animation>().Play("Take 001");
		yield return 0;//after first time play, "Take 000" not palyed, don't know why, a test
		
		itemobj.GetComponent<Animation>().Play("Take 000");
		PlayRoar(itemobj,0,false);
		PlayRoar(itemobj,1);
	}
}
