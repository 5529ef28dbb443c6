// Stand-in for the FingerGestures plug-in: recognizers (components) that read the fingers from
// Input each frame and raise OnGesture — a tap (a short touch that barely moves), a one-finger
// drag, a two-finger pinch. A gesture's Raycast holds what Physics.Raycast from Camera.main hits
// at its position. Written from the callers (ArManager_UGUI, FingerAction_Browse).
using UnityEngine;

public struct ScreenRaycastData
{
    public RaycastHit Hit3D;
    public GameObject GameObject => Hit3D.collider != null ? Hit3D.collider.gameObject : null;
}

public abstract class Gesture
{
    public Vector2 Position;
    public ScreenRaycastData Raycast;

    internal void Pick(Vector2 position)
    {
        Position = position;
        Camera cam = Camera.main;
        if (cam != null) Physics.Raycast(cam.ScreenPointToRay(position), out Raycast.Hit3D);
    }
}

public class TapGesture : Gesture { }
public class DragGesture : Gesture { public Vector2 DeltaMove; }
public class PinchGesture : Gesture { public float Delta; }

public abstract class GestureRecognizer : MonoBehaviour
{
    /// <summary>Pixels a finger may move and still tap; seconds a tap may last.</summary>
    public float MoveTolerance = 10, MaxDuration = 0.5f;
}

public abstract class GestureRecognizerTS<T> : GestureRecognizer where T : Gesture, new()
{
    public delegate void GestureEventHandler(T gesture);
    public event GestureEventHandler OnGesture;
    protected void Raise(T gesture) => OnGesture?.Invoke(gesture);
}

public class TapRecognizer : GestureRecognizerTS<TapGesture>
{
    Vector2 start;
    float startTime;
    bool candidate;

    void Update()
    {
        if (Input.touchCount == 0) return;
        Touch t = Input.GetTouch(0);
        if (t.phase == TouchPhase.Began) { start = t.position; startTime = Time.time; candidate = Input.touchCount == 1; }
        if (Input.touchCount > 1 || Vector2.Distance(t.position, start) > MoveTolerance) candidate = false;
        if (t.phase == TouchPhase.Ended && candidate && Time.time - startTime <= MaxDuration)
        {
            candidate = false;
            var g = new TapGesture();
            g.Pick(t.position);
            Raise(g);
        }
    }
}

public class DragRecognizer : GestureRecognizerTS<DragGesture>
{
    Vector2 start;
    bool dragging;

    void Update()
    {
        if (Input.touchCount != 1) { dragging = false; return; }
        Touch t = Input.GetTouch(0);
        if (t.phase == TouchPhase.Began) { start = t.position; dragging = false; return; }
        if (!dragging && Vector2.Distance(t.position, start) > MoveTolerance) dragging = true;
        if (dragging && t.deltaPosition.magnitude > 0)
        {
            var g = new DragGesture { DeltaMove = t.deltaPosition };
            g.Pick(t.position);
            Raise(g);
        }
    }
}

public class PinchRecognizer : GestureRecognizerTS<PinchGesture>
{
    void Update()
    {
        if (Input.touchCount != 2) return;
        Touch a = Input.GetTouch(0), b = Input.GetTouch(1);
        if (a.phase == TouchPhase.Began || b.phase == TouchPhase.Began) return;
        float now = Vector2.Distance(a.position, b.position);
        float before = Vector2.Distance(a.position - a.deltaPosition, b.position - b.deltaPosition);
        if (now == before) return;
        var g = new PinchGesture { Delta = now - before };
        g.Pick((a.position + b.position) * 0.5f);
        Raise(g);
    }
}
