using KxTween;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Star counter panel. Globals.options.StarsCount is raised at once, while originalStarsCount is
/// the value on screen. The screen value catches up by one queued amount per pulse, and -1 means no
/// screen value is held.
/// </summary>
public class StarsBehaviour : MonoBehaviour
{
    // Labels
    public tk2dTextMesh LabelStars = null;

    // Audios
    public AudioSource StarAudioSource = null;

    // Tweening
    public KxTween.Tween tweenFadeIn = null;
    public KxTween.Tween tweenFadeOut = null;
    public KxTweenSequence tweenSequence = null;    
    public bool isShowing = false;    

    // Queued
    public List<int> ListQueuedPopups = new List<int>();

    // Current count
    public int originalStarsCount = -1;

    // Was called from show method
    public bool wasCalledFromShow = false;

    /// <summary>
    /// When setWasCalledFromShow is false, the panel hides itself once the queue drains. When it is
    /// true, the panel stays until Hide is called.
    /// </summary>
    public void Show(bool setWasCalledFromShow = true)
    {
        // Set was called from show
        wasCalledFromShow = setWasCalledFromShow;

        // Activate panel stars
        SceneMain.Instance.TransformPanelStars.gameObject.SetActive(true);

        // Hold current star count
        if (originalStarsCount == -1)
        {
            originalStarsCount = Globals.options.StarsCount;
        }

        // Only show the first time
        if (!isShowing)
        {
            // Is showing
            isShowing = true;

            // Make sure tween fade out has been destroyed
            if (tweenFadeOut != null)
            {
                tweenFadeOut.Stop();
                tweenFadeOut = null;
            }

            // Clear stars
            if (tweenFadeIn == null && tweenSequence == null && tweenFadeOut == null)
            {
                // Set text before tweening to avoid flickering shown zero
                SetTextStars();

                // Set self off screen
                SceneMain.Instance.TransformPanelStars.SetWithCurrentZ(SceneMain.POSITION_TOP_SMALL_PANEL_HIDE);

                // Tween on
                tweenFadeIn = KxTween.TweenXYZ.Add(SceneMain.Instance.TransformPanelStars.gameObject,
                                                            1.0f,
                                                            new Vector3(0.0f,
                                                                        0.0f,
                                                                        SceneMain.Instance.TransformPanelStars.localPosition.z)).EaseOutSine().Then(this.TweenCompleteFadeIn);
            }
        }
    }

    /// <summary>
    /// Ignored while the panel is sliding in or pulsing. After the slide-in or a pulse,
    /// TweenCompleteFadeIn or OnCompleteTweenSequence calls Hide again if the queue is empty.
    /// </summary>
    public void Hide()
    {
        // Reset bool
        wasCalledFromShow = false;

        // Only hide during the first time
        if (isShowing && tweenSequence == null && tweenFadeIn == null)
        {         
            // Remove original star count
            originalStarsCount = -1;

            // No more showing
            isShowing = false;

            // Tween off
            tweenFadeOut = KxTween.TweenXYZ.Add(SceneMain.Instance.TransformPanelStars.gameObject,
                                                        1.0f,
                                                        new Vector3(SceneMain.POSITION_TOP_SMALL_PANEL_HIDE.x,
                                                                    SceneMain.POSITION_TOP_SMALL_PANEL_HIDE.y,
                                                                    SceneMain.Instance.TransformPanelStars.localPosition.z)).EaseOutSine().Then(this.TweenCompleteFadeOut);
        }
    }

    /// <summary>
    /// Example: with StarsCount 10, AddStars(3) makes StarsCount 13 at once. The label keeps
    /// showing 10 until Update takes the 3 and shows 13.
    /// </summary>
    public void AddStars(int addStars)
    {
        // Hold original star count
        if (originalStarsCount == -1)
        {
            originalStarsCount = Globals.options.StarsCount;
        }

        // Increase star count
        Globals.options.StarsCount += addStars;

        // Store in list
        ListQueuedPopups.Add(addStars);

        // Show if not showing
        if (!isShowing)
        {
            Show(false);
        }
    }
    
    // Tween star count when changed
    void Update()
    {
        // Shows one queued amount per pulse. It waits until no slide or pulse tween is running.
        if (ListQueuedPopups.Count == 0)
        {
            return;
        }

        // No animations?
        if (tweenFadeIn != null || tweenFadeOut != null || tweenSequence != null)
        {
            return;
        }

        // Pop star
        int nextValue = ListQueuedPopups[0];

        // Add to current counter
        originalStarsCount += nextValue;

        // Set label stars
        SetTextStars();

        // Sound
        StarAudioSource.clip = SceneMain.Instance.TheSoundCore.SoundStar;
        SceneMain.Instance.TheSoundCore.PlaySound(StarAudioSource);

        // Start animating
        tweenSequence = new KxTweenSequence(LabelStars.gameObject, OnCompleteTweenSequence);
        // The label scales up to 1.2 over 0.5 s and back to 1 over 0.5 s, so each queued amount
        // takes one second.
        tweenSequence.Add(0.5f, KxTweenItem.KXTWEENITEM_TYPE.SCALE, Vector3.one * 1.2f, Color.white, 0.0f, KxTween.Sine.EaseInOut);
        tweenSequence.Add(0.5f, KxTweenItem.KXTWEENITEM_TYPE.SCALE, Vector3.one, Color.white, 0.0f, KxTween.Sine.EaseInOut);
        tweenSequence.Play();
    }
    
    // set text
    private void SetTextStars()
    {
        LabelStars.text = originalStarsCount.ToString();
        // maxChars is set to the text length so the mesh has room for every digit.
        LabelStars.maxChars = LabelStars.text.Length;
        LabelStars.Commit();
    }

    private void OnCompleteTweenSequence()
    {
        ListQueuedPopups.RemoveAt(0);
        tweenSequence = null;

        // Hide
        if (ListQueuedPopups.Count == 0 && !wasCalledFromShow)
        {
            Hide();
        }
    }

    public void TweenCompleteFadeIn()
    {
        tweenFadeIn = null;

        // Hide
        if (ListQueuedPopups.Count == 0 && !wasCalledFromShow)
        {
            Hide();
        }
    }

    public void TweenCompleteFadeOut()
    {
        // Get selected tile on board
        Tile currSelectedTile = SceneMain.Instance.TheBoard != null ? SceneMain.Instance.TheBoard.SelectedTile : null;

        tweenFadeOut = null;
        SceneMain.Instance.TransformPanelStars.gameObject.SetActive(false);

        // Progress, including the new star total, is saved once the panel has slid out.
        Globals.saveManager.Save(true, true);

        // Select tile
        if (currSelectedTile != null)
        {
            currSelectedTile.SetState(Tile.TILE_STATE.SELECTED);
            SceneMain.Instance.TheBoard.SelectedTile = currSelectedTile;
        }
    }
}
