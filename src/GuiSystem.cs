/*
 * Routes input to a stack of GUI panels and drives their updating and drawing. Panels later in the
 * list sit on top: Render draws from the first panel onward. Touches, taps and queued messages go
 * from the last active panel down and stop at the first that reports the message handled. Each
 * Update delivers queued messages, then the frame's tap, then updates active panels and removes
 * those flagged for removal. Create and Dispose attach and detach the touch observer.
 */
using System.Collections.Generic;
using Tuna;
using ZalsaLix;

public class GuiSystem
{
    public enum MessageType
    {
        ButtonDown,
        SliderValueChanged,
        ListSelectionChanged,
        TouchTap,
        TouchDown,
        TouchUp,
        TouchMove,
        TouchCancel,

        /// <summary>
        /// The names panels wait for a button press under: all are ButtonDown, whose value
        /// carries the pressed button's id.
        /// </summary>
        ComponentAction = ButtonDown, FocusReleased = ButtonDown, Button = ButtonDown,
        ButtonPressed = ButtonDown, Action = ButtonDown, KeyDown = ButtonDown
    };

    /// <summary>
    /// List order is stacking order: index 0 is the bottom panel.
    /// </summary>
    private List<GuiPanel> m_Panels = new List<GuiPanel>();
    private Queue<GuiMessage> m_Messages = new Queue<GuiMessage>();

    public void Create()
    {
        App.sInputManager.AddObserver(OnTouch);
    }

    public void Dispose()
    {
        // Panels are destroyed but stay in the list.
        for (int i = 0; i < m_Panels.Count; ++i)
        {
            m_Panels[i].Destroy();
        }
        App.sInputManager.RemoveObserver(OnTouch);
    }

    private bool OnTouch(InputManager.TouchState state, float x, float y)
    {
        float value = 0.0f;
        // A state that none of the branches match is sent as ButtonDown with value 0.
        MessageType id = MessageType.ButtonDown;
        // Both coordinates are moved by 0.5, so a touch at (0, 0) reaches panels at (0.5, 0.5);
        // taps in Update get the same shift.
        x += 0.5f;
        y += 0.5f;
        if (state == InputManager.TouchState.Down)
        {
            id = MessageType.TouchDown;
            value = 1.0f;
        }
        else if (state == InputManager.TouchState.Move)
        {
            id = MessageType.TouchMove;
            value = 1.0f;
        }
        else if (state == InputManager.TouchState.Up)
        {
            id = MessageType.TouchUp;
            value = 0.0f;
        }
        else if (state == InputManager.TouchState.Cancelled)
        {
            id = MessageType.TouchCancel;
            value = 0.0f;
        }
        // Top panel first; the first active panel that handles the touch ends the search and makes
        // this return true.
        for (int i = m_Panels.Count-1; i >= 0; --i)
        {
            if (m_Panels[i].IsActive()==true)
            {
                if (m_Panels[i].OnMessage(id, x, y, value) == true)
                    return true;
            }
        }
        return false;
    }

    public void Update(float elapsedTime)
    {
        // Queued messages come first, so messages posted since the last call, such as
        // ListSelectionChanged from a tap, arrive before this frame's input.
        DispatchMessages();

        float tap = App.sInputManager.GetActionValue(InputAction.ActionTypes.Tap);
        if (tap>0.0f)
        {
            float x = App.sInputManager.GetActionValue(InputAction.ActionTypes.TapX);
            float y = App.sInputManager.GetActionValue(InputAction.ActionTypes.TapY);
            x += 0.5f;
            y += 0.5f;
            for (int i = m_Panels.Count-1; i >= 0; --i)
            {
                if(m_Panels[i].IsActive()==false)
                    continue;
                if (m_Panels[i].OnMessage(MessageType.TouchTap, x, y, 1.0f)==true)
                    break;
            }
        }

        for (int i = 0; i < m_Panels.Count; ++i)
        {
            if(m_Panels[i].IsActive()==true)
                m_Panels[i].Update(elapsedTime);
        }

        // Runs backwards so that removing a panel does not shift the ones not yet checked.
        for (int i = m_Panels.Count-1; i >= 0; --i)
        {
            if (m_Panels[i].Remove == true)
                Remove(m_Panels[i]);
        }
    }
    
    public void Render()
    {
        for (int i = 0; i < m_Panels.Count; ++i)
        {
            if (m_Panels[i].IsActive() == false)
                continue;
            if (m_Panels[i].IsVisible() == false)
                continue;
            m_Panels[i].Render(null);
        }
    }

    public void Add(GuiPanel panel)
    {
        m_Panels.Add(panel);
    }

    public void Remove(GuiPanel panel)
    {
        m_Panels.Remove(panel);
    }

    public void DispatchMessages()
    {
        // The count is checked again on each pass, so messages posted during dispatching are
        // delivered in the same call.
        while (m_Messages.Count > 0)
        {
            GuiMessage msg = m_Messages.Dequeue();

            for (int i = m_Panels.Count-1; i >= 0; --i)
            {
                if(m_Panels[i].IsActive()==false)
                    continue;
                if (m_Panels[i].OnMessage(msg.m_Type, msg.m_X, msg.m_Y, msg.m_Value) == true)
                    break;
            }
        }
    }

    public void PostMessage(MessageType type, float x, float y, float value)
    {
        m_Messages.Enqueue(new GuiMessage(type, x, y, value));
    }

    private class GuiMessage
    {
        public MessageType m_Type;
        public float m_X;
        public float m_Y;
        public float m_Value;

        public GuiMessage(MessageType type, float x, float y, float value)
        {
            m_Type = type;
            m_X = x;
            m_Y = y;
            m_Value = value;
        }
    }
}
