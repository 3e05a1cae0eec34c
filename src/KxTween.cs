using UnityEngine;

namespace KxTween
{
    public delegate void Callback();

    /// <summary>
    /// Maps linear progress 0..1 to eased progress; not clamped, so Back overshoots.
    /// </summary>
    public delegate float Easings(float t);

    public static class Linear
    {
        public static float EaseNone(float t)
        {
            return t;
        }
    }

    public static class Sine
    {
        public static float EaseOut(float t)
        {
            return Mathf.Sin(t * Mathf.PI * 0.5f);
        }

        public static float EaseInOut(float t)
        {
            // t of 0, 0.5 and 1 give 0, 0.5 and 1.
            return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
        }

        public static T EaseOutSine<T>(this T tw) where T : Tween
        {
            tw.Easing = EaseOut;
            return tw;
        }

        public static T EaseInOutSine<T>(this T tw) where T : Tween
        {
            tw.Easing = EaseInOut;
            return tw;
        }
    }

    public static class Quadratic
    {
        public static float EaseIn(float t)
        {
            return t * t;
        }

        public static T EaseInQuad<T>(this T tw) where T : Tween
        {
            tw.Easing = EaseIn;
            return tw;
        }
    }

    public static class Quintic
    {
        public static float EaseIn(float t)
        {
            return t * t * t * t * t;
        }

        public static float EaseOut(float t)
        {
            // Shifting t by one mirrors EaseIn, so progress comes early: t of 0.5 gives 1 -
            // 0.03125 = 0.96875.
            t = t - 1f;
            return t * t * t * t * t + 1f;
        }
    }

    public static class Back
    {
        const float OVERSHOOT = 1.70158f;

        public static float EaseIn(float t)
        {
            // Starts at 0 and ends at 1 but first dips below 0: t of 0.5 gives 0.25 * (1.351 -
            // 1.702), about -0.088.
            return t * t * ((OVERSHOOT + 1f) * t - OVERSHOOT);
        }

        public static float EaseOut(float t)
        {
            t = t - 1f;
            // Rises past 1 before settling back to exactly 1 at t of 1.
            return t * t * ((OVERSHOOT + 1f) * t + OVERSHOOT) + 1f;
        }
    }

    public static class FluentSyntax
    {
        public static T Delay<T>(this T tw, float delay) where T : Tween
        {
            tw.DelayTime = delay;
            return tw;
        }

        public static T Then<T>(this T tw, Callback onComplete) where T : Tween
        {
            tw.OnComplete = onComplete;
            return tw;
        }
    }

    /// <summary>
    /// One running tween, a component on the object it moves. It reads its start value once its
    /// delay has passed, and on the last frame sets the end value, calls Then and removes itself.
    /// A new tween of the same kind on the same object stops the older one, so the last one added
    /// decides where the object ends (a panel shown, hidden and shown again ends shown).
    /// </summary>
    public abstract class Tween : MonoBehaviour
    {
        public Easings Easing = Linear.EaseNone;
        public float Duration = 0f;
        public float DelayTime = 0f;
        public Callback OnComplete;

        float elapsed = 0f;
        bool started = false;
        bool removed = false;

        protected static T Add<T>(GameObject go, float duration) where T : Tween, new()
        {
            // Only tweens of the same type are stopped, so a position tween leaves a scale tween
            // on the object running.
            foreach (T old in go.GetComponents<T>())
            {
                old.Stop();
            }

            T tw = go.AddComponent<T>();
            tw.Duration = duration;
            return tw;
        }

        protected abstract void ReadStart();
        protected abstract void Apply(float progress);
        protected abstract void ApplyEnd();

        public Tween Then(Callback onComplete)
        {
            OnComplete = onComplete;
            return this;
        }

        /// <summary>
        /// Removes the tween without calling Then; does nothing on a tween already removed.
        /// </summary>
        public void Stop()
        {
            if (removed)
            {
                return;
            }
            // Set before Destroy, so a second Stop or Skip in the same frame, while the component
            // still exists, does nothing.
            removed = true;

            // Unity's null check is true for an already destroyed component, so Destroy is not
            // called on it again.
            if (this != null)
            {
                Destroy(this);
            }
        }

        /// <summary>
        /// Jumps to the end value and removes the tween without calling Then.
        /// </summary>
        public void Skip()
        {
            if (removed)
            {
                return;
            }
            // Works even before the delay has passed, because it writes only the target and never
            // the start value.
            ApplyEnd();
            Stop();
        }

