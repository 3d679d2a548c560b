using System.Collections.Generic;

/// <summary>
/// Shows story popups: the "*_POPUP" texts HudManager passes on the first time they are seen. Each
/// opens in turn in a PopupTextFmtPanel titled with the matching "*_TITLE" key. The popup pauses
/// the game, and with it these updates, so the next queued popup waits until it is closed.
/// </summary>
public class StoryManager
{
    /// <summary>
    /// Seconds held back after a reset and after each popup closes.
    /// </summary>
    private const float DELAY_TIME = 1.0f;

    private List<string> m_Queue = new List<string>();
    private bool m_Paused = false;
    private float m_Delay = DELAY_TIME;

    public void Reset()
    {
        m_Queue.Clear();
        m_Paused = false;
        m_Delay = DELAY_TIME;
    }

    public void Pause()
    {
        m_Paused = true;
    }

    public void Resume()
    {
        m_Paused = false;
    }

    public void Add(string text)
    {
        m_Queue.Add(text);
    }

    public void Update(float time)
    {
        if (m_Paused)
        {
            return;
        }

        m_Delay = (m_Delay > time) ? m_Delay - time : 0.0f;

        // Another popup or menu that paused the game goes first.
        if (m_Delay > 0.0f || m_Queue.Count == 0 || App.sGame.IsPaused)
        {
            return;
        }

        string text = m_Queue[0];
        m_Queue.RemoveAt(0);
        m_Delay = DELAY_TIME;

        PopupTextFmtPanel popup = new PopupTextFmtPanel();
        popup.Title = Title(text);
        popup.Content = text;
        popup.Create();
        popup.Show();
    }

    /// <summary>
    /// "X_POPUP" is titled "X_TITLE".
    /// </summary>
    protected virtual string Title(string text)
    {
        return text.Substring(0, text.Length - 6) + "_TITLE";
    }
}
