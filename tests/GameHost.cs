using System;
using System.Collections.Generic;
using System.Threading;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the real program (AppMain.Main) once per test run on its own thread. Tests act at the
/// frame's hand-over point, SystemEvents.CheckEvents, on the game thread.
/// </summary>
public static class GameHost
{
    private class Waiter
    {
        public Func<bool> mCondition;
        public long mLastFrame;
        public bool mMet;
        public Exception mError;
        public ManualResetEventSlim mDone = new ManualResetEventSlim();
    }

    private static readonly object sLock = new object();
    private static readonly List<Waiter> sWaiters = new List<Waiter>();
    private static long sFrame;
    private static Exception sCrash;

    static GameHost()
    {
        SystemEvents.FrameHook = OnFrame;
        Thread thread = new Thread(() =>
        {
            try { AppMain.Main(new string[0]); }
            catch (Exception e) { sCrash = e; }
        }, 64 * 1024 * 1024);
        thread.IsBackground = true;
        thread.Start();
    }

    private static void OnFrame()
    {
        lock (sLock)
        {
            sFrame++;
            for (int i = sWaiters.Count - 1; i >= 0; i--)
            {
                Waiter w = sWaiters[i];
                try { w.mMet = w.mCondition(); }
                catch (Exception e) { w.mError = e; }
                if (w.mMet || w.mError != null || sFrame >= w.mLastFrame)
                {
                    sWaiters.RemoveAt(i);
                    w.mDone.Set();
                }
            }
        }
    }

    /// <summary>
    /// Checks the condition on the game thread once a frame; false when it is not met within
    /// maxFrames.
    /// </summary>
    public static bool Until(Func<bool> condition, int maxFrames = 900)
    {
        Waiter w = new Waiter { mCondition = condition };
        lock (sLock)
        {
            w.mLastFrame = sFrame + maxFrames;
            sWaiters.Add(w);
        }
        while (!w.mDone.Wait(1000))
        {
            if (sCrash != null) throw new Exception("The game stopped", sCrash);
        }
        if (w.mError != null) throw new Exception("Failed on the game thread", w.mError);
        return w.mMet;
    }

    public static T Do<T>(Func<T> action)
    {
        T result = default(T);
        Until(() => { result = action(); return true; });
        return result;
    }

    public static void Do(Action action)
    {
        Until(() => { action(); return true; });
    }

    public static void Frames(int count)
    {
        long end = -1;
        Until(() => { if (end < 0) end = sFrame + count; return sFrame >= end; }, count + 2);
    }

