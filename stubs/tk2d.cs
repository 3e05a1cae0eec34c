// Stand-in for the 2D Toolkit (tk2d) asset and the project's own additions to it: sprites, text
// meshes, sprite collections and fonts, the tk2d camera and the UI items (buttons, scroll areas,
// scrollbars, toggles, text inputs, masks) the game's scripts call. Nothing is drawn: sprites and
// labels hold their values, UI items raise their events when the host drives them.
// Global namespace, as tk2d is.
using System;
using UnityEngine;

public class tk2dSystem
{
    public static string CurrentPlatform = "";
}

public static class tk2dUITime
{
    public static float deltaTime { get { return Time.deltaTime; } }
}

public class tk2dSpriteDefinition
{
    public Vector2 size;

    public Bounds GetBounds()
    {
        return new Bounds(Vector3.zero, new Vector3(size.x, size.y, 0f));
    }
}

/// <summary>A collection of blank placeholder sprites; every name it is asked for exists.</summary>
public class tk2dSpriteCollectionData : MonoBehaviour
{
    /// <summary>Size of every sprite of this collection, in world units.</summary>
    public Vector2 spriteSize = new Vector2(64f, 64f);
    public Material[] materialInsts = { new Material((Shader)null) };

    public tk2dSpriteCollectionData inst { get { return this; } }
}

public class tk2dFontData : MonoBehaviour
{
    public float lineHeight = 32f;
}

public class tk2dBaseSprite : MonoBehaviour
{
    public tk2dSpriteCollectionData Collection;
    public Color color = Color.white;
    public Vector3 scale = Vector3.one;
    public string spriteName = "";

    public tk2dSpriteDefinition CurrentSprite
    {
        get
        {
            return new tk2dSpriteDefinition { size = Collection != null ? Collection.spriteSize : new Vector2(64f, 64f) };
        }
    }

    public bool SetSprite(string name)
    {
        spriteName = name;
        return true;
    }

    public bool SetSprite(tk2dSpriteCollectionData collection, string name)
    {
        Collection = collection;
        return SetSprite(name);
    }
}

public class tk2dSprite : tk2dBaseSprite
{
}

public class tk2dSlicedSprite : tk2dBaseSprite
{
    public Vector2 dimensions = new Vector2(64f, 64f);
}

public class tk2dTiledSprite : tk2dBaseSprite
{
    public Vector2 dimensions = new Vector2(64f, 64f);
}

public class tk2dTextMesh : MonoBehaviour
{
    public tk2dFontData font;
    public string text = "";
    public Color color = Color.white;
    public Vector3 scale = Vector3.one;
    public TextAnchor anchor = TextAnchor.MiddleCenter;
    public int maxChars = 16;
    public int wordWrapWidth;

    /// <summary>The project's addition: sets the colour and commits.</summary>
    public Color colorCommit
    {
        get { return color; }
        set { color = value; Commit(); }
    }

    void Awake()
    {
        // tk2d text meshes come with a mesh and a renderer; the renderer's bounds (the text input's
        // cursor, collider fitting) follow the text on Commit.
        if (GetComponent<MeshFilter>() == null)
        {
            gameObject.AddComponent<MeshFilter>();
        }
        if (GetComponent<Renderer>() == null)
        {
            gameObject.AddComponent<MeshRenderer>();
        }
        Commit();
    }

    public void Commit()
    {
        MeshFilter mf = GetComponent<MeshFilter>();
        if (mf == null)
        {
            return;
        }
        // A new mesh each time: clones of a prefab must not share one.
        Bounds b = GetEstimatedMeshBoundsForString(text);
        string a = anchor.ToString();
        float x = a.EndsWith("Left") ? b.extents.x : a.EndsWith("Right") ? -b.extents.x : 0f;
        float y = a.StartsWith("Lower") ? b.extents.y : a.StartsWith("Upper") ? -b.extents.y : 0f;
        mf.sharedMesh = new Mesh { bounds = new Bounds(new Vector3(x, y, 0f), b.size) };
    }

    /// <summary>An estimate: each character half a line high wide, colour codes left out.</summary>
    public Bounds GetEstimatedMeshBoundsForString(string str)
    {
        float lineHeight = font != null ? font.lineHeight : 32f;
        string[] lines = (str ?? "").Split('\n');
        int longest = 0;
        foreach (string line in lines)
        {
            int n = line.Length;
            for (int i = line.IndexOf("^c"); i >= 0; i = line.IndexOf("^c", i + 2))
            {
                n -= Math.Min(6, line.Length - i);
            }
            longest = Math.Max(longest, n);
        }
        Vector3 size = new Vector3(longest * lineHeight * 0.5f * scale.x, lines.Length * lineHeight * scale.y, 0f);
        return new Bounds(Vector3.zero, size);
    }
}

