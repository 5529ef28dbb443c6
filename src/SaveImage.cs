/*
 * Takes a screenshot through ScreenshotManager with the UI hidden and waterUI shown, restores both
 * when the image is taken, and slides a success or error tip in and out once saving ends.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;
using System.Collections.Generic;

public class SaveImage : MonoBehaviour {
	
	public bool hideGUI = true;
	public Button ScaleButton;
	public Button ReloadButton;
	public Sprite ZoomInImage;
	public Sprite ZoomOutImage;
	public CanvasGroup ui;
	public CanvasGroup waterUI;
	public Image saveTip;
	public Image errorTip;
	public Button btn_save;
	public Button btn_Rce;
	ArManager_UGUI armgr;
	
	void Start()
	{
		armgr = GameObject.Find("ArManagerObj").GetComponent<ArManager_UGUI>();
	}

	/// <summary>
	/// Handlers are attached only while the component is enabled and removed again in OnDisable.
	/// </summary>
	void OnEnable () {
		ScreenshotManager.OnScreenshotTaken += ScreenshotTaken;
		ScreenshotManager.OnScreenshotSaved += ScreenshotSaved;
	}
	
	void OnDisable () {
		ScreenshotManager.OnScreenshotTaken -= ScreenshotTaken;
		ScreenshotManager.OnScreenshotSaved -= ScreenshotSaved;
	}
	
	public void OnSaveScreenshotPress () {
		// The alpha changes made here are undone in ScreenshotTaken.
		ScreenshotManager.SaveScreenshot("pocketzoo", "口袋动物园", "jpeg", default(Rect));
		if (hideGUI) ui.alpha = 0;
		waterUI.alpha = 1;
	}
	
	private void ScreenshotTaken (Texture2D image) {
		// save image or do whatever with it
		ui.alpha = 1;
		waterUI.alpha = 0;
	}
	
	private void ScreenshotSaved (string path) {
		StartCoroutine(ShowTip());
	}

	/// <summary>
	/// Both buttons stay disabled through the tip: a 0.3 s slide to y 0, a 3 s hold, a slide back
	/// to y 550, then 1 s more.
	/// </summary>
	private IEnumerator ShowTip()
	{
		btn_save.enabled = false;
		btn_Rce.enabled = false;
		if (ScreenshotManager.saved == global::SaveStatus.SAVED)
		{
			saveTip.transform.DOLocalMoveY(0, 0.3f);
			yield return new WaitForSeconds(3);
			saveTip.transform.DOLocalMoveY(550, 0.3f);
		}
		else
		{
			errorTip.transform.DOLocalMoveY(0, 0.3f);
			yield return new WaitForSeconds(3);
			errorTip.transform.DOLocalMoveY(550, 0.3f);
		}
		yield return new WaitForSeconds(1);
		btn_save.enabled = true;
		btn_Rce.enabled = true;
	}
}
