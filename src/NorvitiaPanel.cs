/*
 * Base for sliding panels of three kinds: main, bar and extra bar. Each kind has one current panel
 * held on SceneMain, and showing a panel first hides whichever panel of that kind was current. Bar
 * and extra-bar panels tween between their show and hide positions over the given length, while
 * main panels jump at once and run their finish callbacks immediately. Showing a main panel hides
 * the board when the show finishes, hiding it shows the board again, and hiding a bar also hides
 * the current main panel.
 */
using UnityEngine;
using KxTween;

/// <summary>
/// Animation panels system helper class, that the MainPanel and BarPanel use.
/// </summary>
public abstract class NorvitiaPanel : NorvitiaMonoBehaviour {
    public const float PANEL_SHOW_TIME = 0.5f;
    public const float PANEL_HIDE_TIME = 0.5f;
    /// <summary>
    /// A panel whose local y truncates to 5000 counts as parked; ShowPanel moves it to the hide
    /// position first so the tween starts there. For example, y 5000.4 casts to 5000.
    /// </summary>
    public const int HIDDEN_Y = 5000;

    public enum PANEL_STATE
    {
        SHOWING = 0x1,
        HIDING = 0x2,
    };

    /// <summary>
    /// Starts as HIDING so the first Activate shows the panel.
    /// </summary>
    public PANEL_STATE PanelState = PANEL_STATE.HIDING;

    public enum PANEL_TYPE
    {
        BAR = 0x1,
        MAIN = 0x2,
        EXTRA_BAR = 0x3,
    };

    public abstract Transform GetPanelTransform();
    public abstract PANEL_TYPE GetPanelType();

    public bool IsActive = false;

    /// <summary>
    /// Toggles the panel. The value -1 means use the default 0.5 seconds; any other value,
    /// including 0, is used as given.
    /// </summary>
    public void Activate(float forceLength = -1f)
    {
        switch (PanelState)
        {
            case PANEL_STATE.SHOWING:
                {
                    Hide(forceLength == -1f ? PANEL_HIDE_TIME : forceLength);        // Hide because it is already showing.
                }
                break;
            case PANEL_STATE.HIDING:
                {
                    Show(forceLength == -1f ? PANEL_SHOW_TIME : forceLength);        // Show because it is hidden.
				}
                break;
        }
    }

    public void Show(float length)
    {
        ShowPanel(GetPanelType(), GetPanelTransform(), length);
        OnShow();
    }

    public void Hide(float length, bool hideAd = true)
    {
        HidePanel(GetPanelType(), GetPanelTransform(), length);
        // Hiding a bar also hides the current main panel, using the same length.
        if (GetPanelType() == PANEL_TYPE.BAR && SceneMain.Instance.CurrentMainPanel != null)
        {
            SceneMain.Instance.CurrentMainPanel.Hide(length, true); 
        }
        if (GetPanelType() == PANEL_TYPE.MAIN)
        {
            // Show the board.
            SceneMain.Instance.TheBoard.Show();
        }
        OnHide();
    }

    public void ShowPanel(PANEL_TYPE panelType, Transform thePanel, float length)
    {
        Vector3 posHide = GetHidePosition(panelType);
        Vector3 posShow = GetShowPosition(panelType);

        NorvitiaPanel currentPanel = GetCurrentPanel(panelType);

        // Moves a parked panel to the hide position before it is made active, so it does not
        // appear at the parked position.
        if ((int)thePanel.localPosition.y == HIDDEN_Y)
        {
            thePanel.SetWithCurrentZ(posHide);
        }
        thePanel.gameObject.SetActive(true);

        if (currentPanel != null)
        {
            // Must run before SetCurrentPanel, because HidePanel clears the current slot; in the
            // reverse order this panel's registration would be wiped.
            currentPanel.Hide(length, false);
        }
        SetCurrentPanel(panelType, this);

        if (panelType == PANEL_TYPE.BAR
            || panelType == PANEL_TYPE.EXTRA_BAR)
        {
            // Keeps the panel's current z. TweenFinishedShowPanel runs when the eased tween ends.
            TweenXYZ.Add(thePanel.gameObject,
                length, new Vector3(posShow.x, posShow.y, thePanel.localPosition.z)
                ).EaseOutSine().Then(TweenFinishedShowPanel);
        }
        else
        {
            // The finish callback runs before the position is set, within the same call.
            TweenFinishedShowPanel();
            thePanel.localPosition = new Vector3(posShow.x, posShow.y, thePanel.localPosition.z);
        }

        // Set at once rather than at tween end, so an Activate during the tween reverses the
        // panel.
        PanelState = PANEL_STATE.SHOWING;
        IsActive = true;
    }
    public void HidePanel(PANEL_TYPE panelType, Transform thePanel, float length)
    {
        Vector3 posHide = GetHidePosition(panelType);
        // Clears the current slot for this kind before the hide starts.
        SetCurrentPanel(panelType, null);
        
        if (panelType == PANEL_TYPE.BAR
            || panelType == PANEL_TYPE.EXTRA_BAR)
        {

            TweenXYZ.Add(thePanel.gameObject,
                length, new Vector3(posHide.x, posHide.y, thePanel.localPosition.z)
                ).EaseOutSine().Then(TweenFinishedHidePanel);
        }
        else
        {
            TweenFinishedHidePanel();
            thePanel.localPosition = new Vector3(posHide.x, posHide.y, thePanel.localPosition.z);
        }

        PanelState = PANEL_STATE.HIDING;
    }

