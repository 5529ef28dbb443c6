/*
 * Sets up every image target under the animal_root objects before scanning is enabled. In preload
 * mode StartPreLoad adds New_Trackable_Pre to each card and loads each card's bundle in turn as an
 * inactive child; in dynamic mode it only adds DynCardTrackableEventHandler. Either way it then
 * hides bg and bearsprite and sets ArManager_UGUI.bAllLoaded.
 */
using UnityEngine;
using System.Collections;
using System;

[RequireComponent (typeof (ArManager_UGUI))]
public class PreLoadAll : MonoBehaviour 
{
	public GameObject[] animal_root;
	public GameObject bg;
	public GameObject bearsprite;
	ArManager_UGUI armgr;
	private int count;
	
	public IEnumerator StartPreLoad()
	{
		// Waits one frame before reading ArManager_UGUI.
		yield return 0;

		armgr=gameObject.GetComponent<ArManager_UGUI>();

		if(!armgr.bDynLoadMode)
		{
			print("preload...");

			for(int i=0;i<animal_root.Length;i++)
			{	
				AttachComponent(animal_root[i],"New_Trackable_Pre");
				// Roots load one after another, and each waits for all of its cards.
				yield return StartCoroutine(LoadAll(animal_root[i]));
			}
			
			Resources.UnloadUnusedAssets();
			System.GC.Collect();
		}else
		{
			print("dynload...");
			for(int i=0;i<animal_root.Length;i++)
			{	
				AttachComponent(animal_root[i],"DynCardTrackableEventHandler");
			}
		}

		bg.SetActive(false);
		bearsprite.SetActive(false);
		armgr.bAllLoaded=true;//等所有资源都加载完毕后，开启扫一扫功能见ArManager_UGUI
	}
	
	/// <summary>
	/// Each direct child of _root is a card; btryversion is set from GlobalVal.CheckifTry on the
	/// card's name before Init registers the handler.
	/// </summary>
	void AttachComponent(GameObject _root,string _scriptname)
	{
		var _trans=_root.transform;
		int childcout=_trans.childCount;
		for(int i=0;i<childcout;i++)
		{
			var tr=_trans.GetChild(i);
			var _item=tr.gameObject;
			if(_scriptname.Equals("New_Trackable_Pre"))
			{
				New_Trackable_Pre pre=_item.AddComponent<New_Trackable_Pre>();
				if(GlobalVal.CheckifTry(_item.name))
				{	
					pre.btryversion=true;
				}
				pre.Init();
			}else if(_scriptname.Equals("DynCardTrackableEventHandler"))
			{
				DynCardTrackableEventHandler dyn=_item.AddComponent<DynCardTrackableEventHandler>();
				if(GlobalVal.CheckifTry(_item.name))
				{	
					dyn.btryversion=true;
				}
				dyn.Init();
			}
		}
	}
	
	IEnumerator LoadAll(GameObject _root)
	{
		var _trans=_root.transform;
		int childcout=_trans.childCount;
		for(int i=0;i<childcout;i++)
		{
			var tr=_trans.GetChild(i);
			string _name=tr.gameObject.name;
			// The card's name must be a key of Configs.dicitempath.
			string respath=Configs.dicitempath[_name]["android_path"];
			//加入动态加载相应的AssetBundle
			yield return StartCoroutine(Load(respath,tr.gameObject));
			// count rises even when Load skipped a bundle that failed, and it runs on across all
			// roots.
			count++;
			print(count+" loaded: "+_name);
		}
	}
	
	IEnumerator Load(string _path,GameObject _itemroot)
	{
		string path = "jar:file://" + Application.dataPath + "!/assets/Item_Bundles/"+_path;//严格区分大小写

		WWW www = new WWW( path );
		while ( ! www.isDone )
		{
			yield return 0;
		}
		AssetBundle assetres = www.assetBundle;
		// A failed bundle leaves the card without a child, so a found shows only the effects.
		if(assetres==null)
		{
			www.Dispose();
			yield break;
		}
		UnityEngine.Object obj = assetres.mainAsset;

		// 实例化item时，一定要加载在Vector3.zero，这样更改相对当前父级的位置才是可控的
		var itemobj = Instantiate(obj, Vector3.zero, Quaternion.identity) as GameObject;

		//取消加载资源包，以便下次资源加载
		assetres.Unload(false);
		www.Dispose();

		System.GC.Collect();

		// Scaled per axis by the card's local scale before parenting, e.g. (2,2,2) under
		// (0.5,1,0.5) becomes (1,2,1).
		Vector3 rootscale=_itemroot.transform.localScale;
		Vector3 temp=itemobj.transform.localScale;
		temp.x*=rootscale.x;
		temp.y*=rootscale.y;
		temp.z*=rootscale.z;
		itemobj.transform.localScale=temp;

		itemobj.transform.parent=_itemroot.transform;
		//预加载后看不到自带音乐动画属性在子节点不生效的原因，应该是由于模型没有播放的缘故
		//测试后发现其实是由于预加载后，子节点的活跃属性默认为真，必须显性跳转为假
		itemobj.transform.localPosition=Vector3.zero;
		itemobj.transform.localRotation=Quaternion.identity;
		// Stays hidden until New_Trackable_Pre shows it on found.
		itemobj.SetActive(false);
		
		yield return 0;
	}
}
