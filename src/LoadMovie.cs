using UnityEngine;

/// <summary>
/// Loads the Homepage scene as soon as this scene starts; nothing else runs here.
/// </summary>
public class LoadMovie : MonoBehaviour {

	void Awake ()
	{

	}

	void Start()
	{
		Application.LoadLevel("Homepage");
	}
	

	
	// Update is called once per frame
	void Update () {
	
	}
}