public class tk2dCameraResolutionOverride
{
    public enum AutoScaleMode
    {
        None,
        FitWidth,
        FitHeight,
        ClosestMultipleOfTwo,
    }

    public AutoScaleMode autoScaleMode = AutoScaleMode.None;
    public float scale = 1f;
}

/// <summary>
/// Pixel-perfect orthographic camera: one world unit is one pixel divided by the override's scale,
/// the screen centred on the camera. Keeps the Unity camera's orthographicSize in step so its
/// ScreenToWorldPoint/WorldToScreenPoint agree with ScreenExtents.
/// </summary>
public class tk2dCamera : MonoBehaviour
{
    static tk2dCamera instance;

    public int nativeResolutionWidth = 1024;
    public int nativeResolutionHeight = 768;
    public tk2dCameraResolutionOverride[] resolutionOverride = { new tk2dCameraResolutionOverride() };

    public static tk2dCamera Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<tk2dCamera>();
            }
            return instance;
        }
    }

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        UpdateCameraMatrix();
    }

    void Update()
    {
        UpdateCameraMatrix();
    }

    float Scale(Camera cam)
    {
        tk2dCameraResolutionOverride o = resolutionOverride != null && resolutionOverride.Length > 0 ? resolutionOverride[0] : null;
        float s = 1f;
        if (o != null)
        {
            float fitW = (float)cam.pixelWidth / nativeResolutionWidth;
            float fitH = (float)cam.pixelHeight / nativeResolutionHeight;
            switch (o.autoScaleMode)
            {
                case tk2dCameraResolutionOverride.AutoScaleMode.None: s = o.scale; break;
                case tk2dCameraResolutionOverride.AutoScaleMode.FitWidth: s = fitW; break;
                case tk2dCameraResolutionOverride.AutoScaleMode.FitHeight: s = fitH; break;
                case tk2dCameraResolutionOverride.AutoScaleMode.ClosestMultipleOfTwo:
                    // The largest even multiple that fits, never below 1.
                    s = Mathf.Max(1f, Mathf.Floor(Mathf.Min(fitW, fitH) / 2f) * 2f);
                    break;
            }
        }
        return s > 0f ? s : 1f;
    }

    /// <summary>The visible area in world units, centred on the camera.</summary>
    public Rect ScreenExtents
    {
        get
        {
            Camera cam = GetComponent<Camera>();
            if (cam == null)
            {
                return new Rect(-Screen.width / 2f, -Screen.height / 2f, Screen.width, Screen.height);
            }
            float s = Scale(cam);
            float w = cam.pixelWidth / s;
            float h = cam.pixelHeight / s;
            return new Rect(-w / 2f, -h / 2f, w, h);
        }
    }

    public void UpdateCameraMatrix()
    {
        Camera cam = GetComponent<Camera>();
        if (cam != null)
        {
            cam.orthographicSize = ScreenExtents.height / 2f;
        }
    }
}

public class tk2dUIManager : MonoBehaviour
{
    /// <summary>
    /// The project's addition, called once before the camera scale is set: it checks the UI
    /// manager's own modifications; the stand-in has nothing to check.
    /// </summary>
    public static void KxCheckForModification()
    {
    }
}

public class tk2dUIAudioManager : MonoBehaviour
{
    static tk2dUIAudioManager instance;

    public AudioSource audioSrc;

    /// <summary>Never null: made on first use when the scene holds none.</summary>
    public static tk2dUIAudioManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<tk2dUIAudioManager>();
            }
            if (instance == null)
            {
                instance = new GameObject("tk2dUIAudioManager").AddComponent<tk2dUIAudioManager>();
            }
            if (instance.audioSrc == null)
            {
                instance.audioSrc = instance.GetComponent<AudioSource>();
                if (instance.audioSrc == null)
                {
                    instance.audioSrc = instance.gameObject.AddComponent<AudioSource>();
                }
            }
            return instance;
        }
    }
}

/// <summary>
/// A button. The host presses it with SimulateClick(): down, click, release, each raising its
/// events and sending its message by name to sendMessageTarget.
/// </summary>
public class tk2dUIItem : MonoBehaviour
{
    public GameObject sendMessageTarget;
    public string SendMessageOnDownMethodName = "";
    public string SendMessageOnClickMethodName = "";
    public string SendMessageOnReleaseMethodName = "";

    public Transform[] editorExtraBounds = new Transform[0];
    public Transform[] editorIgnoreBounds = new Transform[0];