    public NorvitiaPanel GetCurrentPanel(PANEL_TYPE panelType)
    {
        NorvitiaPanel currentPanel = null;
        switch (panelType)
        {
            case PANEL_TYPE.MAIN:
                currentPanel = SceneMain.Instance.CurrentMainPanel;
                break;
            case PANEL_TYPE.BAR:
                currentPanel = SceneMain.Instance.CurrentBarPanel;
                break;
            case PANEL_TYPE.EXTRA_BAR:
                currentPanel = SceneMain.Instance.CurrentExtraBarPanel;
                break;
        }
        return currentPanel;
    }

    public void SetCurrentPanel(PANEL_TYPE panelType, NorvitiaPanel setPanel)
    {
        switch (panelType)
        {
            case PANEL_TYPE.MAIN:
                SceneMain.Instance.CurrentMainPanel = setPanel;
                break;
            case PANEL_TYPE.BAR:
                SceneMain.Instance.CurrentBarPanel = setPanel;
                break;
            case PANEL_TYPE.EXTRA_BAR:
                SceneMain.Instance.CurrentExtraBarPanel = setPanel;
                break;
        }
    }

    public Vector3 GetShowPosition(PANEL_TYPE panelType)
    {
        Vector3 posShow = Vector3.zero;
        switch (panelType)
        {
            case PANEL_TYPE.MAIN:
                posShow = SceneMain.POSITION_MAIN_PANEL_SHOW;
                break;
            case PANEL_TYPE.BAR:
                posShow = SceneMain.POSITION_BAR_PANEL_SHOW;
                break;
            case PANEL_TYPE.EXTRA_BAR:
                posShow = SceneMain.POSITION_EXTRA_BAR_PANEL_SHOW;
                break;
        }
        return posShow;
    }

    public Vector3 GetHidePosition(PANEL_TYPE panelType)
    {
        Vector3 posHide = Vector3.zero;
        switch (panelType)
        {
            case PANEL_TYPE.MAIN:
                posHide = SceneMain.POSITION_MAIN_PANEL_HIDE;
                break;
            case PANEL_TYPE.BAR:
                posHide = SceneMain.POSITION_BAR_PANEL_HIDE;
                break;
            case PANEL_TYPE.EXTRA_BAR:
                posHide = SceneMain.POSITION_EXTRA_BAR_PANEL_HIDE;
                break;
        }
        return posHide;
    }

    public void TweenFinishedShowPanel()
    {
        OnShowFinished();

        if (GetPanelType() == PANEL_TYPE.MAIN)
        {
            // Hide the board because it's showing a dialog.
            SceneMain.Instance.TheBoard.Hide();
        }
    }
    public void TweenFinishedHidePanel()
    {
        OnHideFinished();

        // Deactivates the object when the hide ends; for main panels this happens immediately in
        // HidePanel.
        GetPanelTransform().gameObject.SetActive(false);
        IsActive = false;
    }

    public virtual bool HasAds()
    {
        return true;
    }

    public virtual void OnShow()
    {
    }

    public virtual void OnHide()
    {
    }

    public virtual void OnShowFinished()
    {
    }

    public virtual void OnHideFinished()
    {
    }
}