        void Update()
        {
            if (removed)
            {
                return;
            }

            elapsed += Time.deltaTime;

            if (!started)
            {
                if (elapsed < DelayTime)
                {
                    return;
                }
                // Time past the delay counts toward progress, so a long frame loses nothing.
                elapsed -= DelayTime;
                started = true;
                // The start is read when the delay ends, not when the tween is added, so it picks
                // up changes made during the delay.
                ReadStart();
            }

            // A zero Duration skips this and finishes on the frame the delay ends, without
            // dividing by zero.
            if (elapsed < Duration)
            {
                Apply(Easing(elapsed / Duration));
                return;
            }

            // Writes the exact target, since the last eased frame stops short of it.
            ApplyEnd();
            // Marked removed before the callback, so a Then that stops this tween or adds one of
            // the same type leaves it alone.
            removed = true;
            Destroy(this);

            if (OnComplete != null)
            {
                OnComplete();
            }
        }
    }

    public class TweenXYZ : Tween
    {
        Vector3 from;
        Vector3 to;

        public static TweenXYZ Add(GameObject go, float duration, Vector3 localPosition)
        {
            TweenXYZ tw = Add<TweenXYZ>(go, duration);
            tw.to = localPosition;
            return tw;
        }

        protected override void ReadStart()
        {
            from = transform.localPosition;
        }

        protected override void Apply(float progress)
        {
            // Unclamped so Back easing can carry the object past the target.
            transform.localPosition = Vector3.LerpUnclamped(from, to, progress);
        }

        protected override void ApplyEnd()
        {
            transform.localPosition = to;
        }
    }

    public class TweenSXYZ : Tween
    {
        Vector3 from;
        Vector3 to;

        public static TweenSXYZ Add(GameObject go, float duration, Vector3 localScale)
        {
            TweenSXYZ tw = Add<TweenSXYZ>(go, duration);
            tw.to = localScale;
            return tw;
        }

        public static TweenSXYZ Add(GameObject go, float duration, float scale)
        {
            return Add(go, duration, new Vector3(scale, scale, scale));
        }

        protected override void ReadStart()
        {
            from = transform.localScale;
        }

        protected override void Apply(float progress)
        {
            transform.localScale = Vector3.LerpUnclamped(from, to, progress);
        }

        protected override void ApplyEnd()
        {
            transform.localScale = to;
        }
    }

    /// <summary>
    /// Turns each euler angle straight from its read-back value (0..360) to the target, so a
    /// target of 360 after -15 turns forward by 15 degrees.
    /// </summary>
    public class TweenRXYZ : Tween
    {
        Vector3 from;
        Vector3 to;

        public static TweenRXYZ Add(GameObject go, float duration, Vector3 localEulerAngles)
        {
            TweenRXYZ tw = Add<TweenRXYZ>(go, duration);
            tw.to = localEulerAngles;
            return tw;
        }

        protected override void ReadStart()
        {
            // Unity reads these back in 0..360, so an angle set to -15 comes back as 345.
            from = transform.localEulerAngles;
        }

        protected override void Apply(float progress)
        {
            transform.localEulerAngles = Vector3.LerpUnclamped(from, to, progress);
        }

        protected override void ApplyEnd()
        {
            transform.localEulerAngles = to;
        }
    }

    /// <summary>
    /// Colour and alpha of the tk2d sprite on the object.
    /// </summary>
    public class TweenTKSpriteCA : Tween
    {
        Color from;
        Color to;

        public static TweenTKSpriteCA Add(GameObject go, float duration, Color color)
        {
            TweenTKSpriteCA tw = Add<TweenTKSpriteCA>(go, duration);
            tw.to = color;
            return tw;
        }

        protected override void ReadStart()
        {
            // The object must carry a tk2dBaseSprite. It is looked up again on every frame.
            from = GetComponent<tk2dBaseSprite>().color;
        }

        protected override void Apply(float progress)
        {
            GetComponent<tk2dBaseSprite>().color = Color.LerpUnclamped(from, to, progress);
        }

        protected override void ApplyEnd()
        {
            GetComponent<tk2dBaseSprite>().color = to;
        }
    }

    /// <summary>
    /// Colour and alpha of the tk2d text mesh on the object.
    /// </summary>
    public class TweenTKTextCA : Tween
    {
        Color from;
        Color to;

        public static TweenTKTextCA Add(GameObject go, float duration, Color color)
        {
            TweenTKTextCA tw = Add<TweenTKTextCA>(go, duration);
            tw.to = color;
            return tw;
        }

        protected override void ReadStart()
        {
            from = GetComponent<tk2dTextMesh>().color;
        }

        protected override void Apply(float progress)
        {
            SetColor(Color.LerpUnclamped(from, to, progress));
        }

        protected override void ApplyEnd()
        {
            SetColor(to);
        }

        void SetColor(Color color)
        {
            tk2dTextMesh text = GetComponent<tk2dTextMesh>();
            text.color = color;
            // Commit rebuilds the mesh so the new colour shows.
            text.Commit();
        }
    }
}