    /// <summary>
    /// App's private state, read the way the frame loop reads it.
    /// </summary>
    public static App.State AppState()
    {
        return (App.State)typeof(App).GetField("sState", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
    }

    /// <summary>
    /// A touch down then up at a point in the 0..1 GUI space (the device's centred coordinates
    /// plus 0.5).
    /// </summary>
    public static void Tap(float x, float y)
    {
        Do(() =>
        {
            Touch(TouchStatus.Down, x - 0.5f, y - 0.5f);
            Touch(TouchStatus.Up, x - 0.5f, y - 0.5f);
        });
        Frames(3);
    }

    /// <summary>
    /// Queues a touch in the device's centred coordinates (-0.5..0.5).
    /// </summary>
    public static void Touch(TouchStatus status, float x, float y)
    {
        Sce.PlayStation.Core.Input.Touch.Queue(new TouchData { ID = 0, Status = status, X = x, Y = y });
    }

    /// <summary>
    /// Holds a touch toward the target (scaled into the middle of the screen, clear of the HUD
    /// icons, as the camera follows) until the ship is within the distance or done holds, then
    /// lifts it.
    /// </summary>
    public static void FlyTo(ZalsaLix.Vector2 target, float within = 4, Func<bool> done = null)
    {
        bool down = false;
        try
        {
            Assert.True(Until(() =>
            {
                if ((App.sGame.mPlayerShip.mPosition - target).magnitude < within || (done != null && done()))
                    return true;
                ZalsaLix.Vector2 s = App.sGame.mCamera.WorldToScreen(target);
                s *= Math.Min(1, 0.35f / Math.Max(Math.Abs(s.x), Math.Abs(s.y)));
                Touch(down ? TouchStatus.Move : TouchStatus.Down, s.x, s.y);
                down = true;
                return false;
            }, 900), "ship reached " + target.x + "," + target.y);
        }
        finally
        {
            if (down)
                Do(() => Touch(TouchStatus.Up, 0, 0));
            Frames(2);
        }
    }

    /// <summary>
    /// Taps the centre of a panel's component, once the panel takes input.
    /// </summary>
    public static void Press(Func<GuiPanel> panel, int id)
    {
        Assert.True(Until(() => panel() != null && panel().IsActive() && panel().Find(id) != null && !panel().Find(id).Disabled && !panel().Disabled), "panel ready for " + id);
        ZalsaLix.Vector2 centre = Do(() => panel().Rect.Position + panel().Find(id).Rect.Position + panel().Find(id).Rect.Size / 2.0f);
        Tap(centre.x, centre.y);
    }

    /// <summary>
    /// The topmost active panel of a kind, as the GUI system hands input to it; null when none is
    /// up.
    /// </summary>
    public static T Top<T>() where T : GuiPanel
    {
        List<GuiPanel> panels = (List<GuiPanel>)typeof(GuiSystem).GetField("m_Panels", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(App.sGuiSystem);
        for (int i = panels.Count - 1; i >= 0; i--)
        {
            if (panels[i] is T && panels[i].IsActive())
                return (T)panels[i];
        }
        return null;
    }

    /// <summary>
    /// From wherever the program is, a freshly started game in the entry level: New Game, the
    /// overwrite popup when a profile exists, Difficulty OK; returns once the game is Playing.
    /// Does nothing while a game is being played.
    /// </summary>
    public static void ToGame()
    {
        if (Do(() => AppState() == App.State.Game && App.sGame.mState == Game.States.Playing && !App.sGame.IsPaused))
            return;
        ToMainMenu();
        Press(() => App.sMainMenuPanel, GuiIds.MainMenu_NewGame);
        Assert.True(Until(() => Top<PopupTextPanel>() != null || (App.sDifficultyMenuPanel != null && App.sDifficultyMenuPanel.IsActive())), "overwrite popup or difficulty");
        if (Do(() => Top<PopupTextPanel>() != null))
            Press(Top<PopupTextPanel>, GuiIds.PopupText_Button1);
        Press(() => App.sDifficultyMenuPanel, (int)Components.Index.DifficultyOK);
        Assert.True(Until(() => AppState() == App.State.Game && App.sGame.mState == Game.States.Playing, 3000), "game playing");
    }

    /// <summary>
    /// From a game back to the main menu the player's way: a tutorial popup closed, then the HUD
    /// pause icon, Quit and its confirmation, or for a dead ship Quit on the game-over popup;
    /// returns once the main menu takes input.
    /// </summary>
    public static void ToMainMenu()
    {
        if (Do(() => App.sGame != null && App.sGame.mActive && App.sGame.mState != Game.States.Quitting))
        {
            if (Do(() => Top<PopupTextFmtPanel>() != null))
                Press(Top<PopupTextFmtPanel>, GuiIds.PopupText_Button1);
            if (Do(() => !App.sGame.mPlayerShip.IsAlive))
            {
                // The game-over popup follows the death text; in PermaDeath the game quits itself.
                Assert.True(Until(() => Top<PopupTextPanel>() != null || App.sGame.mState == Game.States.Quitting), "game over");
                if (Do(() => Top<PopupTextPanel>() != null))
                    Press(Top<PopupTextPanel>, GuiIds.PopupText_Button2);
            }
            else
            {
                if (!Do(() => App.sGame.IsPaused))
                    Tap(0.965f, 0.06f);
                Press(() => App.sGame.mPauseMenuPanel, 69);
                Press(Top<PopupTextPanel>, GuiIds.PopupText_Button1);
            }
        }
        Assert.True(Until(() => App.sMainMenuPanel != null && App.sMainMenuPanel.IsActive() && !App.sMainMenuPanel.Disabled, 3000), "main menu");
    }
}
