/*
 * Positions and resizes a GUI object against the visible extents of the 2D camera. Awake looks for
 * an optional GuiAnchoriPhoneX companion and registers the instance in Globals.ListGuiAnchor.
 * Start runs Setup at once and again after two frame ends. Setup either hands the whole job to the
 * companion, or fills in the camera references and calls UpdateTransform, then UpdateDimensions.
 * UpdateTransform moves the object to an edge, the center or an offset. UpdateDimensions sizes any
 * assigned sprite, collider, mask, scroll area, scrollbar and text mesh to the screen size, less
 * margins set for each component.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GuiAnchor : MonoBehaviour
{
	/// <summary>
	/// None keeps the current local x, so only the offset is added to it.
	/// </summary>
	public enum AnchorHorizontal
	{
		Left = 0,
		Center = 1,
		Right = 2,
		None = 3,
	}

	/// <summary>
	/// None keeps the current local y, so only the offset is added to it.
	/// </summary>
	public enum AnchorVertical
	{
		Upper = 0,
		Middle = 1,
		Lower = 2,
		None = 3,
	}

	public Camera CameraGame;

	public tk2dCamera tk2dCamera;

	public AnchorHorizontal anchorHorizontal = AnchorHorizontal.None;

	public AnchorVertical anchorVertical = AnchorVertical.None;

	/// <summary>
	/// Added after anchoring. An axis is in world units unless its percentage flag is set; then it
	/// is a fraction of the screen extent, truncated to an integer.
	/// </summary>
	public Vector2 anchorOffset = Vector2.zero;

	public bool anchorOffsetUsePercentageX;

	public bool anchorOffsetUsePercentageY;

	public tk2dSlicedSprite slicedSprite;

	/// <summary>
	/// -1 on an axis, the default, means no override. Otherwise this fixed size is used for that
	/// axis when the axis's subtract value is -1.
	/// </summary>
	public Vector2 slicedSpriteSize = -Vector3.one;

	public Vector2 slicedSpritePercentageDimensions = Vector2.one;

	/// <summary>
	/// Subtracted from the screen size on each axis; -1 on an axis keeps the sprite's current or
	/// overridden size there instead.
	/// </summary>
	public Vector2 slicedSpriteSubtractDimensions;

	public tk2dTiledSprite tiledSprite;

	public Vector2 tiledSpriteSize = -Vector3.one;

	public Vector2 tiledSpritePercentageDimensions = Vector2.one;

	public Vector2 tiledSpriteSubtractDimensions;

	public BoxCollider boxCollider;

	public Vector2 boxColliderSubtractDimensions;

	/// <summary>
	/// Fractions of the screen size used for the collider center; 0 on an axis pins that center
	/// coordinate to 0 before the center subtract is applied.
	/// </summary>
	public Vector2 boxColliderCenterDimensions;

	public Vector2 boxColliderCenterSubtractDimensions;

	public tk2dUIMask tk2dUIMask;

	public Vector2 tk2dUIMaskSubtractDimensions;

	public tk2dUIScrollableArea tk2dUIScrollableArea;

	public float tk2dUIScrollableAreaVisibleAreaLengthSubtract;

	public tk2dUIScrollbar tk2dUIScrollbar;

	public float tk2dUIScrollbarScrollBarLengthSubtract;

	public tk2dTextMesh tk2dTextMesh;

	public bool tk2dTextMeshUseWordWrap;

	public float tk2dTextMeshWordWrapSubtract;

	public float tk2dTextMeshMaxWordWrap;

	public bool tk2dTextMeshUseScale;

	/// <summary>
	/// Widest the estimated text may be before the transform is scaled down; -1 or 0 turns scaling
	/// off.
	/// </summary>
	public float tk2dTextMeshMaxWordSize;

	/// <summary>
	/// Fractions of the estimated text size added to the local position.
	/// </summary>
	public Vector2 tk2dTextMeshPercentageDimensions = Vector2.one;

	[HideInInspector]
	public GuiAnchoriPhoneX AnchoriPhoneX;

	/// <summary>
	/// Lets Setup run SetupAnchors itself when Awake has not, as in GuiAnchoriPhoneX, whose Awake
	/// is empty.
	/// </summary>
	private bool ranSetupAnchors;

	private Transform __transform;

	/// <summary>
	/// Caches transform. Any exception from reading it is swallowed, and the cached value, possibly
	/// null, is returned; UpdateTransform checks for that null.
	/// </summary>
	private Transform trans
	{
		get
		{
			try
			{
				if (__transform == null)
				{
					__transform = transform;
				}
			}
			catch
			{
			}
			return __transform;
		}
	}

	public virtual void Awake()
	{
		ResetAnchors();
		SetupAnchors();
		Globals.ListGuiAnchor.Add(this);
	}

	public virtual void Start()
	{
		Setup();
		// The coroutine waits for two end-of-frame points, then runs Setup a second time.
		StartCoroutine(LateStart());
	}

	private System.Collections.IEnumerator LateStart()
	{
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		Setup();
	}

	private void ResetAnchors()
	{
		AnchoriPhoneX = null;
		ranSetupAnchors = false;
	}

	private void SetupAnchors()
	{
		GuiAnchoriPhoneX anchoriPhoneX = gameObject.GetComponent<GuiAnchoriPhoneX>();
		// The type check keeps a companion from pointing at itself. IsiPhoneX returns false, so
		// AnchoriPhoneX stays null and layout takes the camera path.
		if (!(this is GuiAnchoriPhoneX) && anchoriPhoneX != null && GuiAnchoriPhoneX.IsiPhoneX())
		{
			AnchoriPhoneX = anchoriPhoneX;
		}
		ranSetupAnchors = true;
	}

	public void Setup()
	{
		if (!ranSetupAnchors)
		{
			SetupAnchors();
		}
		// With a companion, the companion does the whole layout and this component's own settings
		// are not applied.
		if (AnchoriPhoneX != null)
		{
			AnchoriPhoneX.Setup();
			return;
		}
		if (CameraGame == null)
		{
			CameraGame = tk2dCamera.Instance.GetComponent<Camera>();
		}
		if (tk2dCamera == null)
		{
			tk2dCamera = tk2dCamera.Instance;
		}
		UpdateTransform();
		UpdateDimensions();
	}

	private void UpdateDimensions()
	{
		if (tk2dCamera == null)
		{
			return;
		}
		// Example with a 960 by 640 screen, subtract (20, -1), size (-1, 100) and percentage (0.5,
		// 1): x is (960 - 20) * 0.5 = 470, and y keeps the size override 100, giving (470, 100).
		if (slicedSprite != null)
		{
			Vector2 dimensions = slicedSprite.dimensions;
			Vector2 newDimensions = new Vector2(tk2dCamera.ScreenExtents.width, Mathf.Abs(tk2dCamera.ScreenExtents.height)) - slicedSpriteSubtractDimensions;
			if (slicedSpriteSize.x != -1f)
			{
				dimensions.x = slicedSpriteSize.x;
			}
			if (slicedSpriteSize.y != -1f)
			{
				dimensions.y = slicedSpriteSize.y;
			}
			if (slicedSpriteSubtractDimensions.x == -1f)
			{
				newDimensions.x = dimensions.x;
			}
			if (slicedSpriteSubtractDimensions.y == -1f)
			{
				newDimensions.y = dimensions.y;
			}
			newDimensions.x *= slicedSpritePercentageDimensions.x;
			newDimensions.y *= slicedSpritePercentageDimensions.y;
			// Dimensions are truncated to whole units before assignment.
			newDimensions.x = (int)newDimensions.x;
			newDimensions.y = (int)newDimensions.y;
			slicedSprite.dimensions = newDimensions;
		}
		if (tiledSprite != null)
		{
			Vector2 dimensions = tiledSprite.dimensions;
			Vector2 newDimensions = new Vector2(tk2dCamera.ScreenExtents.width, Mathf.Abs(tk2dCamera.ScreenExtents.height)) - tiledSpriteSubtractDimensions;
			if (tiledSpriteSize.x != -1f)
			{
				dimensions.x = tiledSpriteSize.x;
			}
			if (tiledSpriteSize.y != -1f)
			{
				dimensions.y = tiledSpriteSize.y;
			}
			if (tiledSpriteSubtractDimensions.x == -1f)
			{
				newDimensions.x = dimensions.x;
			}
			if (tiledSpriteSubtractDimensions.y == -1f)
			{
				newDimensions.y = dimensions.y;
			}
			newDimensions.x *= tiledSpritePercentageDimensions.x;
			newDimensions.y *= tiledSpritePercentageDimensions.y;
			newDimensions.x = (int)newDimensions.x;
			newDimensions.y = (int)newDimensions.y;
			tiledSprite.dimensions = newDimensions;
		}
		if (boxCollider != null)
		{
			Vector3 current = boxCollider.size;
			Vector3 target = new Vector3(tk2dCamera.ScreenExtents.width, Mathf.Abs(tk2dCamera.ScreenExtents.height), current.z) - (Vector3)boxColliderSubtractDimensions;
			if (boxColliderSubtractDimensions.x == -1f)
			{
				target.x = current.x;
			}
			if (boxColliderSubtractDimensions.y == -1f)
			{
				target.y = current.y;
			}
			boxCollider.size = target;
			current = boxCollider.center;
			// Example: width 960, center fraction x 0.5 and subtract x 40 give 440, before the
			// center subtract is taken off.
			target = new Vector3(tk2dCamera.ScreenExtents.width * boxColliderCenterDimensions.x - boxColliderSubtractDimensions.x, Mathf.Abs(tk2dCamera.ScreenExtents.height) * boxColliderCenterDimensions.y - boxColliderSubtractDimensions.y, current.z);
			if (boxColliderCenterDimensions.x == 0f)
			{
				target.x = 0f;
			}
			if (boxColliderCenterDimensions.y == 0f)
			{
				target.y = 0f;
			}
			target.x -= boxColliderCenterSubtractDimensions.x;
			target.y -= boxColliderCenterSubtractDimensions.y;
			boxCollider.center = target;
		}
		if (tk2dUIMask != null)
		{
			Vector2 size = tk2dUIMask.size;
			Vector2 newSize = new Vector2(tk2dCamera.ScreenExtents.width, Mathf.Abs(tk2dCamera.ScreenExtents.height)) - tk2dUIMaskSubtractDimensions;
			if (tk2dUIMaskSubtractDimensions.x == -1f)
			{
				newSize.x = size.x;
			}
			if (tk2dUIMaskSubtractDimensions.y == -1f)
			{
				newSize.y = size.y;
			}
			tk2dUIMask.size = newSize;
			// Build regenerates the mask so the new size takes effect.
			tk2dUIMask.Build();
		}
		if (tk2dUIScrollableArea != null)
		{
			float visibleAreaLength = 0f;
			// Horizontal scrolling uses the screen width; any other axis setting uses the height.
			if (tk2dUIScrollableArea.scrollAxes == tk2dUIScrollableArea.Axes.XAxis)
			{
				visibleAreaLength = tk2dCamera.ScreenExtents.width - tk2dUIScrollableAreaVisibleAreaLengthSubtract;
			}
			else
			{
				visibleAreaLength = Mathf.Abs(tk2dCamera.ScreenExtents.height) - tk2dUIScrollableAreaVisibleAreaLengthSubtract;
			}
			tk2dUIScrollableArea.VisibleAreaLength = visibleAreaLength;
		}
		if (tk2dUIScrollbar != null)
		{
			float scrollBarLength = 0f;
			if (tk2dUIScrollbar.scrollAxes == tk2dUIScrollbar.Axes.YAxis)
			{
				scrollBarLength = Mathf.Abs(tk2dCamera.ScreenExtents.height) - tk2dUIScrollbarScrollBarLengthSubtract;
			}
			else
			{
				scrollBarLength = Mathf.Abs(tk2dCamera.ScreenExtents.width) - tk2dUIScrollbarScrollBarLengthSubtract;
			}
			tk2dUIScrollbar.scrollBarLength = scrollBarLength;
		}
		// The text steps below need a text mesh, so without one the method stops here.
		if (tk2dTextMesh == null)
		{
            return;
		}
		// The estimated size is taken once and drives both the position nudge and the scale check.
		Vector2 textSize = tk2dTextMesh.GetEstimatedMeshBoundsForString(tk2dTextMesh.text).size;
		Vector3 position = trans.localPosition;
		UpdateTransform();
		// The text size, scaled by tk2dTextMeshPercentageDimensions and truncated, is added to the
		// local position read before UpdateTransform ran, and that sum is written back.
		position.x += (int)(textSize.x * tk2dTextMeshPercentageDimensions.x);
		position.y += (int)(textSize.y * tk2dTextMeshPercentageDimensions.y);
		trans.localPosition = position;
		if (tk2dTextMeshUseWordWrap)
		{
			// Wrap width is the screen width minus the margin, capped at tk2dTextMeshMaxWordWrap;
			// for example, 960 - 60 = 900, capped to a max of 600.
			float wordWrapWidth = tk2dCamera.ScreenExtents.width - tk2dTextMeshWordWrapSubtract;
			if (wordWrapWidth > tk2dTextMeshMaxWordWrap)
			{
				wordWrapWidth = tk2dTextMeshMaxWordWrap;
			}
			tk2dTextMesh.wordWrapWidth = (int)wordWrapWidth;
			// Commit rebuilds the mesh so the new wrap width applies.
			tk2dTextMesh.Commit();
		}
		if (tk2dTextMeshUseScale && tk2dTextMeshMaxWordSize != -1f && tk2dTextMeshMaxWordSize != 0f)
		{
			if (textSize.x > tk2dTextMeshMaxWordSize)
			{
				// A uniform shrink makes the text fit; a max of 300 with text 400 wide gives a
				// scale of 0.75.
				float scale = tk2dTextMeshMaxWordSize / textSize.x;
				trans.localScale = new Vector3(scale, scale, scale);
            }
            else
            {
                // Text within the limit resets the scale, so an earlier shrink does not persist.
                trans.localScale = Vector3.one;
            }
		}
	}

	private void UpdateTransform()
	{
		if (tk2dCamera == null || trans == null)
		{
            return;
		}
		float width = tk2dCamera.ScreenExtents.width;
		float height = tk2dCamera.ScreenExtents.height;
		// The rect has a negative height, so yMin is height/2 and yMax is -height/2. With 960 by
		// 640, Left is -480, Right 480, Upper 320, Lower -320, and Center and Middle are 0.
		Rect rect = new Rect(0f - width / 2f, height / 2f, width, 0f - height);
		float yMin = rect.yMin;
		float yMax = rect.yMax;
		float middleY = (yMax + yMin) * 0.5f;
		float xMin = rect.xMin;
		float xMax = rect.xMax;
		float centerX = (xMin + xMax) * 0.5f;
		Vector3 localPosition = trans.localPosition;
		float x = 0f;
		float y = 0f;
		switch (anchorHorizontal)
		{
		case AnchorHorizontal.Left:
			x = xMin;
			break;
		case AnchorHorizontal.Center:
			x = centerX;
			break;
		case AnchorHorizontal.Right:
			x = xMax;
			break;
		case AnchorHorizontal.None:
			x = localPosition.x;
			break;
		}
		switch (anchorVertical)
		{
		case AnchorVertical.Upper:
			y = yMin;
			break;
		case AnchorVertical.Middle:
			y = middleY;
			break;
		case AnchorVertical.Lower:
			y = yMax;
			break;
		case AnchorVertical.None:
			y = localPosition.y;
			break;
		}
		Vector3 anchorPosition = new Vector3(x, y, localPosition.z);
		// Example: a percentage offset x of 0.1 at width 960 adds 96.
		Vector3 position = anchorPosition + new Vector3(anchorOffsetUsePercentageX ? (int)(anchorOffset.x * width) : anchorOffset.x, anchorOffsetUsePercentageY ? (int)(anchorOffset.y * height) : anchorOffset.y, 0f);
		if (trans.localPosition != position)
		{
			trans.localPosition = position;
		}
	}
}
