/*
 * Eagerly created singleton that raycasts the UI at a screen point to tell whether a pointer is
 * over it. One overload tests only the given canvas's GraphicRaycaster and returns whether
 * anything was hit. The other raycasts through the current EventSystem at the mouse position and
 * returns the hit count.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;
 

 
//USE
//IPointerOverUI.Instance.IsPointerOverUIObject(Canvas,Input.mousePosition)//IsPointerOverUIObject Method needed canvas component

public class IPointerOverUI
{
	private static IPointerOverUI instance = new IPointerOverUI();

	public static IPointerOverUI Instance
	{
		get
		{
			return instance;
		}
	}
	/// <summary>
	/// Raycasts at the mouse position into a local list, then empties the list and returns nothing.
	/// </summary>
	public void Clear()
	{
		PointerEventData eventData = new PointerEventData(EventSystem.current);
		eventData.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
		
		List<RaycastResult> results = new List<RaycastResult>();
		EventSystem.current.RaycastAll(eventData, results);

		results.Clear();
	}
	//TWO MODE
	//BOOL CHECK IF IS ON UI SURFACE
	public bool IsPointerOverUIObject(Canvas canvas, Vector2 screenPosition)
	{
		PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
		eventDataCurrentPosition.position = screenPosition;
		// The canvas must carry a GraphicRaycaster for this call.
		GraphicRaycaster uiRaycaster = canvas.gameObject.GetComponent<GraphicRaycaster>();
		List<RaycastResult> results = new List<RaycastResult>();
		uiRaycaster.Raycast(eventDataCurrentPosition, results);
		
		return results.Count > 0;
	}
	//Interger check the current UI amount at the touch point
	public int IsPointerOverUIObject()
	{
		PointerEventData eventData = new PointerEventData(EventSystem.current);
		eventData.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
		
		List<RaycastResult> results = new List<RaycastResult>();
		EventSystem.current.RaycastAll(eventData, results);
		
		return results.Count; 
		
	}
}