    public event Action OnDown;
    public event Action OnClick;
    public event Action OnRelease;
    public event Action<tk2dUIItem> OnDownUIItem;
    public event Action<tk2dUIItem> OnClickUIItem;
    public event Action<tk2dUIItem> OnReleaseUIItem;

    public void SimulateClick()
    {
        if (OnDown != null) OnDown();
        if (OnDownUIItem != null) OnDownUIItem(this);
        Send(SendMessageOnDownMethodName);

        if (OnClick != null) OnClick();
        if (OnClickUIItem != null) OnClickUIItem(this);
        Send(SendMessageOnClickMethodName);

        if (OnRelease != null) OnRelease();
        if (OnReleaseUIItem != null) OnReleaseUIItem(this);
        Send(SendMessageOnReleaseMethodName);
    }

    void Send(string method)
    {
        // The item goes along as the argument; a method without a parameter is called without it.
        if (sendMessageTarget != null && !string.IsNullOrEmpty(method))
        {
            sendMessageTarget.SendMessage(method, this);
        }
    }
}

public class tk2dUIMask : MonoBehaviour
{
    public Vector2 size = new Vector2(1f, 1f);

    public void Build()
    {
    }
}

public class tk2dUIScrollbar : MonoBehaviour
{
    public enum Axes
    {
        YAxis = 1,
    }

    public Axes scrollAxes = Axes.YAxis;
    public float scrollBarLength;
    /// <summary>The project's addition: the share of its list one mouse-wheel step moves (0: none).</summary>
    public float WITHOUT_SCROLLBAR_FIXED_SCROLL_WHEEL_PERCENT;

    public event Action<tk2dUIScrollbar> OnScroll;

    float value;

    /// <summary>0..1; setting it raises OnScroll.</summary>
    public float Value
    {
        get { return value; }
        set
        {
            this.value = Mathf.Clamp01(value);
            if (OnScroll != null) OnScroll(this);
        }
    }

    internal void SetValueWithoutEvent(float v)
    {
        value = Mathf.Clamp01(v);
    }
}

/// <summary>
/// A scrolled list: contentContainer moves along the axis by Value * (ContentLength -
/// VisibleAreaLength) (up for YAxis, left for XAxis). The linked scrollBar moves it and follows it;
/// the mouse wheel moves it by the scrollbar's wheel step.
/// A swipe velocity left after BackgroundButtonRelease carries on (decaying) in Update; while it
/// does, the area is ActiveSwipeList.
/// </summary>
public class tk2dUIScrollableArea : MonoBehaviour
{
    public enum Axes
    {
        XAxis,
        YAxis,
    }

    /// <summary>The project's addition: the area whose swipe is running, or null.</summary>
    public static tk2dUIScrollableArea ActiveSwipeList;

    public Axes scrollAxes = Axes.YAxis;
    public GameObject contentContainer;
    public tk2dUIScrollbar scrollBar;
    public bool isSwipeScrollingInProgress;
    public float swipeCurrVelocity;

    public event Action<tk2dUIScrollableArea> OnScroll;

    float contentLength;
    float visibleAreaLength;
    float percent;
    bool isBackgroundButtonDown;

    public float ContentLength
    {
        get { return contentLength; }
        set { contentLength = value; UpdateScrollbarPosition(); ApplyPosition(); }
    }

    public float VisibleAreaLength
    {
        get { return visibleAreaLength; }
        set { visibleAreaLength = value; UpdateScrollbarPosition(); ApplyPosition(); }
    }

    public float Value
    {
        get { return percent; }
        set
        {
            percent = Mathf.Clamp01(value);
            ApplyPosition();
            if (scrollBar != null) scrollBar.SetValueWithoutEvent(percent);
            if (OnScroll != null) OnScroll(this);
        }
    }

    float Range { get { return Mathf.Max(0f, contentLength - visibleAreaLength); } }

    void ApplyPosition()
    {
        if (contentContainer == null)
        {
            return;
        }
        Transform t = contentContainer.transform;
        Vector3 p = t.localPosition;
        if (scrollAxes == Axes.YAxis)
        {
            p.y = percent * Range;
        }
        else
        {
            p.x = -percent * Range;
        }
        t.localPosition = p;
    }

    /// <summary>The project's addition (public): takes Value from where the content now is.</summary>
    public void UpdateScrollbarPosition()
    {
        if (contentContainer != null)
        {
            Vector3 p = contentContainer.transform.localPosition;
            float offset = scrollAxes == Axes.YAxis ? p.y : -p.x;
            percent = Range > 0f ? Mathf.Clamp01(offset / Range) : 0f;
        }
        if (scrollBar != null)
        {
            scrollBar.SetValueWithoutEvent(percent);
        }
    }

