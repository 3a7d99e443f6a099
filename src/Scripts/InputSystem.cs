using System;
using UnityEngine;

/// <summary>
/// The game's touch input: a behaviour on a kept object reads UnityEngine.Input every frame and raises the gestures
/// (tap, hold, drag, pinch, twist, the end of a touch). The object is made when the input system is first used (an
/// event subscribed, or a call) and made again if it was destroyed.
/// </summary>
public static class InputSystem
{
    public delegate void BackButtonPressedHandler();

    /// <summary>Longest a touch may last and still be a tap; held still this long, it is a hold.</summary>
    private const float HOLD_TIME = 0.5f;

    /// <summary>How far (pixels) a finger moves from where it began before the touch is a drag.</summary>
    private const float DRAG_THRESHOLD = 10.0f;

    private static BackButtonPressedHandler backButtonPressed;
    private static Action<Vector2> screenInput;
    private static Action<Vector2> tap;
    private static Action<Vector2> hold;
    private static Action<Vector2, Vector2> drag;
    private static Action<float> pinch;
    private static Action<float> twist;
    private static Action singleTouchEnded;
    private static Action multiTouchEnded;
    private static Action uiSingleTouchEnded;

    /// <summary>The back button (Android) was pressed.</summary>
    public static event BackButtonPressedHandler onBackButtonPressed { add { Keep(); backButtonPressed += value; } remove { backButtonPressed -= value; } }

    /// <summary>A finger touched the screen, at this screen position.</summary>
    public static event Action<Vector2> onScreenInput { add { Keep(); screenInput += value; } remove { screenInput -= value; } }

    /// <summary>A short touch ended where it began, at this screen position.</summary>
    public static event Action<Vector2> onTap { add { Keep(); tap += value; } remove { tap -= value; } }

    /// <summary>A finger was held still, at this screen position.</summary>
    public static event Action<Vector2> onHold { add { Keep(); hold += value; } remove { hold -= value; } }

    /// <summary>A finger moved: the previous and the current screen position.</summary>
    public static event Action<Vector2, Vector2> onDrag { add { Keep(); drag += value; } remove { drag -= value; } }

    /// <summary>Two fingers moved apart (positive) or together (negative): the change of their distance over the screen height.</summary>
    public static event Action<float> onPinch { add { Keep(); pinch += value; } remove { pinch -= value; } }

    /// <summary>Two fingers turned around each other: the change of angle, in degrees.</summary>
    public static event Action<float> onTwist { add { Keep(); twist += value; } remove { twist -= value; } }

    /// <summary>The last finger of a touch on the park left the screen.</summary>
    public static event Action onSingleTouchEnded { add { Keep(); singleTouchEnded += value; } remove { singleTouchEnded -= value; } }

    /// <summary>A two-finger gesture ended.</summary>
    public static event Action onMultiTouchEnded { add { Keep(); multiTouchEnded += value; } remove { multiTouchEnded -= value; } }

    /// <summary>The last finger of a touch that began on the UI left the screen.</summary>
    public static event Action onUiSingleTouchEnded { add { Keep(); uiSingleTouchEnded += value; } remove { uiSingleTouchEnded -= value; } }

    private static Reader reader;

    // The touch in progress: whether it began on the UI, became a drag or a hold, had two fingers at some time, and
    // whether two fingers are down now.
    private static bool touching;
    private static bool startedOnUI;
    private static bool dragging;
    private static bool held;
    private static bool hadTwoFingers;
    private static bool twoFingers;
    private static Vector2 startPosition;
    private static Vector2 lastPosition;
    private static float startTime;
    private static float lastDistance;
    private static float lastAngle;

    /// <summary>Every event is dispatched again: a touch in progress no longer counts as begun on the UI.</summary>
    public static void EnableAllDispatch()
    {
        Keep();
        startedOnUI = false;
    }

    /// <summary>
    /// Makes the touch in progress count as begun on the UI or not, from this screen position: a finger that dragged
    /// something out of a menu goes on as a touch on the park.
    /// </summary>
    public static void ForceInputStartedOnUI(bool onUI, Vector2 position)
    {
        Keep();
        startedOnUI = onUI;
        startPosition = position;
        lastPosition = position;
        startTime = Time.unscaledTime;
        dragging = false;
        held = false;
    }

    /// <summary>
    /// Unity's == reports a destroyed component as null, so a destroyed object is made again here.
    /// Touch flags are cleared because a destroyed reader may have left a touch half read.
    /// </summary>
    private static void Keep()
    {
        if (reader == null)
        {
            GameObject go = new GameObject("InputSystem");
            // Kept across scene loads, so subscribers survive a scene change.
            UnityEngine.Object.DontDestroyOnLoad(go);
            reader = go.AddComponent<Reader>();
            touching = false;
            twoFingers = false;
            startedOnUI = false;
        }
    }

