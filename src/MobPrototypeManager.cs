/*
 * Builds and looks up the prototype objects that game objects are created from. Script AddMob
 * commands register each prototype by type name in a dictionary and an ordered list.
 * InitialiseLevel then walks that list in registration order, numbering type IDs from zero,
 * copying each parent's configuration into its child and applying the type's own settings.
 * LoadGameConfiguration resets the registry before reloading the configuration file, and the
 * remaining methods answer lookups by name.
 */
using System.Collections.Generic;
using Tuna;
using System;

public class MobPrototypeManager
{
    /// <summary>
    /// Next type ID to hand out; Count reports it, so Count stays zero until InitialiseLevel has
    /// run.
    /// </summary>
    int mTypeIDCount = 0;
    public Dictionary<string, Mob> mPrototypes;
    private List<Mob> mMobPrototypeList;

    public MobPrototypeManager()
    {
        TTScript.AddKeywordDelegate("AddMob", AddMobCB);
        mPrototypes = new Dictionary<string, Mob>(64);
        mMobPrototypeList = new List<Mob>(64);
    }

    //-----------------------------------------------------------------------------------
    public int Count { get { return mTypeIDCount; } }

    //-----------------------------------------------------------------------------------
    public void LoadGameConfiguration()
    {
        // Both collections are cleared first so re-registered types do not hit the duplicate-type
        // check in AddMobCB.
        mPrototypes.Clear();
        mMobPrototypeList.Clear();
        TTScript.Delete("Mob", null);
        App.sGlobalParser.Load("/Application/Settings/Mobs.cfg", false);
    }

    //-----------------------------------------------------------------------------------
    public void InitialiseLevel()
    {
        mTypeIDCount = 0;  //keep this in sync with Settings/Types.cfg!!!!

        TTSetting pd;
        TTSetting settings = TTScript.Get("Mob");

        // Parents precede their children in the list because AddMobCB rejects an undefined parent,
        // so a parent's settings are read before its child clones them, and the child's own
        // settings are applied last on top. With types A then B (parent A), A gets ID 0 and B gets
        // ID 1.
        foreach (Mob m in mMobPrototypeList)
        {
            m.mTypeID = mTypeIDCount++;
            if (m.mPrototypeParent != null)
            {
                m.mPrototypeParent.CloneConfiguration(m);
            }
            if (settings.GetFast(m.mTypeName, out pd))
            {
                TTScript.ReadSettings(
                    m,
                    pd,
                    new TTScript.ReadPropertyDelegate(m.ReadProperty));
            }
        }
    }

    //-----------------------------------------------------------------------------------
    public void GetPrototype(string name, out Mob prototype, bool reportError = true)
    {
        this.mPrototypes.TryGetValue(name, out prototype);
        // With reportError left true a missing name throws; callers passing false receive null
        // instead.
        if (reportError && prototype == null)
        {
            throw new Exception("Mob not found: " + name);
        }
    }

    //-----------------------------------------------------------------------------------
    public int GetPrototypeID(string name)
    {
        Mob prototype;
        this.mPrototypes.TryGetValue(name, out prototype);
        if (prototype != null)
        {
            return prototype.mTypeID;
        }

        // -1 marks an unknown name.
        return -1;
    }

    //-----------------------------------------------------------------------------------
    public Boolean IsPrototypeTypeID(string name, int id, Boolean inherited = true)
    {
        Mob prototype;
        this.mPrototypes.TryGetValue(name, out prototype);
        return prototype.IsType(id, inherited);
    }

    //==============================================================================================

    // Mob <TypeName> [class=<Type>][parent=<Mob>]
    void AddMobCB(string[] parameters)
    {
        string type = null;
        Mob parent = null;
        Type classType = null;

        int i;
        string p;
        // Parameters are read as keyword/value pairs matched case-insensitively; each keyword
        // consumes the following token through ++i, and any other token throws.
        for (i = 0; i < parameters.Length; i++)
        {
            p = parameters[i];
            if (string.Compare(p, "Type", true) == 0) { type = parameters[++i]; continue; }
            if (string.Compare(p, "Parent", true) == 0)
            {
                string mobName = parameters[++i];
                GetPrototype(mobName, out parent);
                if (parent == null)
                {
                    throw new Exception("Parent:" + mobName +
                        " not defined. Ensure parent is already defined:"+type);
                }
                continue;
            }
            if (string.Compare(p, "Class", true) == 0)
            {
                // Type.GetType returns null for a name it cannot resolve, in which case the
                // parent's class or the check below decides.
                try { classType = Type.GetType(parameters[++i]); }
                catch (Exception) { throw new Exception("Class does not exist: " + parameters[i]); }
                continue;
            }
            throw new Exception("Unknown Parameter:" + p);
        }

        // A type name is required along with a class, a parent, or both; with only a parent, the
        // parent's class is used.
        if (type == null || (classType == null && parent == null))
        {
            throw new Exception("Missing Type or Class/Parent parameter");
        }

        if (classType == null) classType = parent.mPrototypeClass;
        if (mPrototypes.ContainsKey(type))
        {
            throw new Exception("Type already exists: " + type);
        }

        // The instance is registered before MakePrototype and appended to the list whose order
        // sets type IDs in InitialiseLevel.
        Mob mob = (Mob)Activator.CreateInstance(classType);
        mPrototypes.Add(type, mob);
        mob.MakePrototype(type, classType, parent);
        mMobPrototypeList.Add(mob);
        TTScript.SetRoot("Mob." + type);
    }
}
