/*
 * Creates, tracks and recycles game objects built from prototypes held by the global prototype
 * manager. New or reused objects wait in a pending list until FixedUpdate promotes them to the
 * active list. Trashed ones are queued and removed only at the end of FixedUpdate or on an
 * explicit ProcessTrash. Recyclable trashed objects are pooled per prototype and handed out again
 * by Create, and all pools are emptied once together they reach the collection limit. A separate
 * render list is filled and cleared by callers through AddRender and ClearRender.
 */
using System.Collections.Generic;
using System.Collections;
using System;
using Tuna;
using ZalsaLix;

public class MobManager
{
    const int DEFAULT_MAX_MOBS = 256;

    /// <summary>
    /// Threshold of pooled objects at which ConsiderGarbageCollect empties every pool; with the
    /// default, the 256th pooled object triggers it.
    /// </summary>
    int mGCMobLimit = DEFAULT_MAX_MOBS;

    List<Mob> mActiveMobs = new List<Mob>(DEFAULT_MAX_MOBS);
    List<Mob> mRenderMobs = new List<Mob>(DEFAULT_MAX_MOBS);

    List<Mob> mAddMobs = new List<Mob>(DEFAULT_MAX_MOBS);
    List<Mob> mTrashMobs = new List<Mob>(DEFAULT_MAX_MOBS);

    /// <summary>
    /// Every object created here that has not been discarded, pooled ones included; entries leave
    /// only when a non-recyclable object is trashed, a pool is emptied or TrashAll runs.
    /// </summary>
    List<Mob> mAllMobs = new List<Mob>(DEFAULT_MAX_MOBS * 2);

    public List<Mob> ActiveMobs { get { return mActiveMobs; } }
    public List<Mob> AddMobs { get { return mAddMobs; } }
    public List<Mob> RenderMobs { get { return mRenderMobs; } }

    private int recyclableMobCount;
    /// <summary>
    /// Pools of trashed recyclable objects keyed by the prototype they were built from, so a reused
    /// object matches the requested prototype.
    /// </summary>
    private Dictionary<Mob, Stack> recyclableMobsByPrototype;

    public MobManager() : base()
    {
        // The MobClear callback goes through the global manager instance rather than this one.
        TTScript.AddKeywordDelegate("MobClear", MobClearCB);
        this.recyclableMobsByPrototype = new Dictionary<Mob, Stack>();
    }

    //============================================================================
    public Mob Create(string type)
    {
        Mob mob = null;
        Mob prototype;
        App.sMobPrototypeManager.GetPrototype(type, out prototype);

        if (prototype != null)
        {
            mob = Create(prototype);
        }
        else
        {
            TTDebug.Error("MobManager.Create Prototype doesn't exist: " + type);
        }

        return mob;
    }

    //============================================================================
    public Mob Create(Mob prototype)
    {
        Mob mob;
        Stack recycledMob;
        // Reuse path: a pooled object is taken last-in first-out and reset with Recycle instead of
        // Spawn; it is not added to mAllMobs again because it never left it.
        if (this.recyclableMobsByPrototype.TryGetValue(prototype, out recycledMob) && recycledMob.Count > 0)
        {
            mob = recycledMob.Pop() as Mob;
            this.recyclableMobCount--;

            this.mAddMobs.Add(mob);
            mob.Recycle();
        }
        else
        {
            // Fresh path: the instance is built from the prototype's class and copies its type
            // name, type and ID, then Spawn runs once.
            mob = (Mob)Activator.CreateInstance(prototype.mPrototypeClass);
            mob.mPrototype = prototype;

            mob.mTypeName = prototype.mTypeName;
            mob.mType = prototype.mType;
            mob.mTypeID = prototype.mTypeID;
            mAllMobs.Add(mob);

            mAddMobs.Add(mob);
            mob.Spawn();
        }			
        return mob;
    }

