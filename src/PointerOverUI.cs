/*
 * A singleton, created when the class is first used, that reports whether a screen point lies over
 * UI by raycasting through the EventSystem. The first overload tests the current mouse position
 * against every raycaster. The second tests a given point against one canvas's GraphicRaycaster
 * only.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

 public class PointerOverUI
 {
    private static PointerOverUI instance = new PointerOverUI();
    public static PointerOverUI Instance { get { return instance; } }

    //Returns 'true' if we touched or hovering on Unity UI element.
    public  bool IsPointerOverUIObject()
    {
        PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
        eventDataCurrentPosition.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
        // Any hit counts, including graphics that are raycast targets but not interactive.
        return results.Count > 0;
    }

    public  bool IsPointerOverUIObject(Canvas canvas, Vector2 screenPosition){

        var eventDataCurrentPosition = new PointerEventData(EventSystem.current);
        eventDataCurrentPosition.position = screenPosition;

        // The canvas must carry a GraphicRaycaster, or the Raycast call throws.
        var graphicRaycaster = canvas.gameObject.GetComponent<GraphicRaycaster>();
        List<RaycastResult> raycastResultList = new List<RaycastResult>();

        graphicRaycaster.Raycast(eventDataCurrentPosition, raycastResultList);


        return raycastResultList.Count > 0;

    }

}
