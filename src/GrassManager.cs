/*
 * Loads grass definitions from script, builds per-level defs with parent inheritance, spawns tufts
 * into a shared list, and updates and draws them each frame. The AddGrass keyword records a type
 * and parent while LoadGameConfiguration parses the config. InitialiseLevel then builds each def
 * from its already-built parent and applies that type's settings. SpawnGrassArea looks defs up
 * among the built ones, so it depends on InitialiseLevel having run. ChangeOwner recolours tufts
 * when a colony changes team.
 */
using System;
using System.Collections.Generic;
using Tuna;

#region GrassManager

public class GrassManager
{
    #region Fields

    private const int GrassBufferSize = 1024;

    /// <summary>
    /// Margin added around the camera's screen region when culling; read from the GrassManager
    /// script setting.
    /// </summary>
    public float VisibilityBorder
    {
        get;
        set;
    }

    /// <summary>
    /// mGrassDefs holds the built defs by type for the current level; mGrassDefList holds the
    /// declared defs in AddGrass order, which InitialiseLevel walks.
    /// </summary>
    private Dictionary<string, GrassDef> mGrassDefs;
    private List<GrassDef> mGrassDefList;

    /// <summary>
    /// Public so each Grass can check spacing against every existing tuft while placing itself.
    /// </summary>
    public List<Grass> mGrassInstanceList;

    #endregion Fields

    #region Methods

    //Initialisation
    public GrassManager()
    {
        TTScript.AddKeywordDelegate("AddGrass", AddGrassCB);
        TTScript.AddKeywordDelegate("SpawnGrassArea", SpawnGrassAreaCB);

        mGrassDefs = new Dictionary<string, GrassDef>(64);
        mGrassDefList = new List<GrassDef>(64);
        mGrassInstanceList = new List<Grass>(GrassBufferSize);
    }

    public void LoadGameConfiguration()
    {
        // Both def collections and the "Grass" script entry are cleared before reparsing; the
        // config's AddGrass lines then refill mGrassDefList.
        mGrassDefs.Clear();

        mGrassDefList.Clear();

        TTScript.Delete("Grass");
        App.sGlobalParser.Load("/Application/Settings/Grass.cfg");
    }

    public void InitialiseLevel()
    {
        // Built defs are rebuilt from the declared list each level.
        mGrassDefs.Clear();

        TTSetting setting = TTScript.Get("GrassManager");
        TTScript.ReadSettings(this, setting);

        TTSetting instanceSetting;
        TTSetting instanceArray = TTScript.Get("Grass");
        // Defs are built in declaration order, so a parent must be declared and built before its
        // children; a child whose parent is missing is logged and skipped.
        foreach (GrassDef grassDef in mGrassDefList)
        {
            GrassDef constructedDef = grassDef;

            if (constructedDef.mParentName != null)
            {
                GrassDef parentDef;
                if (mGrassDefs.TryGetValue(constructedDef.mParentName, out parentDef) == false)
                {
                    TTDebug.Error("Grass::InitialiseLevel Parent:" + constructedDef.mParentName + " not defined. Ensure parent is already defined :" + constructedDef.mType);
                    continue;
                }

                // A child starts as a copy of its built parent, takes its own type and drops the
                // parent's cached sprite def; its own settings below then override the copied
                // values.
                constructedDef = parentDef.CloneConfiguration();
                constructedDef.mType = grassDef.mType;
                constructedDef.mSpriteDef = null;
            }

            if (instanceArray.GetFast(constructedDef.mType, out instanceSetting) == true)
            {
                TTScript.ReadSettings(constructedDef, instanceSetting);
            }

            // Dictionary.Add throws if two defs share a type name.
            mGrassDefs.Add(constructedDef.mType, constructedDef);
        }
    }

    public void CleanUpLevel()
    {
        mGrassInstanceList.Clear();
    }

    //Update
    public void Update(float time)
    {
        foreach (Grass grass in mGrassInstanceList)
        {
            // Fully grown tufts are skipped; dormant tufts still update because their growth is
            // zero.
            if (grass.mGrowth < 1.0f)
            {
                grass.Update(time);
            }
        }
    }

    //Rendering
    public void Render()
    {
        App.sDrawing.SetLayer(Drawing.Layers.ForegroundGrass);

        ColAABBMinMax activeScreenSpace = App.sGame.mCamera.mScreenRegionMinMax.CloneConfiguration();
        activeScreenSpace.Expand(VisibilityBorder);

        // Only tufts that have started growing and whose root lies inside the screen region,
        // widened by VisibilityBorder, are drawn.
        foreach (Grass grass in mGrassInstanceList)
        {
            if (grass.mGrowth > 0.0f &&
                Collision.PointContainedAABB(grass.mPosition, activeScreenSpace) == true)
            {
                grass.Render();
            }
        }
    }

    public void ChangeOwner(Colony colony)
    {
        foreach (Grass grass in mGrassInstanceList)
        {
            // Tufts are matched by colony reference; each gets the colony's team and recomputed
            // colours.
            if (grass.mColony == colony)
            {
                grass.mTeam = colony.mTeam;

                grass.RefreshVisuals();
            }
        }
    }

    #endregion Methods

    #region CallbackMethods

