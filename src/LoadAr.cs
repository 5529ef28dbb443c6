/*
 * On Start, loads the scene "Ar" asynchronously and prints its progress to four decimals every
 * frame.
 */
using UnityEngine;
using System.Collections;

public class LoadAr : MonoBehaviour {

	
	AsyncOperation async; 
	
	
	// Use this for initialization
	void Start () {
		StartCoroutine(loadScene());
	}

	IEnumerator loadScene()
	{
		
		async = Application.LoadLevelAsync("Ar");
		
		while (!async.isDone)
		{
			print (async.progress.ToString("F4"));
			yield return 0; 
		}
	}
	
	
	void Update()
	{
		print (async.progress.ToString("F4"));
	}
}
