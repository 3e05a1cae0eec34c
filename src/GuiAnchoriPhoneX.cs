/*
 * A GuiAnchor subclass whose Awake and Start are empty, so it neither registers nor lays itself
 * out. It runs only when a GuiAnchor on the same object delegates Setup to it, and IsiPhoneX
 * returns false.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GuiAnchoriPhoneX : GuiAnchor
{
	public static bool IsiPhoneX()
	{
        return false;
	}

	private static bool IsIpad()
	{
		Camera camera = ((SceneMain.Instance != null && SceneMain.Instance.CameraGame != null) ? SceneMain.Instance.CameraGame : tk2dCamera.Instance.GetComponent<Camera>());
		float shortSide = Mathf.Min(camera.pixelWidth, camera.pixelHeight);
		float longSide = Mathf.Max(camera.pixelWidth, camera.pixelHeight);
		float ratio = longSide / shortSide;
		if (ratio < 1.6f)
		{
			return true;
		}
		return false;
	}

	public override void Awake()
	{
	}

	public override void Start()
	{
	}
}
