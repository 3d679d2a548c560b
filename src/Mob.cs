/*
 * Base class for game mobs built on a prototype model: MakePrototype configures a prototype once,
 * and each spawned instance takes a fresh ID. A new instance also copies configuration from its
 * prototype unless it is being recycled. Trash hands the mob back to the mob manager, and Recycle
 * prepares it for reuse. Type checks walk the prototype parent chain, and InitialiseApp registers
 * a SpawnMob script keyword.
 */
using System;
using ZalsaLix;

/// <summary>
/// Mob
/// </summary>
public class Mob
{
    // Configuration attributes
    public Mob mPrototypeParent;
    public Type mPrototypeClass;
    public string mTypeName;
    public QuickHash mType;

    public Mob mPrototype;
    public int mTypeID;

    public int mID;

    private string mName = null;

    /// <summary>
    /// Shared ID counter; InitialiseLevel sets it back to 1, so IDs, and the default names built
    /// from them, restart each level.
    /// </summary>
    private static int sIDCount = 1;

    public bool IsPrototype { get { return (mPrototype == this); } }

    //
    public bool IsActive { get; set; }
    public bool IsStarted { get; set; }

    public bool IsRecyclable { get; set; }
    public bool IsTrashed { get; set; }
    public bool IsRecycled { get; set; }

    public bool IsRenderable { get; set; }

    /// <summary>
    /// Built lazily from the type name and ID, so type Drone with ID 7 gives Drone_7. Spawn clears
    /// it so a recycled mob gets a name for its new ID.
    /// </summary>
    public string Name
    { 
        get
        {
            if (mName == null)
            {
                mName = mTypeName + "_" + mID;
            }
            return mName;
        }
        set
        {
            mName = value;
        }
    }

    /// <summary>
    /// Null unless a name has been assigned, or Name has been read, since the last Spawn.
    /// </summary>
    public string RawName { get { return mName; } }
    

    //
    public Mob()
    {
        IsRecyclable = true;
    }

    public static void InitialiseApp()
    {
        TTScript.AddKeywordDelegate("SpawnMob", SpawnMobCB);
    }

    public static void InitialiseLevel()
    {
        sIDCount = 1;
    }

    /// <summary>
    /// A prototype is its own prototype, and IsPrototype is true only when mPrototype is itself. The
    /// parent chain is the one IsType follows.
    /// </summary>
    public void MakePrototype(string type, Type mobClass, Mob parent)
    {
        mTypeName = type;
        mType = new QuickHash(type);

        mPrototype = this;
        mPrototypeClass = mobClass;
        mPrototypeParent = parent;
    }

    public virtual void CloneConfiguration(Mob mob)
    {
    }

    /// <summary>
    /// Recycled mobs keep their existing configuration and skip the copy from the prototype.
    /// </summary>
    public void Spawn()
    {
        mID = sIDCount++;
        mName = null;

        if (IsRecycled == false)
        {
            mPrototype.CloneConfiguration(this);
        }
    }

    protected virtual void InitialiseSettings(TTSetting root)
    {
    }

    public virtual bool ReadProperty(object o, System.Reflection.PropertyInfo property, TTSetting setting)
    {
        return false;
    }


    // Life cycle
    public void Recycle()
    {
        // Clearing IsTrashed lets a later Trash run again.
        IsTrashed = false;
        IsRecycled = true;
        Spawn();
    }

    public void Trash()
    {
        // The guard stops repeated Trash calls from calling OnTrash or the manager a second time.
        if (IsTrashed == false)
        {
            IsTrashed = true;
            IsActive = false;

            OnTrash();
            
            App.sMobManager.Trash(this);
        }
    }

    protected virtual void OnTrash()
    {
    }

    // Update
    public virtual void FixedUpdate(float time)
    {
    }

    // Rendering
    public virtual void Render()
    {
    }

    public virtual void RenderDebug()
    {
    }
    
    // Type checking
    public bool IsType(QuickHash type, bool inherited = true)
    {
        // The mob's own type is checked first. Ancestors come from the chain on mPrototype, which
        // MakePrototype fills in.
        if (mType == type)
        {
            return true;
        }
        else if (inherited == true)
        {
            Mob parent = mPrototype.mPrototypeParent;
            while(parent != null)
            {
                if (parent.mType == type)
                {
                    return true;
                }
                parent = parent.mPrototypeParent;
            }
        }
        
        return false;
    }

    public bool IsType(string typeName, bool inherited = true)
    {
        QuickHash type = new QuickHash(typeName);
        return IsType(type, inherited);
    }

    public bool IsType(int typeID, bool inherited = true)
    {
        // Same walk as the hash overload, comparing numeric type IDs instead.
        if (mTypeID == typeID)
        {
            return true;
        }
        else if (inherited == true)
        {
            Mob parent = mPrototype.mPrototypeParent;
            while(parent != null)
            {
                if (parent.mTypeID == typeID)
                {
                    return true;
                }
                parent = parent.mPrototypeParent;
            }
        }
        
        return false;
    }


    // Scripting
    private static void SpawnMobCB(string[] parameters)
    {
        string mobType = null;
        string mobName = null;

        // Parameters are read as keyword/value pairs with case-insensitive keywords, as in "Type
        // Drone Name Scout". A keyword with no following value throws IndexOutOfRangeException,
        // and any other keyword throws.
        for (int p = 0; p < parameters.Length; ++p)
        {
            string param = parameters[p];

            // Type:
            if (string.Compare(param, "Type", true) == 0)
            {
                mobType = parameters[++p];
            }
            // Name:
            else if (string.Compare(param, "Name", true) == 0)
            {
                mobName = parameters[++p];
            }

            else
            {
                throw new System.Exception("Unknown Parameter:" + param);
            }
        }

        // The name override is applied after Create and replaces the generated default.
        Mob mob = App.sMobManager.Create(mobType);
        if(mobName != null)
        {
            mob.Name = mobName;
        }
    }
}