    /// <summary>
    /// Reads name/value pairs; names match case-insensitively and each must be followed by its
    /// value. Parent defaults to "Default", and the Default type itself gets no parent.
    /// </summary>
    private void AddGrassCB(string[] parameters)
    {
        String type = null;
        String parentName = "Default";

        for (int i = 0; i < parameters.Length; ++i)
        {
            string parameter = parameters[i];

            if (string.Compare(parameter, "Type", true) == 0)
            {
                type = parameters[++i];
            }
            else if (string.Compare(parameter, "Parent", true) == 0)
            {
                parentName = parameters[++i];
            }
            else
            {
                throw new Exception("Unknown Parameter:" + parameter);
            }
        }

        if (type == null)
        {
            throw new Exception("Missing Type or Class/Parent parameter");
        }

        GrassDef grassDef = new GrassDef(type, type != "Default" ? parentName : null);

        mGrassDefList.Add(grassDef);

        TTScript.SetRoot("Grass." + type);
    }

    /// <summary>
    /// Spawns Amount tufts of one built def inside a rectangle centred on Position. Unset values
    /// default to a 32 by 32 area centred at (256, 256), zero tufts, attributes of 1, the default
    /// team and the def's own dormancy.
    /// </summary>
    private void SpawnGrassAreaCB(string[] parameters)
    {
        //Variables
        String type = null;

        ZalsaLix.Vector2 position = new ZalsaLix.Vector2(32.0f * 8.0f, 32.0f * 8.0f);
        ZalsaLix.Vector2 size = new ZalsaLix.Vector2(32.0f, 32.0f);

        int amount = 0;

        Attributes attributes = new Attributes(1.0f, 1.0f, 1.0f);
        Team team = Team.Default;

        float dormant = 0.0f;
        bool setDormant = false;

        for (int i = 0; i < parameters.Length; ++i)
        {
            string parameter = parameters[i];

            if (string.Compare(parameter, "Type", true) == 0)
            {
                type = parameters[++i];
            }
            else if (string.Compare(parameter, "Team", true) == 0)
            {
                team = Team.GetTeam(parameters[++i]);
            }
            else if (string.Compare(parameter, "Position", true) == 0)
            {
                // TryParse sets the out value to 0 when the text is not a number, replacing the
                // default.
                float.TryParse(parameters[++i], out position.x);
                float.TryParse(parameters[++i], out position.y);
            }
            else if (string.Compare(parameter, "Size", true) == 0)
            {
                float.TryParse(parameters[++i], out size.x);
                float.TryParse(parameters[++i], out size.y);
            }
            else if (string.Compare(parameter, "Amount", true) == 0)
            {
                int.TryParse(parameters[++i], out amount);
            }
            else if (string.Compare(parameter, "Attributes", true) == 0)
            {
                float.TryParse(parameters[++i], out attributes.energy);
                float.TryParse(parameters[++i], out attributes.strength);
                float.TryParse(parameters[++i], out attributes.speed);
            }
            else if (string.Compare(parameter, "Dormant", true) == 0)
            {
                float.TryParse(parameters[++i], out dormant);
                setDormant = true;
            }
            else
            {
                throw new Exception("Unknown Parameter:" + parameter);
            }
        }

        if (type == null)
        {
            throw new Exception("Missing type");
        }

        GrassDef grassDef;
        if (mGrassDefs.TryGetValue(type, out grassDef) == false)
        {
            throw new Exception("GrassDef not found:" + type);
        }

        //Create
        for (int i = 0; i < amount; ++i)
        {
            Grass newGrass = new Grass(grassDef);
            {
                newGrass.mScale = App.sRandom.Range(grassDef.ScaleRange);
                if (grassDef.Mode != GrassDef.Modes.Quad)
                {
                    // × 0.0174532925, which is π/180, converts degrees to radians: 30 degrees
                    // becomes about 0.524.
                    newGrass.mAngleVariation = App.sRandom.Range(grassDef.AngleRange * 0.0174532925f);
                }
                else
                {
                    // Quad uses both ends of the range as fixed angles instead of a random pick.
                    newGrass.mAngleVariation = grassDef.AngleRange.x * 0.0174532925f;
                    newGrass.mAngleVariation2 = grassDef.AngleRange.y * 0.0174532925f;
                }

                // A single failed placement aborts the spawn with an exception; tufts created
                // earlier in the loop stay in the list.
                if (newGrass.AreaFindGrowPositionAngle(position, size, amount) == false)
                {
                    throw new Exception("Insufficient room for amount of grass:" + amount);
                }

                if (setDormant == false)
                {
                    newGrass.mDormantTimer = grassDef.Dormant;
                }
                else
                {
                    newGrass.mDormantTimer = dormant;
                }

                // A tuft inside a colony takes the colony's team over the script team.
                newGrass.mColony = Colony.GetColony(newGrass.mPosition);

                newGrass.mTeam = team;
                if (newGrass.mColony != null)
                {
                    newGrass.mTeam = newGrass.mColony.mTeam;
                }

                // The literal string "null" marks a def without a sprite; such tufts keep a null
                // instance and draw as plain sprites.
                if (grassDef.Sprite != "null")
                {
                    newGrass.mAttributes = attributes;

                    if (grassDef.mSpriteDef == null)
                    {
                        // The sprite def is looked up once and cached on the shared def;
                        // InitialiseLevel clears the cache on inherited copies.
                        App.sSpriteManager.GetSpriteDef(grassDef.Sprite, out grassDef.mSpriteDef);
                    }
                    newGrass.mSpriteInstance = grassDef.mSpriteDef.CreateSpriteInstance();
                }

                // Runs after team, attributes and sprite instance are set, since the colours
                // depend on them.
                newGrass.RefreshVisuals();
            }

            mGrassInstanceList.Add(newGrass);
        }
    }

    #endregion CallbackMethods
}

#endregion GrassManager
