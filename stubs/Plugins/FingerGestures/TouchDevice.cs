// Stands in for the touch screen and FingerGestures' recognizers, written for this project: one finger
// that the player or a test moves. Each gesture goes as a Unity message (OnFingerDown, OnFingerUp,
// OnLongPress, OnDrag) to every MonoBehaviour of the receivers, with the object under the finger as
// Selection (none where its collider is off or missing, as the hit test skips it). Receivers are the
// active objects that hold an enabled ScreenRaycaster or DragRecognizer.
// A frame runs after each step, so coroutines and tweens go on as under a real finger.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class TouchDevice
{
    /// <summary>Updated phases of a drag, one frame apart (the finger moves in equal steps).</summary>
    public static int dragUpdates = 10;
    /// <summary>Seconds the finger is held before a long press is recognised (LongPressRecognizer's default).</summary>
    public static float longPressDuration = 1f;
    static GameObject held;
    static bool down;

    /// <summary>The finger touches the object (lifting it first if it was still down) and stays down.</summary>
    public static void FingerDown(GameObject selection)
    {
        Release();
        Send("OnFingerDown", new FingerDownEvent { Selection = Hit(selection), Position = ScreenPosition(selection) });
        held = selection;
        down = true;
        EngineLoop.Step();
    }

    /// <summary>The finger leaves the screen over the object.</summary>
    public static void FingerUp(GameObject selection)
    {
        Up(selection);
        EngineLoop.Step();
    }

    /// <summary>A tap: down and up on the object.</summary>
    public static void Tap(GameObject selection)
    {
        FingerDown(selection);
        FingerUp(selection);
    }

    /// <summary>Touches the object and holds it until a long press is recognised; the finger stays down until Release or the next gesture.</summary>
    public static void LongPress(GameObject selection)
    {
        FingerDown(selection);
        EngineLoop.Run(longPressDuration);
        Send("OnLongPress", new LongPressGesture { Selection = Hit(selection), Position = ScreenPosition(selection), State = GestureRecognitionState.Ended });
        EngineLoop.Step();
    }

    /// <summary>Lifts the finger if it is still down (after FingerDown or LongPress) over what it held.</summary>
    public static void Release()
    {
        if (!down) return;
        GameObject selection = held;
        bool stillHere = selection != null && EngineLoop.objects.Contains(selection);
        down = false;
        held = null;
        if (stillHere) FingerUp(selection);
    }

    /// <summary>Drags the object onto the drop target (null: lets go where it started, over nothing).</summary>
    public static void Drag(GameObject dragged, GameObject dropTarget)
    {
        Vector2 start = ScreenPosition(dragged);
        Move(dragged, start, dropTarget ? ScreenPosition(dropTarget) : start, dropTarget);
    }

    /// <summary>A swipe: the finger starts on the area and moves by screenMove pixels, still over the area when it lets go.</summary>
    public static void Swipe(GameObject area, Vector2 screenMove)
    {
        Vector2 start = ScreenPosition(area);
        Move(area, start, new Vector2(start.x + screenMove.x, start.y + screenMove.y), area);
    }

    // Finger down, drag Started and Updated with the dragged object (the last update over the drop target), then finger up and drag Ended with the drop target.
    static void Move(GameObject dragged, Vector2 start, Vector2 end, GameObject dropTarget)
    {
        FingerDown(dragged);
        var gesture = new DragGesture { Selection = Hit(dragged), Position = start, State = GestureRecognitionState.Started, Phase = ContinuousGesturePhase.Started };
        Send("OnDrag", gesture);
        EngineLoop.Step();
        gesture.State = GestureRecognitionState.InProgress;
        gesture.Phase = ContinuousGesturePhase.Updated;
        for (int i = 1; i <= dragUpdates; i++)
        {
            float t = (float)i / dragUpdates;
            var position = new Vector2(start.x + (end.x - start.x) * t, start.y + (end.y - start.y) * t);
            gesture.DeltaMove = new Vector2(position.x - gesture.Position.x, position.y - gesture.Position.y);
            gesture.TotalMove = new Vector2(position.x - start.x, position.y - start.y);
            gesture.Position = position;
            if (i == dragUpdates && dropTarget) gesture.Selection = Hit(dropTarget);
            Send("OnDrag", gesture);
            EngineLoop.Step();
        }
        Up(dropTarget);
        gesture.Selection = Hit(dropTarget);
        gesture.DeltaMove = new Vector2(0, 0);
        gesture.State = GestureRecognitionState.Ended;
        gesture.Phase = ContinuousGesturePhase.Ended;
        Send("OnDrag", gesture);
        EngineLoop.Step();
    }

    static void Up(GameObject selection)
    {
        down = false;
        held = null;
        Send("OnFingerUp", new FingerUpEvent { Selection = Hit(selection), Position = ScreenPosition(selection) });
    }

    /// <summary>Active objects holding an enabled ScreenRaycaster or DragRecognizer: they get the gesture messages.</summary>
    public static IEnumerable<GameObject> Receivers
    {
        get
        {
            return EngineLoop.Objects.Where(go => go.activeInHierarchy &&
                go.components.Any(c => (c is ScreenRaycaster || c is DragRecognizer) && ((Behaviour)c).enabled)).ToList();
        }
    }

    /// <summary>The object as the hit test finds it: none where its collider is off or missing.</summary>
    static GameObject Hit(GameObject go)
    {
        return go && (go.GetComponent<BoxCollider>()?.enabled ?? false) ? go : null;
    }

    static void Send(string message, object argument)
    {
        foreach (GameObject receiver in Receivers)
            foreach (MonoBehaviour behaviour in receiver.components.OfType<MonoBehaviour>().ToList())
                EngineLoop.Send(behaviour, message, argument);
    }

    /// <summary>Where the object shows on the screen, in pixels: the inverse of the camera's ScreenToWorldPoint
    /// (the receivers' raycast camera, else the first camera in the scene); null is the screen's centre.</summary>
    public static Vector2 ScreenPosition(GameObject go)
    {
        if (!go) return new Vector2(Screen.width / 2f, Screen.height / 2f);
        Vector3 world = go.transform.position;
        Camera cam = FindCamera();
        if (!cam) return new Vector2(world.x, world.y);
        Vector3 origin = cam.ScreenToWorldPoint(new Vector3(0, 0, 0));
        Vector3 right = cam.ScreenToWorldPoint(new Vector3(1, 0, 0));
        Vector3 up = cam.ScreenToWorldPoint(new Vector3(0, 1, 0));
        return new Vector2((world.x - origin.x) / (right.x - origin.x), (world.y - origin.y) / (up.y - origin.y));
    }

    static Camera FindCamera()
    {
        foreach (GameObject receiver in Receivers)
            foreach (ScreenRaycaster raycaster in receiver.components.OfType<ScreenRaycaster>())
                if (raycaster.Cameras != null)
                    foreach (Camera cam in raycaster.Cameras)
                        if (cam) return cam;
        return EngineLoop.Objects.Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<Camera>()).FirstOrDefault();
    }
}
