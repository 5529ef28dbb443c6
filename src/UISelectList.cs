/*
 * Drop-up list: the select button toggles tracPanel between its start position and a raised
 * position sized to its buttons, and any press that hits no UI-layer collider lowers it again.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UISelectList : MonoBehaviour
{

    public Button seletBtn;
    public RectTransform tracPanel;
    public Camera cam;
    public bool IsUIClick = false;
    public bool canclick = true;
    Vector2 startPos = new Vector2(110, -390);

    void Start()
    {
        seletBtn.onClick.AddListener(ClickEvent);
    }
    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            Debug.DrawLine(cam.ScreenPointToRay(Input.mousePosition).origin, cam.ScreenPointToRay(Input.mousePosition).origin + cam.ScreenPointToRay(Input.mousePosition).direction * 9999, Color.red, 0.5f);
            RaycastHit hit;

            // Only colliders on the UI layer within 10 units count as UI hits; any other press
            // closes the list.
            if (Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out hit, 10, 1 << LayerMask.NameToLayer("UI")))
            {
                print("UI");
                print(hit.collider.gameObject);
                IsUIClick = true;
            }
            else
            {
                canclick = true;
                TweenDown();
            }
        }
    }

    void ClickEvent()
    {
        int childCount = tracPanel.GetComponentsInChildren<Button>().Length;
        // With one button or fewer there is nothing to choose, so the list does not open.
        if (childCount <= 1)
        {
            return;
        }

        if (canclick)
        {
            canclick = false;
            TweenUp();

        }
        else
        {
            canclick = true;
            TweenDown();
        }
    }
    void TweenDown()
    {
        tracPanel.DOAnchorPos(startPos, 0.3f);
    }
    void TweenUp()
    {
        int childCount = tracPanel.GetComponentsInChildren<Button>().Length;
        // Example: 3 buttons give (3 + 1) * 60 + 10 = 250, so the panel moves to (110, -140).
        int toppos = (childCount + 1) * 60 + 10;
        tracPanel.DOAnchorPos(new Vector2(0, toppos) + startPos, 0.3f);
    }
}