    private static void ReadInput()
    {
        // Checked before the touch count, so the back button also works in frames with two or more
        // fingers.
        if (Input.GetKeyDown(KeyCode.Escape) && backButtonPressed != null)
        {
            backButtonPressed();
        }
        int count = Input.touchCount;
        // Only the first two fingers are read. The return skips one-finger handling while two are
        // down.
        if (count >= 2)
        {
            TwoFingers(Input.GetTouch(0), Input.GetTouch(1));
            return;
        }
        if (twoFingers)
        {
            twoFingers = false;
            if (!startedOnUI && multiTouchEnded != null)
            {
                multiTouchEnded();
            }
            // The finger left after a two-finger gesture becomes the drag origin, so the next drag
            // does not start from the other finger's old spot.
            if (count == 1)
            {
                lastPosition = Input.GetTouch(0).position;
            }
        }
        if (count == 1)
        {
            OneFinger(Input.GetTouch(0));
        }
        else if (touching)
        {
            EndTouch(lastPosition, false);
        }
    }

    private static void OneFinger(Touch touch)
    {
        Vector2 position = touch.position;
        // A finger already down when first seen (!touching) begins a touch as if it had just
        // landed.
        if (touch.phase == TouchPhase.Began || !touching)
        {
            BeginTouch(position);
        }
        else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
        {
            Move(position);
            EndTouch(position, touch.phase == TouchPhase.Ended);
        }
        else
        {
            Move(position);
            // A hold fires at most once per touch, and never after a drag or a second finger, even
            // if the finger later stays still.
            if (!dragging && !held && !hadTwoFingers && Time.unscaledTime - startTime >= HOLD_TIME)
            {
                held = true;
                if (!startedOnUI && hold != null)
                {
                    hold(position);
                }
            }
        }
    }

    private static void BeginTouch(Vector2 position)
    {
        touching = true;
        dragging = false;
        held = false;
        hadTwoFingers = false;
        startPosition = position;
        lastPosition = position;
        startTime = Time.unscaledTime;
        if (!startedOnUI && screenInput != null)
        {
            screenInput(position);
        }
    }

    private static void Move(Vector2 position)
    {
        // Distance is measured from the start, not the last frame, so slow creeping still becomes
        // a drag. Once set, dragging lasts until the touch ends or a second finger lands.
        if (!dragging && Vector2.Distance(position, startPosition) > DRAG_THRESHOLD)
        {
            dragging = true;
        }
        // Drags of zero length are not raised.
        if (dragging && position != lastPosition)
        {
            Vector2 previous = lastPosition;
            lastPosition = position;
            if (!startedOnUI && drag != null)
            {
                drag(previous, position);
            }
        }
    }

    private static void EndTouch(Vector2 position, bool liftedHere)
    {
        // Both are read before the flags below are reset.
        bool onUI = startedOnUI;
        bool isTap = liftedHere && !dragging && !held && !hadTwoFingers && Time.unscaledTime - startTime < HOLD_TIME;
        touching = false;
        dragging = false;
        held = false;
        hadTwoFingers = false;
        startedOnUI = false;
        // A touch begun on the UI raises only onUiSingleTouchEnded, never a tap.
        if (onUI)
        {
            if (uiSingleTouchEnded != null)
            {
                uiSingleTouchEnded();
            }
            return;
        }
        if (isTap && tap != null)
        {
            tap(position);
        }
        if (singleTouchEnded != null)
        {
            singleTouchEnded();
        }
    }

    private static void TwoFingers(Touch first, Touch second)
    {
        Vector2 between = second.position - first.position;
        float distance = between.magnitude;
        float angle = Mathf.Atan2(between.y, between.x) * Mathf.Rad2Deg;
        // A new second finger only sets the baselines, so its jump into place gives no pinch or
        // twist.
        if (!twoFingers || first.phase == TouchPhase.Began || second.phase == TouchPhase.Began)
        {
            if (!touching)
            {
                // Both fingers landed in one frame: the touch begins at the first, and
                // hadTwoFingers then blocks the tap and hold.
                BeginTouch(first.position);
            }
            twoFingers = true;
            hadTwoFingers = true;
            dragging = false;
            lastDistance = distance;
            lastAngle = angle;
            return;
        }
        // For example, a distance from 300 to 330 pixels on a 1080-pixel screen gives 30 / 1080 ≈
        // 0.028.
        float pinchRatio = (distance - lastDistance) / Screen.height;
        // This wraps across ±180: an angle from 170 to -170 is a change of 20, not -340.
        float angleChange = Mathf.DeltaAngle(lastAngle, angle);
        lastDistance = distance;
        lastAngle = angle;
        // The baselines are still updated, so no jump is raised if UI blocking is lifted
        // mid-gesture.
        if (startedOnUI)
        {
            return;
        }
        if (pinchRatio != 0.0f && pinch != null)
        {
            pinch(pinchRatio);
        }
        if (angleChange != 0.0f && twist != null)
        {
            twist(angleChange);
        }
    }

    /// <summary>Reads the engine's input every frame, on the kept object.</summary>
    private class Reader : MonoBehaviour
    {
        private void Update()
        {
            ReadInput();
        }
    }
}