    //============================================================================
    public void FixedUpdate(float time) 
    {
        foreach (Mob m in mActiveMobs)
        {
            if (m.IsActive)
            {
                m.FixedUpdate(time);
            }
        }

        // Drained in a loop because a new object's first update may create further objects, which
        // land in mAddMobs again; each batch is copied first so the list can be refilled while it
        // is walked.
        while (mAddMobs.Count > 0)
        {
            Mob[] newMobs = mAddMobs.ToArray();
            mAddMobs.Clear();
            foreach (Mob m in newMobs)
            {    
                // Objects trashed before their first tick are never activated; DoTrash removes
                // them from the pending list instead.
                if (!m.IsTrashed)
                {
                    m.IsActive = true;
                    mActiveMobs.Add(m);
                    // The first tick uses a zero time step and IsStarted is set only after it, so
                    // the object can tell its initial update apart.
                    m.FixedUpdate(0.0f);
                    m.IsStarted = true;
                }
            }
        }

        // Runs after promotion so objects trashed during this tick, brand-new ones included, are
        // gone before the next tick.
        ProcessTrash();
    }

    //============================================================================
    public void ProcessTrash()
    {
        foreach (Mob m in mTrashMobs)
        {
            DoTrash(m);
        }

        mTrashMobs.Clear();
        ConsiderGarbageCollect();
    }

    //============================================================================
    public void AddRender(Mob mob)
    {
        mRenderMobs.Add(mob);
    }

    //============================================================================
    public void ClearRender()
    {
        mRenderMobs.Clear();
    }

    //============================================================================
    public void Render()
    {
        foreach (Mob m in mRenderMobs)
        {
            m.Render();
        }
    }

    //============================================================================
    public void RenderDebug()
    {
        foreach (Mob m in mRenderMobs)
        {
            m.RenderDebug();
        }
    }

    //============================================================================
    public void Trash(Mob mob)
    {
        mTrashMobs.Add(mob);

    }

    //============================================================================
    public void Trash(QuickHash type)
    {            
        // Matches by type with inheritance allowed, then processes the trash queue at once rather
        // than waiting for the next FixedUpdate.
        foreach (Mob m in ActiveMobs)
        {
            if (m.IsType(type, true))
            {
                m.Trash();
            }
        }

        ProcessTrash();
    }

    private void DoTrash(Mob mob)
    {
        // An object is either active or, if trashed before promotion, still pending; the second
        // removal covers the latter.
        if (!mActiveMobs.Remove(mob))
        {
            mAddMobs.Remove(mob);
        }

        if (mob.IsRecyclable)
        {
            Stack recycleStack;
            var name = mob.mPrototype;
            if (!this.recyclableMobsByPrototype.TryGetValue(name, out recycleStack))
            {
                recycleStack = new Stack();
                this.recyclableMobsByPrototype.Add(name, recycleStack);
            }

            recycleStack.Push(mob);
            this.recyclableMobCount++;
        }
        else
        {
            this.mAllMobs.Remove(mob);
        }
    }

    //============================================================================
    public void TrashAll()
    {
        foreach (Mob m in mActiveMobs)
        {
            m.Trash();
        }
        foreach (Mob m in mAddMobs)
        {
            m.Trash();
        }

        foreach (Mob m in mTrashMobs)
        {
            DoTrash(m);
        }

        // Pools are discarded along with every list, so nothing created before TrashAll is reused
        // afterwards.
        this.recyclableMobsByPrototype.Clear();
        mActiveMobs.Clear();
        mRenderMobs.Clear();
        mTrashMobs.Clear();
        mAddMobs.Clear();
        mAllMobs.Clear();
    }

    //============================================================================
    public void ConsiderGarbageCollect()
    {
        // Pools are emptied wholesale, not trimmed: with the default limit, the 256th pooled
        // object drops every pooled object of every prototype and the count restarts at zero.
        if (this.recyclableMobCount >= this.mGCMobLimit)
        {
            this.recyclableMobCount = 0;
            foreach (var pool in this.recyclableMobsByPrototype.Values)
            {
                while (pool.Count > 0)
                {
                    var mob = (Mob)pool.Pop();
                    this.mAllMobs.Remove(mob);
                }
            }
        }
    }

    //============================================================================
    public Mob FindMob(string name)
    {
        // Active objects are searched before pending ones and the first exact name match wins;
        // null when neither list has it.
        foreach (Mob m in mActiveMobs)
        {
            if (name == m.RawName)
            {
                return m;
            }
        }

        foreach (Mob m in mAddMobs)
        {
            if (name == m.RawName)
            {
                return m;
            }
        }

        return null;
    }

    static void MobClearCB(string[] parameters)
    {
        // The first script parameter is hashed into a type and every active object of that type,
        // subtypes included, is trashed immediately.
        App.sMobManager.Trash(new QuickHash(parameters[0]));
    }

}
