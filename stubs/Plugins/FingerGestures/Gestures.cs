// Stands in for FingerGestures (touch input plug-in), written for this project: the gesture and finger
// event objects its recognizers hand to OnDrag / OnLongPress / OnFingerDown / OnFingerUp, the swipe
// direction maths, and the two components the scene objects carry (DragRecognizer, ScreenRaycaster).
// TouchDevice (TouchDevice.cs) plays the finger and fills these in.
using System;
using UnityEngine;

public enum GestureRecognitionState { Started, InProgress, Ended }

public enum ContinuousGesturePhase { None, Started, Updated, Ended }

public abstract class Gesture
{
    /// <summary>The object under the finger.</summary>
    public GameObject Selection { get; internal set; }
    /// <summary>Where the finger is, in screen pixels.</summary>
    public Vector2 Position { get; internal set; }
    public GestureRecognitionState State { get; internal set; }
}

public abstract class ContinuousGesture : Gesture
{
    public ContinuousGesturePhase Phase { get; internal set; }
}

public class DragGesture : ContinuousGesture
{
    /// <summary>Move since the previous update, in screen pixels.</summary>
    public Vector2 DeltaMove { get; internal set; }
    /// <summary>Move since the drag started, in screen pixels.</summary>
    public Vector2 TotalMove { get; internal set; }
}

public class LongPressGesture : Gesture { }

public abstract class FingerEvent
{
    public GameObject Selection { get; internal set; }
    public Vector2 Position { get; internal set; }
}

public class FingerDownEvent : FingerEvent { }

public class FingerUpEvent : FingerEvent { }

public static class FingerGestures
{
    public enum SwipeDirection { None, Right, UpperRightDiagonal, Up, UpperLeftDiagonal, Left, LowerLeftDiagonal, Down, LowerRightDiagonal }

    /// <summary>The 45-degree sector the direction points into (Right is -22.5..22.5 degrees, counter-clockwise on); None for no move.</summary>
    public static SwipeDirection GetSwipeDirection(Vector2 dir)
    {
        if (dir.x == 0 && dir.y == 0) return SwipeDirection.None;
        double angle = Math.Atan2(dir.y, dir.x) * 180 / Math.PI;
        int sector = (int)Math.Floor((angle + 360 + 22.5) / 45) % 8;
        return SwipeDirection.Right + sector;
    }
}

/// <summary>Marks an object that receives drags (and, as the device delivers them, the other gestures).</summary>
public class DragRecognizer : MonoBehaviour
{
    /// <summary>Kept for the game; the device recognises every drag it is told to make.</summary>
    public float MoveTolerance = 0.5f;
}

/// <summary>Marks an object that receives gestures; its cameras map the screen to the world.</summary>
public class ScreenRaycaster : MonoBehaviour
{
    public Camera[] Cameras;
}
