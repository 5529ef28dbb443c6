using UnityEngine;

public class EffectFollow : MonoBehaviour {
	
	public Transform target;

	
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
		// Copies position and rotation each frame; needs target set, which happens right after
		// AddComponent.
		this.transform.position=target.position;
		this.transform.rotation=target.rotation;
	}
}
