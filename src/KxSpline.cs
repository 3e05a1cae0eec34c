using UnityEngine;
using KxTween;

/// <summary>
/// Moves the object's world position along a cubic Bezier through four points over the duration,
/// then calls onComplete and removes itself.
/// </summary>
public class KxSpline : MonoBehaviour
{
    public float Duration = 0f;
    public Vector3[] Points;
    public Easings Easing = Linear.EaseNone;
    public Callback OnComplete;

    float elapsed = 0f;
    bool finished = false;

    public static KxSpline Add(GameObject go, float duration, Vector3[] points, Easings easing, Callback onComplete)
    {
        KxSpline spline = go.AddComponent<KxSpline>();
        spline.Duration = duration;
        spline.Points = points;
        spline.Easing = easing;
        spline.OnComplete = onComplete;
        return spline;
    }

    /// <summary>
    /// Needs at least four Points. t of 0 gives Points[0] and 1 gives Points[3]; eased values
    /// outside 0..1 run past the curve's ends.
    /// </summary>
    public Vector3 GetPoint(float t)
    {
        float u = 1f - t;
        return Points[0] * (u * u * u)
            + Points[1] * (3f * u * u * t)
            + Points[2] * (3f * u * t * t)
            + Points[3] * (t * t * t);
    }

    void Update()
    {
        if (finished)
        {
            return;
        }

        elapsed += Time.deltaTime;

        // A zero Duration fails this test on the first frame, so the object jumps to the end
        // without dividing by zero.
        if (elapsed < Duration)
        {
            transform.position = GetPoint(Easing(elapsed / Duration));
            return;
        }

        transform.position = Points[3];
        finished = true;
        // Destroy waits until the frame ends, so the callback below still runs.
        Destroy(this);

        if (OnComplete != null)
        {
            OnComplete();
        }
    }
}
