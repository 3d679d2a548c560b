using System;
using System.Collections.Generic;
using Sce.PlayStation.Core.Input;

/// <summary>
/// Turns the frame's host touches into touch messages for the observers, the list of pending
/// touches, and action values: thrust from a held touch and taps from a TapGestureDetector.
/// Coordinates stay as the host gives them, centred on 0 (-0.5 to 0.5 across the screen).
/// </summary>
public class InputManager
{
    /// <summary>
    /// Press and Pressed are other names for Down, the initial press of a touch.
    /// </summary>
    public enum TouchState
    {
        Down,
        Move,
        Up,
        Cancelled,
        Press = Down,
        Pressed = Down,
    }

    public class TouchInput
    {
        /// <summary>
        /// The touch states under the names TouchInput callers use; they are TouchState values, so
        /// m_State compares with both.
        /// </summary>
        public static class InputState
        {
            public const TouchState Began = TouchState.Down;
        }

        public TouchState m_State;
        public float m_X;
        public float m_Y;
        public int m_FingerIndex;

        public TouchInput(TouchState state, float x, float y, int fingerIndex)
        {
            m_State = state;
            m_X = x;
            m_Y = y;
            m_FingerIndex = fingerIndex;
        }
    }

    private List<Delegate_InputManagerObserver> m_Observers = new List<Delegate_InputManagerObserver>();
    private List<TouchInput> m_TouchesPending = new List<TouchInput>();
    private TapGestureDetector m_TapDetector = new TapGestureDetector();
    private float[] m_Values = new float[Enum.GetValues(typeof(InputAction.ActionTypes)).Length];
    // The finger that steers the ship, -1 when none.
    private int m_ThrustFinger = -1;

    /// <summary>
    /// This frame's touches in the order the host reported them; emptied by UpdatePost.
    /// </summary>
    public List<TouchInput> TouchesPending
    {
        get { return m_TouchesPending; }
    }

    /// <summary>
    /// Observers are asked in the order they were added; one that returns true consumes the touch
    /// and the later ones do not see it.
    /// </summary>
    public void AddObserver(Delegate_InputManagerObserver observer)
    {
        m_Observers.Add(observer);
    }

    public void RemoveObserver(Delegate_InputManagerObserver observer)
    {
        m_Observers.Remove(observer);
    }

    public float GetActionValue(InputAction.ActionTypes action)
    {
        return m_Values[(int)action];
    }

    public void SetActionValue(InputAction.ActionTypes action, float value)
    {
        m_Values[(int)action] = value;
    }

    public void Update(float dt)
    {
        foreach (TouchData data in App.sTouchDataList)
        {
            TouchState state;
            switch (data.Status)
            {
                case TouchStatus.Down: state = TouchState.Down; break;
                case TouchStatus.Move: state = TouchState.Move; break;
                case TouchStatus.Up: state = TouchState.Up; break;
                case TouchStatus.Canceled: state = TouchState.Cancelled; break;
                default: continue;
            }

            TouchInput input = new TouchInput(state, data.X, data.Y, data.ID);
            m_TouchesPending.Add(input);
            Dispatch(input);
        }

        // The detector reads TouchesPending, so it runs once the frame's touches are in.
        m_TapDetector.Update(dt);
        float x, y;
        if (m_TapDetector.GetGesture(out x, out y))
        {
            SetActionValue(InputAction.ActionTypes.Tap, 1.0f);
            SetActionValue(InputAction.ActionTypes.TapX, x);
            SetActionValue(InputAction.ActionTypes.TapY, y);
        }
    }

    /// <summary>
    /// Clears what lasts one frame: the pending touches and the tap.
    /// </summary>
    public void UpdatePost()
    {
        m_TouchesPending.Clear();
        SetActionValue(InputAction.ActionTypes.Tap, 0.0f);
        SetActionValue(InputAction.ActionTypes.TapX, 0.0f);
        SetActionValue(InputAction.ActionTypes.TapY, 0.0f);
    }

    /// <summary>
    /// The first finger down while no thrust is held steers: Thrust is 1 and the target follows it
    /// until it lifts. A finger pressed meanwhile sets Thrust2 until it lifts. The values are set
    /// before the observers run, so an observer may still clear them (HudManager does while
    /// paused); a press an observer consumes belongs to the interface and leaves them as they were.
    /// </summary>
    private void Dispatch(TouchInput input)
    {
        float[] before = null;
        int beforeFinger = m_ThrustFinger;
        bool released = input.m_State == TouchState.Up || input.m_State == TouchState.Cancelled;

        if (input.m_State == TouchState.Down)
        {
            before = (float[])m_Values.Clone();
            if (GetActionValue(InputAction.ActionTypes.Thrust) > 0.0f)
            {
                SetActionValue(InputAction.ActionTypes.Thrust2, 1.0f);
            }
            else
            {
                m_ThrustFinger = input.m_FingerIndex;
                SetActionValue(InputAction.ActionTypes.Thrust, 1.0f);
            }
        }

        if (input.m_FingerIndex == m_ThrustFinger)
        {
            SetActionValue(InputAction.ActionTypes.ThrustTargetX, input.m_X);
            SetActionValue(InputAction.ActionTypes.ThrustTargetY, input.m_Y);
            if (released)
            {
                SetActionValue(InputAction.ActionTypes.Thrust, 0.0f);
                m_ThrustFinger = -1;
            }
        }
        else if (released)
        {
            SetActionValue(InputAction.ActionTypes.Thrust2, 0.0f);
        }

        for (int i = 0; i < m_Observers.Count; ++i)
        {
            if (m_Observers[i](input.m_State, input.m_X, input.m_Y))
            {
                if (before != null)
                {
                    m_Values = before;
                    m_ThrustFinger = beforeFinger;
                }
                return;
            }
        }
    }
}
