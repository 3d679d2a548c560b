/*
 * Pools Explosion objects: AddExplosion fills one from an entity and queues it, and FixedUpdate
 * detonates the queue, returning each explosion to the pool. Detonating can queue further
 * explosions, so FixedUpdate repeats until the queue stays empty, resolving whole chain reactions
 * within one call.
 */
using System.Collections.Generic;

#region ExplosionManager

public class ExplosionManager
{
    #region Fields

    /// <summary>
    /// Initial pool size; the pool grows when more explosions than this are active at once.
    /// </summary>
    private const int BufferSize = 16;

    private List<Explosion> mActiveExplosions;       //Active doodas
    private Stack<Explosion> mInactiveExplosions;     //Pool of doodas ready to start work

    #endregion Fields

    #region Methods

    //Initialisation
    public ExplosionManager()
    {
        this.mActiveExplosions = new List<Explosion>(BufferSize);
        this.mInactiveExplosions = new Stack<Explosion>(BufferSize);

        for (int i = 0; i < BufferSize; ++i)
        {
            mInactiveExplosions.Push(new Explosion());
        }
    }

    public void FixedUpdate(float time)
    {
        while (mActiveExplosions.Count > 0)
        {
            // Snapshot and clear before detonating, so explosions added during Explode go into the
            // emptied list for the next pass instead of changing the list being walked.
            Explosion[] explosions = mActiveExplosions.ToArray();
            mActiveExplosions.Clear();

            foreach (Explosion explosion in explosions)
            {
                //May trigger additional explosions during the process
                explosion.Explode();
                mInactiveExplosions.Push(explosion);
            }

            // Mob trash is processed after each pass, before any chained explosions from that pass
            // detonate.
            App.sMobManager.ProcessTrash();
        }
    }

    #endregion Methods

    #region Additions

    public void AddExplosion(Entity entity)
    {
        // When the pool is empty a new Explosion is allocated; it is pushed back to the pool later
        // like the others.
        Explosion explosion = mInactiveExplosions.Count > 0 ? mInactiveExplosions.Pop() : new Explosion();
        explosion.Activate(entity);

        mActiveExplosions.Add(explosion);
    }

    public void TrashAll()
    {
        // Queued explosions are returned to the pool without detonating.
        foreach (Explosion explosion in mActiveExplosions)
        {
            mInactiveExplosions.Push(explosion);
        }

        mActiveExplosions.Clear();
    }

    #endregion Additions
}

#endregion ExplosionManager
