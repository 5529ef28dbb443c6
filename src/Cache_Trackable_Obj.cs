/*
 * Keeps a bounded, least-recently-used list of named loaded models and destroys the oldest one
 * when the list is full. New entries are appended at the end, and a hit moves its entry back to
 * the end, so index 0 always holds the least recently used entry. The card handlers call
 * CheckandHandleObj after loading a model and FindObj to reuse one. ClearAll tears everything
 * down.
 */
using UnityEngine;
using System.Collections.Generic;
//可以cache各個片段
public class CacheObj{
	public string name ;
	public GameObject obj ;
}

[RequireComponent(typeof(ArManager_UGUI))]
public class Cache_Trackable_Obj : MonoBehaviour
{
	/// <summary>
	/// Capacity. Eviction starts once Count reaches it: with the default 20 and 20 entries, adding
	/// a new name first destroys listobjs[0], so the count stays at 20.
	/// </summary>
	private int maxcount = 20 ;
	private List<CacheObj> listobjs = new List<CacheObj>() ;
	public int MaxCount
	{
		get
		{
			return maxcount ;
		}
		set
		{
			maxcount = value ;
		}
	}
	void Start ()
	{
	}

	/// <summary>
	/// Cuts _suffix.Length characters from the end of _name; throws if _name is shorter.
	/// </summary>
	private string Ripoff(string _name, string _suffix)
	{
		int len = _suffix.Length ;
		int len2 = _name.Length ;
		string name = _name.Substring(0, len2 - len) ;
		return name ;
	}

	/// <summary>
	/// Scans the list in order and returns the first entry whose name equals _name exactly, with
	/// case sensitivity. Returns null when the list is empty or nothing matches.
	/// </summary>
	public CacheObj FindObj(string _name)
	{
		if(listobjs == null)
		{
			Debug.LogError("listobjs count null") ;
			return null ;
		}
		if(listobjs.Count == 0)
		{
			return null ;
		}
		print ("listobjs count: " + listobjs.Count) ;
		for(int i=0; i<listobjs.Count; ++i)
		{
			CacheObj obj = listobjs[i] ;
			string iname = obj.name ;
			print ("nn: " + iname) ;
			if(iname.Equals(_name))
			{
				return obj ;
			}
		}
		return null ;
	}

	public void CheckandHandleObj(string _name, GameObject _go)
	{
		// On a hit, _go is not stored; the cached entry keeps the object it already had.
		CacheObj cobj = FindObj( _name ) ;
		//有cache
		if( cobj != null)
		{
			print ("cobj0 != null") ;
			//先remove再add,代表最近使用
			if(listobjs.Count > 1)
			{
				listobjs.Remove(cobj);
				listobjs.Add(cobj);
			}
			return ;
		}
		print ("cobj0 == null") ;
		CacheObj n_cobj = new CacheObj() ;
		n_cobj.name = _name ;
		n_cobj.obj = _go ;
		//超過快取數量
		if(listobjs.Count >= maxcount)
		{
			CacheObj first_cobj = listobjs[0] ;
			if(first_cobj != null)
			{
				print ("cobj1 == null") ;
				listobjs.Remove(first_cobj) ;
				// Load places each model under a wrapper object it creates, so destroying the
				// parent removes that whole wrapper.
				GameObject parent_go = first_cobj.obj.transform.parent.gameObject ;//砍整個父組件
				GameObject.Destroy(first_cobj.obj) ;
				GameObject.Destroy(parent_go) ;
				first_cobj.obj = null ;
				first_cobj = null ;

				Resources.UnloadUnusedAssets () ;
			}
		}
		//加到list裡
		listobjs.Add(n_cobj) ;
	}
	//全部清理
	public void ClearAll()
	{
		// Destroys every entry's model and its parent the same way eviction does, then empties the
		// list.
		for(int i=0; i<listobjs.Count; ++i)
		{
			CacheObj cobj = listobjs[i] ;
			if(cobj != null)
			{
				print ("cobj1 == null") ;
				GameObject parent_go = cobj.obj.transform.parent.gameObject ;
				GameObject.Destroy(cobj.obj) ;
				GameObject.Destroy(parent_go) ;
				cobj.obj = null ;
				cobj = null ;
			}

		}
		listobjs.Clear();
		//unload all assets not used
		Resources.UnloadUnusedAssets () ;
	}
}
