/*
 * Schedules periodic work against App.sGame.LevelTime. ShouldTick reports when the stored time has
 * passed and only then moves it forward by mTickTime times the multiplier, plus an optional random
 * extra.
 */
using Tuna;

public class AITick
{
    public float mRandomRange;

    /// <summary>
    /// The setter takes a delay rather than an absolute time.
    /// </summary>
    public float NextTickTime { get { return mNextTickTime; } set { mNextTickTime = App.sGame.LevelTime + value; } }
    public float mNextTickTime;

    public float mTickTime = 0.1f; // seconds
    public AITick() { }
    public AITick(float time) { mTickTime = time; }
    public AITick(float time, float range) { mTickTime = time; mRandomRange = range; }

    public void RandomStartTime()
    {
        mNextTickTime = App.sGame.LevelTime + App.sRandom.Randf(mTickTime);
    }

    public bool WillTick()
    {
        return mNextTickTime <= App.sGame.LevelTime;
    }

    public bool ShouldTick(float multiplier = 1.0f)
    {
        float levelTime = App.sGame.LevelTime;
        bool ticking = (mNextTickTime <= levelTime);
        if (ticking)
        {
            mNextTickTime = levelTime + mTickTime * multiplier;
            if (mRandomRange != 0)
            {
                mNextTickTime += App.sRandom.Randf(mRandomRange);
            }
        }

        return ticking;
    }
}
