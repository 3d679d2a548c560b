// Stand-in for the PlayStation Mobile host: Sce.PlayStation.Core.Input. There is no device; input
// comes only from what a test queues (one entry per frame), and with nothing queued there is none.
using System;
using System.Collections.Generic;

namespace Sce.PlayStation.Core.Input
{
    public enum TouchStatus
    {
        None,
        Down,
        Up,
        Move,
        Canceled
    }

    /// <summary>X and Y are normalised to -0.5..0.5 across the screen (0,0 = centre, Y grows down).</summary>
    public struct TouchData
    {
        public int ID;
        public TouchStatus Status;
        public float X;
        public float Y;
    }

    public static class Touch
    {
        static readonly Queue<TouchData[]> sQueue = new Queue<TouchData[]>();

        /// <summary>This frame's touches: the oldest queued frame, or none.</summary>
        public static List<TouchData> GetData(int deviceIndex)
        {
            lock (sQueue)
                return sQueue.Count > 0 ? new List<TouchData>(sQueue.Dequeue()) : new List<TouchData>();
        }

        /// <summary>Stand-in only: queues one frame's touches.</summary>
        public static void Queue(params TouchData[] touches)
        {
            lock (sQueue)
                sQueue.Enqueue(touches);
        }
    }

    [Flags]
    public enum GamePadButtons
    {
        Left = 1 << 0,
        Up = 1 << 1,
        Right = 1 << 2,
        Down = 1 << 3,
        Square = 1 << 4,
        Triangle = 1 << 5,
        Circle = 1 << 6,
        Cross = 1 << 7,
        Start = 1 << 8,
        Select = 1 << 9,
        L = 1 << 10,
        R = 1 << 11,
        Enter = 1 << 16,
        Back = 1 << 17
    }

    public struct GamePadData
    {
        public GamePadButtons Buttons;
        public GamePadButtons ButtonsDown;
        public GamePadButtons ButtonsUp;
    }

    public static class GamePad
    {
        static readonly Queue<GamePadButtons> sQueue = new Queue<GamePadButtons>();
        static GamePadButtons sPrevious;

        /// <summary>
        /// Buttons held this frame (the oldest queued frame, or none); ButtonsDown/ButtonsUp are the
        /// changes since the previous call.
        /// </summary>
        public static GamePadData GetData(int deviceIndex)
        {
            lock (sQueue)
            {
                GamePadButtons held = sQueue.Count > 0 ? sQueue.Dequeue() : 0;
                GamePadData data = new GamePadData();
                data.Buttons = held;
                data.ButtonsDown = held & ~sPrevious;
                data.ButtonsUp = sPrevious & ~held;
                sPrevious = held;
                return data;
            }
        }

        /// <summary>Stand-in only: queues one frame's held buttons.</summary>
        public static void Queue(GamePadButtons held)
        {
            lock (sQueue)
                sQueue.Enqueue(held);
        }
    }
}
