// Stand-in for the PlayStation Mobile host: Sce.PlayStation.Core.Audio. Silent: a sound or music
// file is opened as on the device (a missing one throws) but not decoded, and nothing plays;
// players only keep their settings and a play state that follows Play/Stop/Pause.
using System;
using System.IO;

namespace Sce.PlayStation.Core.Audio
{
    public enum SoundStatus
    {
        Stopped,
        Playing
    }

    public enum BgmStatus
    {
        Stopped,
        Playing,
        Paused
    }

    public class Sound : IDisposable
    {
        /// <summary>
        /// The file is opened and closed only so that a missing one throws; its audio is never
        /// loaded, so every player this sound creates plays nothing.
        /// </summary>
        public Sound(string filename)
        {
            File.OpenRead(filename).Dispose();
        }

        public SoundPlayer CreatePlayer()
        {
            return new SoundPlayer();
        }

        public void Dispose()
        {
        }
    }

    public class SoundPlayer : IDisposable
    {
        public float Volume { get; set; } = 1.0f;
        public float Pan { get; set; }
        public float PlaybackRate { get; set; } = 1.0f;
        public bool Loop { get; set; }
        public SoundStatus Status { get; private set; }

        /// <summary>
        /// Only Status changes; no sound is heard, and Volume, Pan, PlaybackRate and Loop are
        /// stored but have no effect.
        /// </summary>
        public void Play()
        {
            Status = SoundStatus.Playing;
        }

        public void Stop()
        {
            Status = SoundStatus.Stopped;
        }

        public void Dispose()
        {
            Status = SoundStatus.Stopped;
        }
    }

    public class Bgm : IDisposable
    {
        public Bgm(string filename)
        {
            File.OpenRead(filename).Dispose();
        }

        public BgmPlayer CreatePlayer()
        {
            return new BgmPlayer();
        }

        public void Dispose()
        {
        }
    }

    public class BgmPlayer : IDisposable
    {
        public float Volume { get; set; } = 1.0f;
        public bool Loop { get; set; }
        public BgmStatus Status { get; private set; }

        public void Play()
        {
            Status = BgmStatus.Playing;
        }

        public void Stop()
        {
            Status = BgmStatus.Stopped;
        }

        public void Pause()
        {
            if (Status == BgmStatus.Playing)
                Status = BgmStatus.Paused;
        }

        public void Resume()
        {
            if (Status == BgmStatus.Paused)
                Status = BgmStatus.Playing;
        }

        public void Dispose()
        {
            Status = BgmStatus.Stopped;
        }
    }
}
