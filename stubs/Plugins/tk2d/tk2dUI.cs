// Stands in for 2D Toolkit's UI (tk2d), written for this project: tk2dUIItem sends its click message to the
// components of its target as tk2d does with SendMessage (SimulateClick is the tap), tk2dUITextInput sends its
// change message when its Text is set (the device typing), and tk2dUIScrollableArea keeps the project's own
// scroll state (its modified tk2d exposes CalculateContentLength, canScroll and the velocities).
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class tk2dUIItem : MonoBehaviour
{
    public string SendMessageOnClickMethodName = "";
    public GameObject sendMessageTarget;

    /// <summary>A tap on the item: calls SendMessageOnClickMethodName on every component of sendMessageTarget.</summary>
    public void SimulateClick() { Dispatch(sendMessageTarget, SendMessageOnClickMethodName, this); }

    // Unity's SendMessage with RequireReceiver: the item passes itself; a missing receiver is logged.
    internal static void Dispatch(GameObject target, string method, object argument)
    {
        if (target == null || string.IsNullOrEmpty(method)) return;
        bool received = false;
        foreach (MonoBehaviour receiver in target.components.OfType<MonoBehaviour>().ToList())
            if (Handles(receiver.GetType(), method))
            {
                received = true;
                EngineLoop.Send(receiver, method, argument);
            }
        if (!received) Debug.Log("SendMessage " + method + " has no receiver!");
    }

    static bool Handles(Type type, string method)
    {
        for (; type != null; type = type.BaseType)
            if (type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .Any(m => m.Name == method && m.GetParameters().Length <= 1)) return true;
        return false;
    }
}

public class tk2dUITextInput : MonoBehaviour
{
    string text = "";
    public string SendMessageOnTextChangeMethodName = "";
    public GameObject SendMessageTarget;

    /// <summary>Setting it is typing: a changed text sends SendMessageOnTextChangeMethodName to SendMessageTarget.</summary>
    public string Text
    {
        get { return text; }
        set
        {
            if (text == value) return;
            text = value;
            tk2dUIItem.Dispatch(SendMessageTarget, SendMessageOnTextChangeMethodName, this);
        }
    }
}

public class tk2dUIScrollableArea : MonoBehaviour
{
    float value;
    public float swipeCurrVelocity;
    public float snapBackVelocity;
    public bool canScroll { get; set; } = true;
    public float VisibleAreaLength { get; set; }

    /// <summary>Scroll position from 0 (start) to 1 (end).</summary>
    public float Value
    {
        get { return value; }
        set { this.value = Mathf.Clamp(value, 0, 1); }
    }

    public void SetScrollPercentWithoutEvent(float percent) { Value = percent; }

    // Measures the content's art, which is not here: nothing to do.
    public void CalculateContentLength(float padding = 0) { }
}