    /// <summary>The project's addition (public): ends a running swipe.</summary>
    public void StopScrolling()
    {
        isSwipeScrollingInProgress = false;
        swipeCurrVelocity = 0f;
        if (ActiveSwipeList == this)
        {
            ActiveSwipeList = null;
        }
    }

    /// <summary>The project's addition (public): a press on the list's background stops a swipe.</summary>
    public void BackgroundButtonDown()
    {
        StopScrolling();
        isBackgroundButtonDown = true;
    }

    public void BackgroundButtonRelease()
    {
        isBackgroundButtonDown = false;
        if (isSwipeScrollingInProgress && swipeCurrVelocity != 0f)
        {
            ActiveSwipeList = this;
        }
        else
        {
            StopScrolling();
        }
    }

    void OnEnable()
    {
        if (scrollBar != null) scrollBar.OnScroll += ScrollbarMoved;
    }

    void OnDisable()
    {
        if (scrollBar != null) scrollBar.OnScroll -= ScrollbarMoved;
        StopScrolling();
    }

    void ScrollbarMoved(tk2dUIScrollbar bar)
    {
        percent = bar.Value;
        ApplyPosition();
        if (OnScroll != null) OnScroll(this);
    }

    void Update()
    {
        // The mouse wheel moves a list whose scrollbar was given a step (wheel up: toward the top).
        float wheel = Input.mouseScrollDelta.y;
        if (wheel != 0f && scrollBar != null && scrollBar.WITHOUT_SCROLLBAR_FIXED_SCROLL_WHEEL_PERCENT > 0f)
        {
            Value = percent - wheel * scrollBar.WITHOUT_SCROLLBAR_FIXED_SCROLL_WHEEL_PERCENT;
        }
        if (isBackgroundButtonDown || !isSwipeScrollingInProgress)
        {
            return;
        }
        // The velocity is in world units per frame; a negative one scrolls back toward 0.
        float next = Range > 0f ? percent + swipeCurrVelocity / Range : 0f;
        swipeCurrVelocity *= 0.9f;
        Value = next;
        if (Mathf.Abs(swipeCurrVelocity) < 0.5f || next <= 0f || next >= 1f)
        {
            StopScrolling();
        }
    }
}

public class tk2dUIToggleControl : MonoBehaviour
{
    /// <summary>A click on this item flips the toggle.</summary>
    public tk2dUIItem uiItem;
    public GameObject onStateGO;
    public GameObject offStateGO;

    public event Action<tk2dUIToggleControl> OnToggle;

    bool isOn;

    /// <summary>Setting a new value shows the matching state object and raises OnToggle.</summary>
    public bool IsOn
    {
        get { return isOn; }
        set
        {
            if (isOn == value)
            {
                return;
            }
            isOn = value;
            if (onStateGO != null) onStateGO.SetActive(isOn);
            if (offStateGO != null) offStateGO.SetActive(!isOn);
            if (OnToggle != null) OnToggle(this);
        }
    }

    void OnEnable()
    {
        if (uiItem != null) uiItem.OnClick += Flip;
    }

    void OnDisable()
    {
        if (uiItem != null) uiItem.OnClick -= Flip;
    }

    void Flip()
    {
        IsOn = !IsOn;
    }
}

/// <summary>A text field: the host types by setting Text.</summary>
public class tk2dUITextInput : MonoBehaviour
{
    public tk2dTextMesh inputLabel;
    public GameObject cursor;
    public int maxCharacterLength = 30;
    public bool isSelected;

    public event Action<tk2dUITextInput> OnTextChange;

    protected string text = "";

    public virtual string Text
    {
        get { return text; }
        set
        {
            if (text == value)
            {
                return;
            }
            text = value ?? "";
            if (text.Length > maxCharacterLength)
            {
                text = text.Substring(0, maxCharacterLength);
            }
            FormatTextForDisplay(text);
            if (isSelected)
            {
                SetCursorPosition();
            }
            if (OnTextChange != null) OnTextChange(this);
        }
    }

    public void SetFocus()
    {
        isSelected = true;
        if (cursor != null)
        {
            cursor.SetActive(true);
        }
        SetCursorPosition();
    }

    public virtual void SetCursorPosition()
    {
        if (cursor != null && inputLabel != null)
        {
            Vector3 p = cursor.transform.localPosition;
            p.x = inputLabel.transform.localPosition.x + inputLabel.GetEstimatedMeshBoundsForString(inputLabel.text).extents.x;
            cursor.transform.localPosition = p;
        }
    }

    protected void FormatTextForDisplay(string modifiedText)
    {
        if (inputLabel != null)
        {
            inputLabel.text = modifiedText;
            inputLabel.Commit();
        }
    }
}
