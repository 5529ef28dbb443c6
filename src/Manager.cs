/*
 * Draws a full-screen background with a language toggle and a motion button through immediate-mode
 * GUI, sized to this object's camera. The en flag, flipped by the L key or the toggle, only picks
 * the toggle's texture; the motion button broadcasts TriggerMotion to every object in cards and to
 * its children.
 */
using UnityEngine;

public class Manager : MonoBehaviour {

	//language flag 
    public bool en;
	
	//UI materials  界面控件图片
    public Texture2D iso, change, english, motion;
	
	//Task source data  卡片数据
    public GameObject[] cards;


    // Use this for init
	void Start () {
		// Logs the horizontal pixel range this camera renders to.
		Rect cameraRect =  GetComponent<Camera>().pixelRect;
            
        print ("Camera displays from "+cameraRect.xMin+" to "
        	+cameraRect.xMax+" pixel");
	}
	
	// Update is called once per frame
	void Update () {
	
        if (Input.GetKeyDown(KeyCode.L))
        {
            ChangeLanguage();
        }
    }

    /// <summary>
    /// Change the language flag
    /// </summary>
    public void ChangeLanguage()
    {
        en = !en;
    }


    /// <summary>
    /// Draw the GUI and get interaction action.
    /// </summary>
    void OnGUI()
    {
        Rect cameraRect = GetComponent<Camera>().pixelRect;
        // Layout uses a 2048x1536 reference space scaled on each axis; on a 1024x768 viewport the
        // toggle sits at 20.5, 79.5 and measures 171 by 115.
        float x = cameraRect.width / 2048f;
        float y = cameraRect.height / 1536f;
        float width = cameraRect.width;
        float height = cameraRect.height;

        float changeLeft = 41f * x;
        float changeTop = 159f * y;
        float changeWidth = 342f * x;
        float changeheight = 230f * y;

        float motionLeft= 1536f * x;
        float motionTop = 1004f * y;
        float motionWidth = 444f* x;
        float motionheight = 444f * y;

        GUI.skin = new GUISkin();
        GUI.DrawTexture(new Rect(0,0, width, height), iso);

		//according  the flag init 
        if (GUI.Button(new Rect(changeLeft,changeTop,changeWidth,changeheight),
            en ? change : english))
        {
            ChangeLanguage();
        }
        if (GUI.Button(new Rect(motionLeft, motionTop, motionWidth, motionheight), motion))
        {
            foreach (GameObject card in cards)
            {
                // DontRequireReceiver lets cards without a TriggerMotion handler pass without an
                // error.
                card.BroadcastMessage("TriggerMotion", null, SendMessageOptions.DontRequireReceiver);
            }
        }

    }
}
