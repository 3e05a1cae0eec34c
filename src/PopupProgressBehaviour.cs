/*
 * Slides the shared progress panel down from the hidden top position to the centre and back up,
 * taking one second each way with sine ease-out and keeping the panel's own z throughout. The
 * panel is switched on before it slides in and switched off only when the slide out has finished.
 */
using UnityEngine;

public class PopupProgressBehaviour : NorvitiaMonoBehaviour
{
	public tk2dTextMesh LabelMessage;
	public tk2dUIScrollbar Scrollbar;

	public void Show()
	{
		// Activate it
		Vector3 targetPosition = new Vector3(0, 0, SceneMain.Instance.TransformPanelPopupProgress.localPosition.z);
		trans.SetWithCurrentZ(SceneMain.POSITION_TOP_SMALL_PANEL_HIDE);

		SceneMain.Instance.TransformPanelPopupProgress.gameObject.SetActive(true);
		
		KxTween.Sine.EaseOutSine(KxTween.TweenXYZ.Add(SceneMain.Instance.TransformPanelPopupProgress.gameObject, 1.0f, targetPosition));
	}

	public void Hide()
	{
		// Reposition
		Vector3 targetPosition = SceneMain.POSITION_TOP_SMALL_PANEL_HIDE;
		targetPosition.z = SceneMain.Instance.TransformPanelPopupProgress.localPosition.z;

		// The panel stays active until the tween completes, so it remains visible while it moves
		// out.
		KxTween.Sine.EaseOutSine(KxTween.TweenXYZ.Add(SceneMain.Instance.TransformPanelPopupProgress.gameObject, 1.0f, targetPosition)).Then(OnCompleteHide);
	}

	void OnCompleteHide()
	{
		SceneMain.Instance.TransformPanelPopupProgress.gameObject.SetActive(false);	
	}
}
