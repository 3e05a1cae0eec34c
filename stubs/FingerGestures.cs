// Stand-in for the FingerGestures asset: the gesture objects SceneMain and Board receive. Nothing
// recognises gestures here; the host builds them and sends them as OnDrag/OnPinch messages.
using UnityEngine;

public enum GestureRecognitionState
{
    Ready,
    Started,
    InProgress,
    Failed,
    Ended,
}

public class Gesture
{
    public GestureRecognitionState State { get; set; }
    /// <summary>Screen position in pixels.</summary>
    public Vector2 Position { get; set; }
}

public class TapGesture : Gesture
{
}

public class DragGesture : Gesture
{
    /// <summary>Movement since the last frame, in pixels.</summary>
    public Vector2 DeltaMove { get; set; }
}

public class PinchGesture : Gesture
{
    /// <summary>Change of the finger gap since the last frame, in pixels.</summary>
    public float Delta { get; set; }
}

public class DragRecognizer : MonoBehaviour
{
}
