/*
 * Waits one frame after the scene starts, then loads the CheckQRCode scene.
 */
using UnityEngine;
using System.Collections;

public class LoadQR : MonoBehaviour {

	// Use this for initialization
	IEnumerator  Start () {
		yield return 0;
		Application.LoadLevel ("CheckQRCode");
	}

	// Update is called once per frame
	void Update () {
	
	}
}
