using UnityEngine;

/// <summary>
/// Turns the finger gestures into Browse's calls: a one-finger drag turns the animal (across) and
/// tilts the camera (up and down), a two-finger pinch moves the camera by the change of the
/// fingers' distance, a tap plays the animal's action.
/// </summary>
[RequireComponent(typeof(TapRecognizer))]
[RequireComponent(typeof(DragRecognizer))]
[RequireComponent(typeof(PinchRecognizer))]
public class FingerAction_Browse : MonoBehaviour
{
    Browse browse;

    void Start()
    {
        browse = GetComponent<Browse>();
        GetComponent<TapRecognizer>().OnGesture += OnTap;
        GetComponent<DragRecognizer>().OnGesture += OnDrag;
        GetComponent<PinchRecognizer>().OnGesture += OnPinch;
    }

    void OnTap(TapGesture gesture)
    {
        browse.OnTap();
    }

    void OnDrag(DragGesture gesture)
    {
        browse.Rot(gesture.DeltaMove.x, gesture.DeltaMove.y);
    }

    void OnPinch(PinchGesture gesture)
    {
        browse.Zoom(gesture.Delta);
    }
}
