/// <summary>
/// Detects a tap, meaning one finger going down and up quickly while moving very little. Each
/// Update call adds the elapsed time, then walks the input manager's pending touches and follows
/// only the finger that started tracking, summing its path length across moves. A qualifying
/// release sets a trigger that stays set until GetGesture reads and clears it, while IsGesture only
/// checks it. The constructor calls Reset so the detector starts idle.
/// </summary>
public class TapGestureDetector
{
    const float MAX_DISTANCE_TRAVELLED = 0.02f; //These values are finger-length dependant, so feel free to change these
    const float MAX_TAP_DURATION = 0.5f;

    public TapGestureDetector()
    {
        Reset();
    }

    public void Reset()
    {
        m_Tracking = false;
        m_Trigger = false;

        m_FingerIndex = -1;

        m_Duration = 0.0f;
        m_DistanceTravelled = 0.0f;
    }

    public void Update(float time)
    {
        if (m_Tracking)
        {
            // Time is added before this frame's touches are processed, so a Down in this frame
            // starts at zero.
            m_Duration += time;
        }

        foreach (var input in App.sInputManager.TouchesPending)
        {
            // While idle, any finger may start tracking. Once tracking, other fingers are ignored,
            // so a second touch cannot end or restart the tap.
            bool trackInput = !m_Tracking || input.m_FingerIndex == m_FingerIndex;
            if (!trackInput)
                continue;

            switch (input.m_State)
            {
                case InputManager.TouchState.Down:
                    {
                        m_Duration = 0.0f;
                        m_DistanceTravelled = 0.0f;
                        m_Tracking = true;
                        m_FingerIndex = input.m_FingerIndex;

                        m_CurrentX = m_PreviousX = input.m_X;
                        m_CurrentY = m_PreviousY = input.m_Y;
                        break;
                    }

                case InputManager.TouchState.Up:
                    {
                        if (m_Tracking)
                        {
                            m_Tracking = false;
                            m_FingerIndex = -1;

                            m_CurrentX = input.m_X;
                            m_CurrentY = input.m_Y;

                            // Distance is total path length, not net displacement. Moves of 0.01
                            // then 0.015 sum to 0.025, so there is no tap even if the finger ends
                            // near its start.
                            if ((m_DistanceTravelled < MAX_DISTANCE_TRAVELLED) &&
                                (m_Duration < MAX_TAP_DURATION))
                            {
                                m_Trigger = true;
                            }
                        }
                    }
                    break;

                case InputManager.TouchState.Move:
                    {
                        if (m_Tracking)
                        {
                            m_CurrentX = input.m_X;
                            m_CurrentY = input.m_Y;

                            float dx = (m_CurrentX - m_PreviousX);
                            float dy = (m_CurrentY - m_PreviousY);

                            float dist = Tuna.TTMathf.Sqrt(dx * dx + dy * dy);

                            m_DistanceTravelled += Tuna.TTMathf.Abs(dist);
                        }
                    }
                    break;

                case InputManager.TouchState.Cancelled:
                    {
                        m_Tracking = false;
                        // Cancelling also drops a tap that was set but not yet read.
                        m_Trigger = false;
                        m_FingerIndex = -1;
                    }
                    break;
            }

            // The previous point advances only while tracking, so each move adds just the step
            // since the last handled event.
            if (m_Tracking)
            {
                m_PreviousX = m_CurrentX;
                m_PreviousY = m_CurrentY;
            }
        }

    }

    public bool GetGesture(out float x, out float y)
    {
        if (m_Trigger)
        {
            x = m_CurrentX;
            y = m_CurrentY;
            // Clearing here reports each tap only once.
            m_Trigger = false;
            return true;
        }
        else
        {
            x = 0.0f;
            y = 0.0f;
            return false;
        }
    }

    public bool IsGesture
    {
        get { return m_Trigger; }
    }

    bool m_Tracking;
    bool m_Trigger;

    int m_FingerIndex;

    float m_Duration;
    float m_DistanceTravelled;

    float m_CurrentX;
    float m_CurrentY;

    float m_PreviousX;
    float m_PreviousY;

}
