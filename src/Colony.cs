/*
 * Builds and runs the colony regions a level script declares, where each "Colony" keyword reaches
 * ColonyCB, which parses its tokens, restores saved progress and calls Activate. Activate gives
 * each colony a UID equal to its index in sColoniesList. It stamps that UID into the shared 512 by
 * 512 zone map and writes the colony's colour into the lookup table at the same index. FixedUpdate
 * turns the player ship's position into a colony through the zone map, fires script callbacks on
 * exit, entry and discovery, and advances each colony's colour fade. Flora and other entities
 * register through AddEntity and RemoveEntity; when an enemy colony loses its last targetable
 * flora, ChangeOwner hands it to the player. InitialiseApp must run once, then InitialiseLevel
 * before the script is parsed, because ColonyCB and Activate use the save root, zone map and table
 * it sets up.
 */
using System;
using System.Collections.Generic;
using ZalsaLix;
using Tuna;

public class Colony
{
    /// <summary>
    /// Fraction of the colony size used as the flora spawn area when no FloraSpawnArea token is
    /// given; a 32 by 32 colony gets a 22.4 by 22.4 spawn area.
    /// </summary>
    const float FloraSpawnAreaDefault = 0.7f;

    /// <summary>
    /// Both registries are filled together in Activate, and a colony's position in the list equals
    /// its mUID.
    /// </summary>
    public static Dictionary<string, Colony> sColoniesByName;
    public static List<Colony> sColoniesList;

    /// <summary>
    /// One byte per map cell holding the UID of the colony that covers it, with 255 marking a cell
    /// outside every colony; rows are MapSize cells wide.
    /// </summary>
    public static byte[] sColonyZones;
    /// <summary>
    /// Indexed by UID; Activate and FixedUpdateColony pack alpha into the top byte, then blue,
    /// green and red in the low byte, and a value of 0 makes a colony fully transparent.
    /// </summary>
    public static uint[] sColoniesClut;  // argb
    /// <summary>
    /// Set to true here whenever table entries change; nothing in this class sets it back to false.
    /// </summary>
    public static bool sColoniesClutChanged;

    /// <summary>
    /// Colony the ship was in at the last FixedUpdate, or null when it was outside every colony;
    /// FixedUpdate compares against it to fire enter and exit only on a change.
    /// </summary>
    public static Colony sPlayerInColony;

    public static int sInitialEnemyColonyCount;
    public static int sInitialHiddenPlayerColonyCount;
    public static int sPlayerColonyCount;
    public static int sConqueredColonyCount;
    public static int sDiscoveredPlayerColonyCount;
    /// <summary>
    /// Also true when a level has no enemy colonies, since both counts are then zero.
    /// </summary>
    public static bool PlayerConqueredAllColonies    { get { return sInitialEnemyColonyCount == sConqueredColonyCount; } }
    /// <summary>
    /// ColonyCB adds one to the hidden count for each discovered colony restored from a save, so
    /// restored discoveries keep this comparison balanced.
    /// </summary>
    public static bool PlayerDiscoveredAllColonies   { get { return sDiscoveredPlayerColonyCount == sInitialHiddenPlayerColonyCount; } }
    
    /// <summary>
    /// "Colonies" node under the level save root; ColonyCB checks it for each colony name to
    /// restore progress, and SaveGame rebuilds it.
    /// </summary>
    public static TTSetting mColonySaveRoot;



    public string mName;
    public string mLabel;
    public Team mTeam;
    /// <summary>
    /// Index into sColoniesList, the zone map and the colour table, assigned in Activate.
    /// </summary>
    public int mUID; 
    public Vector2 mPosition;
    public Vector2 mSize;
    public Vector2 mFloraSpawnPosition;
    public Vector2 mFloraSpawnSize;
    /// <summary>
    /// Axis-aligned box around the full colony size, set in Activate from the centre and half
    /// sizes.
    /// </summary>
    public ColAABBMinMax mCollisionRegion = new ColAABBMinMax();
    public List<Flora> FloraList     { get { return mFloraList; } }
    public Attributes mAttributes;
    /// <summary>
    /// Energy scattered across the colony on conquest; Activate derives it from the attributes, and
    /// a TerraformEnergy token can override it.
    /// </summary>
    protected float   mTerraformEnergy;  
    private List<Flora> mFloraList;
    private List<Flora> mTargetableFloraList;
    /// <summary>
    /// High-water mark of targetable flora, raised by AddEntity and NotifyPreColoniseFlora. It must
    /// be above zero for a conquest to trigger, and it sets how many player flora are planted
    /// afterwards.
    /// </summary>
    private int mMaxConcurrentFlora;
    /// <summary>
    /// Passed to each spawn group tracker when spawner flora are added or removed; defaults to (1,
    /// 1).
    /// </summary>
    private Vector2 mSpawnRateMultiplierRange;
    private List<Entity> mEntityList;
    /// <summary>
    /// One tracker per spawned mob prototype, either given by SpawnMax tokens or created on demand
    /// with the global SpawnMax.
    /// </summary>
    private Dictionary<Mob, AIGroupTracker> mSpawnedGroups;
    public List<string[]> mPlayerFloraSpawnList;
    public bool mEncounteredPlayer;
    public bool mColonised;
    /// <summary>
    /// Stays null until InitialisePostPopulate decides the value from the colony's flora, unless a
    /// Hidden token or saved progress sets it earlier.
    /// </summary>
    public bool? mHidden = null;
    /// <summary>
    /// True once a hidden colony has been revealed or restored as discovered; SaveGame persists
    /// player colonies that have it.
    /// </summary>
    bool mUnhidden;
    /// <summary>
    /// Seconds left in the colour fade, counting down from ColonyFadeTimer to zero in
    /// FixedUpdateColony.
    /// </summary>
    private float mColourTransitionTime;
    Color mColourSource, mColourTarget;
    public bool IsPlayer    { get { return mTeam.IsPlayer; } }
    public Vortex mVortex;


    /// <summary>
    /// Level-wide tuning loaded from the "Colony" script setting in InitialiseLevel.
    /// </summary>
    public static byte ColonyAlpha { get; set; }
    public static bool ColonyBlocky { get; set; }
    public static bool ColonyBlur { get; set; }
    public static float ColonyFadeTimer { get; set; }
    public static float TerraformEnergyMin { get; set; }
    public static float TerraformEnergyMax { get; set; }
    public static float TerraformEnergyPowerRule { get; set; }
    public static int TerraformEnergyChunks { get; set; }
    private static int SpawnMax { get; set; }
    public static int GroupSizeMax { get; set; }
    public static float PlayerHealthRegenRateMultiplier { get; set; }


    /// <summary>
    /// A new colony stays on the grey team with empty lists until Activate fills it in.
    /// </summary>
    public Colony() : base()
    {
        mTeam = Team.Grey;
        mFloraList = new List<Flora>(8);
        mTargetableFloraList = new List<Flora>(8);
        mEntityList = new List<Entity>(32);
        mSpawnedGroups = new Dictionary<Mob, AIGroupTracker>();
        mSpawnRateMultiplierRange = Vector2.one;
    }

    /// <summary>
    /// Registers ColonyCB so that each "Colony" keyword in a script is handed its parameter tokens,
    /// and creates the registries once for the whole app.
    /// </summary>
    public static void InitialiseApp()
    {
        TTScript.AddKeywordDelegate("Colony", ColonyCB);

        sColoniesByName = new Dictionary<string, Colony>(32);
        sColoniesList = new List<Colony>(32);
    }

    /// <summary>
    /// Resets registries and counters, reloads the tuning values and clears the zone map, all
    /// before the level script declares any colonies.
    /// </summary>
    public static void InitialiseLevel()
    {
        sColoniesByName.Clear();
        sColoniesList.Clear();

        sPlayerInColony = null;
        sInitialEnemyColonyCount = 0;
        sInitialHiddenPlayerColonyCount = 0;
        sPlayerColonyCount = 0;
        sConqueredColonyCount = 0;
        sDiscoveredPlayerColonyCount = 0;

        TTSetting colonySetting = TTScript.Get("Colony");

        // The script gives alpha as a fraction; 0.5 becomes 127, because the cast truncates 127.5.
        Colony.ColonyAlpha = (byte)(colonySetting.Get("Alpha").Real * 255.0f); 
        Colony.ColonyBlocky = colonySetting.Get("Blocky").Boolean; 
        Colony.ColonyBlur = colonySetting.Get("Blur").Boolean;
        Colony.ColonyFadeTimer = colonySetting.Get("FadeTimer").Real;
        Colony.TerraformEnergyMin = colonySetting.Get("TerraformEnergyMin").Real;
        Colony.TerraformEnergyMax = colonySetting.Get("TerraformEnergyMax").Real;
        Colony.TerraformEnergyPowerRule = colonySetting.Get("TerraformEnergyPowerRule").Real;
        Colony.TerraformEnergyChunks = colonySetting.Get("TerraformEnergyChunks").Integer;
        Colony.SpawnMax = colonySetting.Get("SpawnMax").Integer;
        Colony.GroupSizeMax = colonySetting.Get("GroupSizeMax").Integer;
        Colony.PlayerHealthRegenRateMultiplier = colonySetting.Get("PlayerHealthRegenRateMultiplier").Real;

        // The table is allocated only once and reused across levels; its entries are not cleared
        // here, because each Activate overwrites its own slot.
        if (sColoniesClut == null)
            sColoniesClut = new uint[256];
        // The zone map is allocated once at a fixed 512 by 512. Level.MapSize is assumed to be
        // no larger than 512.
        if (sColonyZones == null)
            sColonyZones = new byte[512 * 512];

        // Marks every cell as outside all colonies before the new level's colonies are stamped in.
        for (int i = 0; i < sColonyZones.Length;++i)
            sColonyZones[i] = 255;
        sColoniesClutChanged = true;
        
        // ColonyCB reads this node, so it has to be set before the level script runs.
        mColonySaveRoot = App.sGame.mLevelManager.GetSaveRoot(false).Set("Colonies", "0");
    }


    /// <summary>
    /// Runs after flora have been placed. It decides visibility for colonies whose Hidden value is
    /// still null and then publishes the counters to the script.
    /// </summary>
    public static void InitialisePostPopulate()
    {
        foreach (Colony colony in sColoniesList)
        {
            if (colony.mHidden == null)
            {
                // A colony with no flora at all also counts as dispersed, because the flag starts
                // true and the loop never clears it.
                bool dispersed = true;
                foreach (Flora flora in colony.mFloraList)
                {
                    if (flora.IsDormant == false)
                    {
                        dispersed = false;
                        break;
                    }
                }
                if (dispersed)
                {
                    colony.mHidden = true; 
                    // A zero entry makes the hidden colony invisible in the colour table.
                    Colony.sColoniesClut[colony.mUID] = 0;
                    if (colony.IsPlayer)
                        sInitialHiddenPlayerColonyCount++;
                }
                else
                {
                    colony.mHidden = false;
                }
             }
        }

        // Publishes the starting totals so script conditions can compare against the live counts
        // that ChangeOwner and FixedUpdate update later.
        TTScript.Set("Param.InitialEnemyColonyCount", Colony.sInitialEnemyColonyCount); 
        TTScript.Set("Param.InitialHiddenPlayerColonyCount", Colony.sInitialHiddenPlayerColonyCount);
        TTScript.Set("Param.PlayerColonyCount", Colony.sPlayerColonyCount);
        TTScript.Set("Param.ConqueredColonyCount", Colony.sConqueredColonyCount);
        TTScript.Set("Param.DiscoveredPlayerColonyCount", Colony.sDiscoveredPlayerColonyCount);
    }


    /// <summary>
    /// Registers the colony, counts it, works out its terraform energy and colour, and stamps its
    /// shape into the zone map.
    /// </summary>
    private void Activate(string name, Team team, Vector2 position, Vector2 size, Vector2 floraSpawnPosition, Vector2 floraSpawnSize, Attributes attributes, Dictionary<Mob, AIGroupTracker> spawnedGroups, bool? hidden)
    {
        // add to list
        if (!Colony.sColoniesByName.ContainsKey(name))
        {
            // The UID is the list count before adding, so colonies get 0, 1, 2 and so on in
            // declaration order.
            Colony.sColoniesByName.Add(name, this);
            mUID = Colony.sColoniesList.Count;
            Colony.sColoniesList.Add(this);
        }
        else
        {
            // A duplicate name throws before any field or counter of this colony is touched.
            throw new Exception("Colony name already used");
        }

        mName = name;
        mTeam = team;
    
        mPosition = position;
        mSize = size;
        mFloraSpawnPosition = floraSpawnPosition;
        mFloraSpawnSize = floraSpawnSize;
        // For position (100, 50) and size (32, 20), the box spans x 84 to 116 and y 40 to 60.
        mCollisionRegion.SetMinMax(position.x - size.x/2.0f, position.x + size.x/2.0f, position.y - size.y/2.0f, position.y + size.y/2.0f);
        mHidden = hidden;
        mUnhidden = false;

        mAttributes = attributes;
        if (team.IsPlayer)
        {
            // Enemy colonies restored as conquered already arrive here with the player team, so
            // they are counted as player colonies the same way a live conquest counts them.
            Colony.sPlayerColonyCount++;
            if (mHidden == true)
            {
                Colony.sInitialHiddenPlayerColonyCount++;
            }
        }
        else
        {
            Colony.sInitialEnemyColonyCount++;
        }
       
        // work out the TerraformEnergy
        float t = TTMathf.Pow((mAttributes.energy + mAttributes.strength + mAttributes.speed) / 3.0f, TerraformEnergyPowerRule);
        this.mTerraformEnergy = TerraformEnergyMin + (TerraformEnergyMax - TerraformEnergyMin) * t;

        if (spawnedGroups != null && spawnedGroups.Count > 0)
            mSpawnedGroups = spawnedGroups;

        // AddEntity and NotifyPreColoniseFlora build this value back up as flora arrive.
        mMaxConcurrentFlora = 0;

        if (hidden != true)
        {
            Color[] colours = team.mColours;
            if (team.IsPlayer)
                mColourTarget = Level.LevelColour1;
            else
                mColourTarget = colours[6];
            // Each colour channel runs from 0 to 1 and is scaled to a byte, with alpha forced
            // fully opaque.
            Colony.sColoniesClut[mUID] = (((uint)255) << 24) | (uint)(mColourTarget.b * 255.0f) << 16 | (uint)(mColourTarget.g * 255.0f) << 8 | (uint)(mColourTarget.r * 255.0f);
        }
        else
        {
            Colony.sColoniesClut[mUID] = 0;
        }

        // The colony is drawn into the zone map as an ellipse inside its bounding rectangle; a
        // size of 32 gives left at position minus 16, right at left plus 32, and a squared radius
        // of 256.
        int cx = (int)position.x;
        int cy = (int)position.y;
        int left = (int)(position.x - size.x / 2.0f);
        int right = (int)(left + size.x);
        int top = (int)(position.y - size.y / 2.0f);
        int bottom = (int)(top + size.y);
        float rx2 = (int)((size.x / 2.0f) * (size.x / 2.0f));
        float ry2 = (int)((size.y / 2.0f) * (size.y / 2.0f));

        List<string> overlappers = new List<string>();

        for (int y = top; y < bottom; ++y)
        {
            // Rows and columns off the map are skipped, so colonies may extend past the edge.
            if (y < 0 || y >= Level.MapSize)
                continue;

            float dy = (float)(y - cy);
            for (int x = left; x < right; ++x)
            {
                if (x < 0 || x >= Level.MapSize)
                    continue;

                float dx = (float)(x - cx);
                bool inColony = ((dy * dy) / ry2) + ((dx * dx) / rx2) <= 1.0f;
                // In blocky mode the whole bounding rectangle is claimed; otherwise only cells
                // inside the ellipse are claimed.
                if (!ColonyBlocky && !inColony)
                    continue;

                // A cell already holding another UID is recorded as an overlap, and the later
                // colony then takes the cell over.
                int oldColoniedZoneIndex = Colony.sColonyZones[(y * Level.MapSize) + x];
                if (oldColoniedZoneIndex != 255)
                {
                    string overlappedColonyName = Colony.GetColony(oldColoniedZoneIndex).mName;
                    if (!overlappers.Contains(overlappedColonyName))
                        overlappers.Add(overlappedColonyName);
                }
                Colony.sColonyZones[(y * Level.MapSize) + x] = (byte)mUID;
            }
        }

        // Each overlapped colony is reported once, because the list skips names it already holds.
        if (overlappers.Count > 0)
        {
            foreach (string overlapper in overlappers)
            {
                TTDebug.Error("Overlapping colonies:" + name + " & " + overlapper);
            }
        }
    }

    /// <summary>
    /// Empties each colony's lists and the registries. Counters, the zone map and the colour table
    /// are reset in InitialiseLevel instead.
    /// </summary>
    public static void CleanUpLevel()
    {
        foreach (Colony colony in sColoniesList)
        {
            colony.mFloraList.Clear();
            colony.mTargetableFloraList.Clear();
            colony.mEntityList.Clear();
            colony.mSpawnedGroups.Clear();
            if (colony.mPlayerFloraSpawnList != null)
                colony.mPlayerFloraSpawnList.Clear();
        }

        sColoniesByName.Clear();
        sColoniesList.Clear();

        Colony.sPlayerInColony = null;
    }

    /// <summary>
    /// Handles the player ship crossing colony borders and then advances each colony's colour fade.
    /// </summary>
    public static void FixedUpdate(float time)
    {
        // update the player
        Colony playerInColony = GetColony(App.sGame.mPlayerShip.mPosition);
        // Callbacks fire only when the zone map gives a different colony from the last tick;
        // moving inside one colony triggers nothing.
        if (playerInColony != Colony.sPlayerInColony)
        {
            if (Colony.sPlayerInColony != null && Level.sScript.FuncExists("OnColonyExit"))
            {
                // Param.Colony is the input to each callback, so it is set just before each call.
                TTScript.Set("Param.Colony", Colony.sPlayerInColony.mName);
                Level.sScript.Call("OnColonyExit", false);
            }

            Colony.sPlayerInColony = playerInColony;
            if (Colony.sPlayerInColony != null)
            {
                if (Level.sScript.FuncExists("OnColonyEnter"))
                {
                    TTScript.Set("Param.Colony", Colony.sPlayerInColony.mName);
                    // FirstTime is read before mEncounteredPlayer is set below, which is why this
                    // call has to come first.
                    TTScript.Set("Param.FirstTime", Convert.ToString(Colony.sPlayerInColony.mEncounteredPlayer == false)); 
                    TTScript.Set("Param.Owner", Colony.sPlayerInColony.mTeam.mName);
                    
                    Level.sScript.Call("OnColonyEnter", false);
                }

                if (Colony.sPlayerInColony.mVortex != null)
                {
                    if (Colony.sPlayerInColony.mVortex.IsLocked)
                    {
                        HudManager.AddMessage("TEXT_COLONY_VORTEX_DEFENDER");
                    }
                }

                // First visit only: counts a discovery, shows artifact messages and reveals a
                // hidden colony.
                if (Colony.sPlayerInColony.mEncounteredPlayer == false)
                {
                    Colony.sPlayerInColony.mEncounteredPlayer = true; 

                    if (Colony.sPlayerInColony.IsPlayer)
                    {
                        // Only a player colony that is still hidden counts as a discovery, which
                        // bumps the counter that PlayerDiscoveredAllColonies compares.
                        if (Colony.sPlayerInColony.mHidden is Boolean && (Boolean)Colony.sPlayerInColony.mHidden == true)
                        {
                            Colony.sDiscoveredPlayerColonyCount++;
                            TTScript.Set("Param.DiscoveredPlayerColonyCount", sDiscoveredPlayerColonyCount);

                            App.sStateManager.Set(StateManager.StateID.PlayerDiscoveredColony, false);
                            TTEventManager.BroadcastEvent("OnColonyDiscover", Colony.sPlayerInColony, null);

                            if (Level.sScript.FuncExists("OnColonyDiscovered"))
                            {
                                TTScript.Set("Param.Colony", Colony.sPlayerInColony.mName);
                              
                                Level.sScript.Call("OnColonyDiscovered", false);
                            }
                        }
                    }

                    // if player has encountered an artefact in the colony, alert the player, and do so after the OnColonyDiscover so that message order is consistent
                    foreach (Artifact artifact in App.sArtifactManager.mArtifactList)
                    {
                        if (artifact.mState != Artifact.ArtifactStates.Free)
                            continue;
                        if (artifact.mMob == null)
                            continue;
                        if (artifact.mMob.mParentColony != Colony.sPlayerInColony)
                            continue;

                        if (Colony.sPlayerInColony.IsPlayer)
                        {
                            HudManager.AddMessage("TEXT_COLONY_ARTIFACT_PLAYER");
                        }
                        else
                        {
                            HudManager.AddMessage("TEXT_COLONY_ARTIFACT_ENEMY");
                        }
                    }

                    // Unhide runs after the messages and callbacks, so it starts the fade-in last.
                    if (Colony.sPlayerInColony.mHidden is Boolean && (Boolean)Colony.sPlayerInColony.mHidden == true)
                    {
                        Colony.sPlayerInColony.Unhide();
                    }
                }
            }
        }

        // Every colony's fade advances on every tick, whether or not the player moved.
        foreach (Colony colony in sColoniesList)
        {
            colony.FixedUpdateColony(time);
        }
    }

    /// <summary>
    /// Blends the colour-table entry from the source colour to the target colour as the remaining
    /// time falls to zero. With ColonyFadeTimer at 2 and 0.5 seconds left, t is 0.25, giving 25%
    /// source and 75% target. The pass that clamps the time to zero writes the exact target, and
    /// later ticks do nothing.
    /// </summary>
    public void FixedUpdateColony(float time)
    {
        if (mColourTransitionTime>0.0f)
        {
            mColourTransitionTime -= time;
            if (mColourTransitionTime < 0.0f)
            {
                mColourTransitionTime = 0.0f;
            }

            float t = mColourTransitionTime / ColonyFadeTimer;

            float r = mColourSource.r*t + mColourTarget.r*(1.0f-t);
            float g = mColourSource.g*t + mColourTarget.g*(1.0f-t);
            float b = mColourSource.b*t + mColourTarget.b*(1.0f-t);
            float a = mColourSource.a*t + mColourTarget.a*(1.0f-t);

            sColoniesClut[mUID] = ((uint)(a*255.0f) << 24) | ((uint)(b*255.0f) << 16) | ((uint)(g*255.0f) << 8) | (uint)(r*255.0f); // bgr

            sColoniesClutChanged = true;
        }
    }

    /// <summary>
    /// Shows each colony's label, name, attributes, targetable flora count and non-flora entity
    /// count, marked Activated or Dormant by mEncounteredPlayer, when colony debug rendering is on.
    /// </summary>
    public static void RenderDebug()
    {
        App.sDrawing.SetLayer(Drawing.Layers.ForegroundDebugFg);

        foreach (Colony colony in sColoniesList)
        {
            if (App.sDebugRenderOptions.Enabled && App.sDebugRenderOptions.Colonies)
            {
                string txt2 = string.Format("~Cg~En:~Cw~{0:F2} ~Cg~St:~Cw~{1:F2} ~Cg~Sp:~Cw~{2:F2}\n~Cg~Flora:~Cw~{3} ~Cg~Entities:~Cw~{4}",
                                            colony.mAttributes.energy,
                                            colony.mAttributes.strength,
                                            colony.mAttributes.speed,
                                            colony.mTargetableFloraList.Count,
                                            colony.mEntityList.Count);

                App.sDrawing.DebugText(colony.mLabel + " ~Cr~(" + colony.mName + ")\n" + txt2 + (colony.mEncounteredPlayer ? " Activated" : " ~Cd~Dormant"),
                                       Drawing.CoordSystems.Game, colony.mPosition, Drawing.Anchor.Center | Drawing.Anchor.Middle);
            }
        }
    }

    /// <summary>
    /// Only acts on a colony that is hidden. It makes the colony visible, records it for SaveGame,
    /// and fades from a transparent copy of the owner's colour to the opaque colour over
    /// ColonyFadeTimer.
    /// </summary>
    public void Unhide()
    {
        if (mHidden is Boolean && (Boolean)mHidden == true)
        {
            this.mHidden = false;
            this.mUnhidden = true;

            Color[] colours = mTeam.mColours;
            if (mTeam.IsPlayer)
                mColourTarget = Level.LevelColour1;
            else
                mColourTarget = colours[6];
            mColourSource = mColourTarget;
            mColourSource.a = 0.0f;
            mColourTransitionTime = ColonyFadeTimer;
        }
    }

    /// <summary>
    /// An index at or past the list count gives null, so the empty-cell marker 255 maps to no
    /// colony while there are fewer than 256 colonies.
    /// </summary>
    public static Colony GetColony(int index)
    {
        if (index < sColoniesList.Count)
            return sColoniesList[index];
        return null;
    }

    /// <summary>
    /// An unknown name logs an error and returns null rather than throwing.
    /// </summary>
    public static Colony GetColony(string name)
    {
        Colony colony;
        Colony.sColoniesByName.TryGetValue(name, out colony);
        if (colony == null)
        {
            TTDebug.Error("Colony does not exist: " + name);
            return null;
        }
        return colony;
    }

    /// <summary>
    /// Returns null for points outside every colony, because those cells hold 255.
    /// </summary>
    public static Colony GetColony(Vector2 point)
    {
        int index = GetColonyZoneIndex(point);
        return GetColony(index);
    }

    /// <summary>
    /// The coordinates are truncated to whole cells and clamped to the fixed 0 to 511 map; for
    /// example, (-3.7, 600) becomes cell (0, 511).
    /// </summary>
    public static int GetColonyZoneIndex(Vector2 point)
    {
        int x = ((int)point.x * Level.MapSize) / Level.MapSize;
        int y = ((int)point.y * Level.MapSize) / Level.MapSize;
        if (x < 0)
            x = 0;
        else if (x > 511)
            x = 511;
        if (y < 0)
            y = 0;
        else if (y > 511)
            y = 511;
        return Colony.sColonyZones[(y * Level.MapSize) + x];
    }

    /// <summary>
    /// Uses the same shape rule as the zone map. Blocky mode uses a rectangle that includes its low
    /// edges and excludes its high edges; otherwise it uses the ellipse test. For a 32 by 20 colony
    /// at (100, 50), the point (112, 50) gives 144 / 256 = 0.5625, which is at most 1, so it is
    /// inside.
    /// </summary>
    public bool IsInColony(Vector2 point)
    {
        float halfSizeX = mSize.x / 2.0f;
        float halfSizeY = mSize.y / 2.0f;

        if (Colony.ColonyBlocky)
        {
            if (point.x < mPosition.x - halfSizeX || point.x >= mPosition.x + halfSizeX ||
                point.y < mPosition.y - halfSizeY || point.y >= mPosition.y + halfSizeY)
            {
                return false;
            }
            return true;
        }
        
        float rx2 = halfSizeX * halfSizeX;
        float ry2 = halfSizeY * halfSizeY;
    
        Vector2 dp = point - mPosition;
        bool inColony = ((dp.y * dp.y) / ry2) + ((dp.x * dp.x) / rx2) <= 1.0f;
        return inColony;
    }

    /// <summary>
    /// Same test as IsInColony, applied to the flora spawn area.
    /// </summary>
    public bool IsInColonyFloraSpawnArea(Vector2 point)
    {
        float halfSizeX = mFloraSpawnSize.x / 2.0f;
        float halfSizeY = mFloraSpawnSize.y / 2.0f;

        if (Colony.ColonyBlocky)
        {
            if (point.x < mFloraSpawnPosition.x - halfSizeX || point.x >= mFloraSpawnPosition.x + halfSizeX ||
                point.y < mFloraSpawnPosition.y - halfSizeY || point.y >= mFloraSpawnPosition.y + halfSizeY)
            {
                return false;
            }
            return true;
        }

        float rx2 = halfSizeX * halfSizeX;
        float ry2 = halfSizeY * halfSizeY;

        Vector2 dp = (point - mFloraSpawnPosition);
        bool inColony = ((dp.y * dp.y) / ry2) + ((dp.x * dp.x) / rx2) <= 1.0f;
        return inColony;
    }


    /// <summary>
    /// Places a flora within the spawn area, away from existing flora. It makes up to 8 rounds of
    /// up to 20 random samples, and each round shrinks the spacing by a factor of 0.65 (1, 0.65,
    /// 0.4225 and so on). If every round fails, the flora falls back to the spawn centre.
    /// </summary>
    public void FindFloraGrowPositionAngle(Flora flora)
    { 
        float halfSizeX = mFloraSpawnSize.x / 2.0f;
        float halfSizeY = mFloraSpawnSize.y / 2.0f;
        float rx2 = halfSizeX * halfSizeX;
        float ry2 = halfSizeY * halfSizeY;

        float relaxation = 1.0f;
        // Keeps candidates at least 4 cells inside the map edges.
        Vector2 minMax = new Vector2(4f, Level.MapSize - 4f);       
        int attempts = 0;
        do
        {
            // The base spacing shrinks as the colony fills up; a 22.4 spawn area with 6 flora
            // gives 22.4 / 10 = 2.24, raised to the species' planted area if that is larger.
            float max = TTMathf.Max(mFloraSpawnSize.x, mFloraSpawnSize.y);
            max /= mFloraList.Count + 4;
            max = TTMathf.Max(max, flora.mSpecies.PlantedArea);

            // find a position within the spawn area, that has no other flora closer than the closest planted area
            int maxAttempts = 20;
            while (maxAttempts-- > 0)
            {
                flora.mPosition = new Vector2(mFloraSpawnPosition.x + App.sRandom.Range(-halfSizeX, halfSizeX),
                                mFloraSpawnPosition.y + App.sRandom.Range(-halfSizeY, halfSizeY));           
                
                flora.mPosition.x = TTMathf.Clamp(flora.mPosition.x, minMax.x, minMax.y);
                flora.mPosition.y = TTMathf.Clamp(flora.mPosition.y, minMax.x, minMax.y); 

                if (!Colony.ColonyBlocky)
                {
                    Vector2 dp = (flora.mPosition - mFloraSpawnPosition);
                    bool inColony = ((dp.y * dp.y) / ry2) + ((dp.x * dp.x) / rx2) <= 1.0f;
                    if (!inColony)
                    {
                        // Samples that land in the rectangle but outside the ellipse give back
                        // their attempt, so they do not use up the 20 tries.
                        maxAttempts++;
                        continue;
                    }
                }

                // From the fourth round on, the flag passed here becomes true. Only candidates
                // this call accepts go on to the spacing check.
                if (flora.FindGrowPositionAngle(this, attempts >= 3, 0))
                {
                    bool goOn = true;
                    foreach (Flora you in mFloraList)
                    {
                        float dx = flora.mPosition.x - you.mPosition.x;
                        float dy = flora.mPosition.y - you.mPosition.y;
                        float dpowerOf2 = dx * dx + dy * dy;
                        float area = TTMathf.Max(max, you.mSpecies.PlantedArea); 
                        // Squared distances are compared, so no square root is needed; each
                        // neighbour enforces the larger of the base spacing and its own planted
                        // area.
                        float planantedAreaPowerOf2 = area * relaxation * area * relaxation;
                        if (dpowerOf2 < planantedAreaPowerOf2)
                        {
                            goOn = false;
                            break;
                        }
                    }

                    if (goOn)
                        return;
                }
            } // if we reach this then we did not find a spot inside the spawn area

            // relax the plant spacing
            attempts++;
            relaxation *= 0.65f;                
        }
        while (attempts < 8); // try for 8 loops, each slightly relaxed then fallback to spawn position

        flora.mPosition = mFloraSpawnPosition;
        TTDebug.Error("FindFloraGrowPositionAngle couldn't find an empty space in colony:" + mName);
    }

    /// <summary>
    /// Tries 20 random points in the colony's bounding rectangle and keeps the first one that is
    /// inside the colony shape and clear of scenery. If none qualifies, it returns the centre.
    /// </summary>
    public Vector2 GetEmptySpace()
    {
        Vector2 result;

        float halfSizeX = mSize.x / 2.0f;
        float halfSizeY = mSize.y / 2.0f;
        int maxAttempts = 20;
        while (maxAttempts-- > 0)
        {
            result.x = App.sRandom.Range(-halfSizeX, halfSizeX);
            result.y = App.sRandom.Range(-halfSizeY, halfSizeY);
            result += mPosition;

            if (DistanceField.IsInScenery(result, -4.0f) == false && IsInColony(result))
            {
                return result;
            }
        }

        return mPosition;
    }

    /// <summary>
    /// Flora go into the flora list, targetable ones also into the targetable list, and spawners
    /// register with the tracker for their leaf mob. Every other entity goes into the entity list.
    /// All of them get this colony as their parent.
    /// </summary>
    public void AddEntity(Entity entity)
    {
        if (entity is Flora)
        {
            Flora flora = (Flora)entity;
            mFloraList.Add(flora);

            if (flora.mSpecies.Targetable)
            {
                mTargetableFloraList.Add(flora);
                // A high-water mark, so removals never lower it.
                mMaxConcurrentFlora = Tuna.TTMathf.Max(mMaxConcurrentFlora, mTargetableFloraList.Count);
            }

            if (flora.mSpecies.Spawner)
            {
                Mob leafType = flora.mLeafType;
                AIGroupTracker group;
                // A tracker supplied by a SpawnMax token is kept; otherwise one is created here
                // with the global SpawnMax, the same way GetGroup does.
                if (!mSpawnedGroups.TryGetValue(leafType, out group))
                {
                    if (SpawnMax == 0)
                        TTDebug.Error("Colony SpawnMax is zero for Type: " + leafType.mTypeName);

                    group = new AIGroupTracker(SpawnMax);
                    mSpawnedGroups.Add(leafType, group);
                }

                group.AddFlora(mSpawnRateMultiplierRange, true);
            }
        }
        else
        {
            mEntityList.Add(entity);
        }

        entity.mParentColony = this;
    }

    /// <summary>
    /// Undoes AddEntity. When an enemy colony that has held targetable flora loses its last one
    /// during play, it passes to the player.
    /// </summary>
    public void RemoveEntity(Entity entity)
    {
        if (entity is Flora)
        {
            Flora flora = (Flora)entity;
            mFloraList.Remove(flora);

            if (flora.mSpecies.Targetable)
            {
                mTargetableFloraList.Remove(flora);
            }

            if (flora.mSpecies.Spawner)
            {
                Mob leafType = flora.mLeafType;
                AIGroupTracker group;
                // The spawner's tracker is expected to exist, because AddEntity created it for the
                // same leaf type.
                mSpawnedGroups.TryGetValue(leafType, out group);
             
                group.RemoveFlora(mSpawnRateMultiplierRange);
            }

            // ChangeOwner switches the team to the player, so later removals cannot trigger a
            // second conquest.
            if (App.sGame.mState == Game.States.Playing && !mTeam.IsPlayer && mMaxConcurrentFlora > 0 && mTargetableFloraList.Count == 0)
            {
                ChangeOwner();
            }
        }
        else
        {
            mEntityList.Remove(entity);
        }

        entity.mParentColony = null;
    }

    /// <summary>
    /// Raises the flora high-water mark ahead of time for a targetable species, which both enables
    /// conquest and increases the flora planted by ChangeOwner.
    /// </summary>
    public void NotifyPreColoniseFlora(FloraSpecies species)
    {
        if (species.Targetable)
            mMaxConcurrentFlora++;
    }

    /// <summary>
    /// Each entry is a token array that PlantPlayerFlora later passes to Flora.SpawnFlora; the list
    /// is created only when first needed.
    /// </summary>
    public void AddPlayerFloraSpawn(string[] floraSpawn)
    {
        if (mPlayerFloraSpawnList == null)
            mPlayerFloraSpawnList = new List<string[]>();
        mPlayerFloraSpawnList.Add(floraSpawn);
    }

    /// <summary>
    /// Hands the colony to the player in a fixed order. It notifies entities, switches the team and
    /// counters, starts a fade to the level colour, retags flora and grass, plants player flora,
    /// scatters terraform energy, and then fires the script, the state and the event, and unlocks
    /// the vortex.
    /// </summary>
    public void ChangeOwner()
    {
        mColonised = true;

        // copy list so we can safely remove
        Entity[] colonyEntitiesArray = mEntityList.ToArray();
        foreach (Entity entity in colonyEntitiesArray)
        {
            entity.OnColonised();
        }

        // Every later step sees the player team, including SetTeam on each flora and the planting
        // below.
        this.mTeam = Team.GetTeam("Player");

        Colony.sPlayerColonyCount++;
        Colony.sConqueredColonyCount++;
        TTScript.Set("Param.PlayerColonyCount", Colony.sPlayerColonyCount); 
        TTScript.Set("Param.ConqueredColonyCount", Colony.sConqueredColonyCount);

        mColourSource = mColourTarget;
        mColourTarget = Level.LevelColour1;
        // The fade starts from the previous owner's colour because the source takes the old target
        // before the target is replaced.
        this.mColourTransitionTime = ColonyFadeTimer;

        foreach (Flora flora in mFloraList)
        {
            flora.SetTeam(mTeam);
        }
        App.sGrassManager.ChangeOwner(this);

        // Plants as many flora as the colony's targetable high-water mark.
        PlantPlayerFlora(mMaxConcurrentFlora);

        if (mTerraformEnergy > 0.0f)
        {
            // The energy is split evenly over random empty spots; an energy of 20 with 4 chunks
            // drops four amounts of 5.
            for (int i = 0; i < TerraformEnergyChunks; ++i)
            {
                Vector2 pos = GetEmptySpace();
                App.sEnergyManager.AddEnergy(pos, mTerraformEnergy/TerraformEnergyChunks);
            }
        }

        // fire script
        if (Level.sScript.FuncExists("OnColonise"))
        {
            TTScript.Set("Param.Colony", mName);

            Level.sScript.Call("OnColonise", false);
        }

        App.sStateManager.Set(StateManager.StateID.PlayerConqueredColony, false);
        TTEventManager.BroadcastEvent("OnColonise", this, null); 

        if (mVortex != null && mVortex.IsLocked == true)
        {
            mVortex.Unlock(null);
        }
    }

    /// <summary>
    /// Runs the colony's scripted spawn entries first, then plants floraToSpawn flora picked at
    /// random from the level's player flora names, each placed by the colony planting finder.
    /// </summary>
    public void PlantPlayerFlora(int floraToSpawn)
    {
        if (mPlayerFloraSpawnList != null)
        {
            foreach (string[] floraSpawn in mPlayerFloraSpawnList)
            {
                Flora.SpawnFlora(floraSpawn, false);
            }
        }

        string[] playerCivFlora = TTScript.Get("Level.Player.Flora").Strings;
        for (int i = 0; i < floraToSpawn; ++i)
        {
            string floraName = playerCivFlora[App.sRandom.Rand(playerCivFlora.Length)];
            Flora flora = (Flora)App.sMobManager.Create("Flora");
            flora.Activate(floraName, Flora.PlantFinder.Colony | Flora.PlantFinder.Angle, mAttributes, Vector2.zero, 0.0f, this, mTeam);
        }
    }

    /// <summary>
    /// Builds a MapSize by MapSize alpha mask of all colonies. It uses the same ellipse or
    /// rectangle rule as Activate, with each colony shrunk by 6 cells in width and height, so a
    /// size of 32 is treated as 26 and left becomes position minus 13.
    /// </summary>
    public static byte[] GenerateColonyMask()
    {
        byte[] mask = new byte[Level.MapSize * Level.MapSize];
        for (int i = 0; i < mask.Length; i++)
            mask[i] = 255;

        foreach (Colony colony in Colony.sColoniesList)
        {
            Vector2 size = colony.mSize;

            size.x -= 6.0f;
            size.y -= 6.0f;

            int cx = (int)colony.mPosition.x;
            int cy = (int)colony.mPosition.y;
            int left = (int)(colony.mPosition.x - size.x / 2.0f);
            int right = (int)(left + size.x);
            int top = (int)(colony.mPosition.y - size.y / 2.0f);
            int bottom = (int)(top + size.y);
            float rx2 = (int)((size.x / 2.0f) * (size.x / 2.0f));
            float ry2 = (int)((size.y / 2.0f) * (size.y / 2.0f));

            for (int y = top; y < bottom; ++y)
            {
                if (y < 0 || y >= Level.MapSize)
                    continue;
                float dy = (float)(y - cy);
                for (int x = left; x < right; ++x)
                {
                    if (x < 0 || x >= Level.MapSize)
                        continue;
                    float dx = (float)(x - cx);
                    bool inColony = ((dy * dy) / ry2) + ((dx * dx) / rx2) <= 1.0f;
                    if (!Colony.ColonyBlocky && !inColony)
                        continue;
                    mask[(y * Level.MapSize) + x] = (byte)colony.mUID;
                }
            }
        }
        
        // Cells covered by any colony get ColonyAlpha and all others get 0; the UIDs stored in the
        // mask are only used to tell covered cells from empty ones.
        byte[] alphaChannel = new byte[Level.MapSize*Level.MapSize];
        for (int i = 0; i < mask.Length; i++)
        {
            if (mask[i] != 255)
                alphaChannel[i] = Colony.ColonyAlpha;
            else
                alphaChannel[i] = 0;
        }

        // When blur is on, the alpha channel is blurred with a scratch buffer of the same size
        // before it is returned.
        if (Colony.ColonyBlur == true)
        {
            byte[] workingMemory = new byte[Level.MapSize*Level.MapSize];
            MapEffectManager.GaussianBlurFast(alphaChannel, workingMemory, Level.MapSize); 
        }
        
        return alphaChannel;
    }

    /// <summary>
    /// A prototype with no tracker has no limit, so it can always spawn.
    /// </summary>
    public bool CanSpawnType(Mob mobPrototype)
    {
        AIGroupTracker group;
        if (!mSpawnedGroups.TryGetValue(mobPrototype, out group))
            return true;

        return !group.IsFull; 
    }

    /// <summary>
    /// Creates a tracker on demand for a prototype the colony has not seen, capped by the global
    /// SpawnMax, and returns a free group from it.
    /// </summary>
    public AIGroup GetGroup(Mob mobPrototype)
    {
        AIGroupTracker group;
        if (!mSpawnedGroups.TryGetValue(mobPrototype, out group))
        {
            if (SpawnMax == 0)
                TTDebug.Error("Colony SpawnMax is zero for Type: " + mobPrototype.mTypeName);

            group = new AIGroupTracker(SpawnMax); 
            mSpawnedGroups.Add(mobPrototype, group);
        }

        return group.GetFreeGroup();
    }

    /// <summary>
    /// Expects a tracker to exist already, created either by AddEntity, GetGroup or a SpawnMax
    /// token.
    /// </summary>
    public float GetSpawnRateMultipler(Mob mobPrototype)
    {
        AIGroupTracker group;
        mSpawnedGroups.TryGetValue(mobPrototype, out group);
        return group.mSpawnRateMultiplier;
    }

    /// <summary>
    /// Rebuilds the "Colonies" node from scratch and writes the name of each player-team colony
    /// that was conquered or revealed. Enemy colonies are never written, and ColonyCB checks only
    /// whether a name is present.
    /// </summary>
    public static void SaveGame()
    {
        TTSetting root = App.sGame.mLevelManager.GetSaveRoot(false);
        root.Delete("Colonies");
        Colony.mColonySaveRoot = root.Set("Colonies", "0");

        foreach (Colony colony in Colony.sColoniesList)
        {
            if (colony.mTeam.IsPlayer == true)
            {
                if (colony.mColonised == true || colony.mUnhidden == true)
                {
                    Colony.mColonySaveRoot.Set(colony.mName, "true");
                }
            }
        }
    }

    /// <summary>
    /// Colonies restored as conquered get their player flora replanted, using whatever high-water
    /// mark the loaded flora have built up.
    /// </summary>
    public static void LoadGame()
    {
        foreach (Colony colony in Colony.sColoniesList)
        {
            if (colony.mColonised == true)
            {
                colony.PlantPlayerFlora(colony.mMaxConcurrentFlora);
            }
        }
    }

    /// <summary>
    /// Parses the keyword's tokens as a key followed by a fixed number of values, with keys matched
    /// case-insensitively; an unknown key throws. A value that fails to parse becomes 0, not the
    /// default, because TryParse writes zero on failure.
    /// </summary>
    private static void ColonyCB(string[] parameters)
    {
        // defaults
        string name = null;
        Team team = null;
        Vector2 position = new Vector2(256.0f, 256.0f);
        Vector2 size = new Vector2(32.0f, 32.0f);
        float floraSpawnArea = FloraSpawnAreaDefault;
        bool hasFloraSpawnPosition = false;
        // Only a placeholder; unless a FloraSpawnPosition token is given, it is replaced by the
        // colony position after parsing.
        Vector2 floraSpawnPosition = size;
        Attributes attributes = new Attributes( 0.5f, 0.5f, 0.5f ); 
        Dictionary<Mob, AIGroupTracker> spawnedGroups = new Dictionary<Mob, AIGroupTracker>();
        string label = null;
        // A negative value means none was given, so only a non-negative TerraformEnergy overrides
        // the value Activate computes.
        float terraformEnergy = -1.0f;
        Vector2 spawnRateMultiplierRange = Vector2.one;
        bool? hidden = null;
        string vortexName = null;

        //Parse
        for (int i = 0; i < parameters.Length; i++)
        {
            string token = parameters[i];
            
            if (String.Compare(token, "Name", true) == 0)
            {
                name = parameters[++i];
            }
            else if (String.Compare(token, "Team", true) == 0)
            {
                team = Team.GetTeam(parameters[++i]);
            }
            else if (String.Compare(token, "Position", true) == 0)
            {
                float.TryParse(parameters[++i], out position.x);
                float.TryParse(parameters[++i], out position.y);
            }
            else if (String.Compare(token, "Size", true) == 0)
            {
                float.TryParse(parameters[++i], out size.x);
                float.TryParse(parameters[++i], out size.y);
            }
            else if (String.Compare(token, "FloraSpawnPosition", true) == 0)
            {
                float.TryParse(parameters[++i], out floraSpawnPosition.x);
                float.TryParse(parameters[++i], out floraSpawnPosition.y);
                hasFloraSpawnPosition = true;
            }
            else if (String.Compare(token, "FloraSpawnArea", true) == 0)
            {
                float.TryParse(parameters[++i], out floraSpawnArea);           
            }
            else if (String.Compare(token, "FloraSpawnSize", true) == 0)
            {
                // Skips the two values of this retired key, so the tokens after it still parse
                // correctly.
                i += 2;
                TTDebug.Warning("FloraSpawnSize deprecated and ignored. Use FloraSpawnArea:<fraction> instead.");
            }
            else if (String.Compare(token, "Attributes", true) == 0)
            {
                float.TryParse(parameters[++i], out attributes.energy);
                float.TryParse(parameters[++i], out attributes.strength);
                float.TryParse(parameters[++i], out attributes.speed);
            }
            else if (String.Compare(token, "SpawnMax", true) == 0)
            {
                Mob prototype;
                App.sMobPrototypeManager.GetPrototype(parameters[++i], out prototype, true);

                int max;
                int.TryParse(parameters[++i], out max); 
                // Adding the same prototype twice throws, because Dictionary.Add rejects a
                // duplicate key.
                spawnedGroups.Add(prototype, new AIGroupTracker(max)); 
            }
            else if (String.Compare(token, "Label",true) == 0)
            {
                label = parameters[++i];
            }
            else if (String.Compare(token, "TerraformEnergy", true) == 0)
            {
                float.TryParse(parameters[++i], out terraformEnergy);
            }
            else if (String.Compare(token, "SpawnRateMultiplier", true) == 0)
            {
                // Sets only the upper end, leaving the lower end at 1.
                float.TryParse(parameters[++i], out spawnRateMultiplierRange.y);
            }
            else if (String.Compare(token, "SpawnRateMultiplierRange", true) == 0)
            {
                float.TryParse(parameters[++i], out spawnRateMultiplierRange.x);
                float.TryParse(parameters[++i], out spawnRateMultiplierRange.y);
            }
            else if (String.Compare(token, "Hidden", true) == 0)
            {
                bool value;
                bool.TryParse(parameters[++i], out value);
                hidden = value;
            }
            else if (String.Compare(token, "Vortex", true) == 0)
            {
                vortexName = parameters[++i];
            }
            else
            {
                throw new Exception("Unknown Parameter:" + token);
            }
        }

        // default the flora spawn position to the colony position
        if (!hasFloraSpawnPosition)
            floraSpawnPosition = position;

        // The spawn area is the colony size scaled by the fraction, for example 32 by 32 at 0.7
        // becomes 22.4 by 22.4.
        Vector2 FloraSpawnAreaZone = size * floraSpawnArea;

        // make sure both a name and a team were given
        if (name == null || team == null)
        {
            throw new Exception("No Name or Team parameter provided");
        }

        // restore the saved state if the player already conquered or discovered this colony
        bool conqueredColony = false;
        bool hasArtefact = false;
        bool hiddenButPlayers = false;
        TTSetting savedArtefectConquedPlayer; 
        // A saved name means the player already took or found this colony. An enemy colony is
        // rebuilt as a conquered player colony, with the same counter increments ChangeOwner would
        // make. A player colony counts as discovered, and as hidden if it was not already declared
        // hidden, so the discovered and hidden totals stay paired.
        if (mColonySaveRoot.GetFast(name, out savedArtefectConquedPlayer))
        {
            if (team.IsPlayer == false)
            {
                conqueredColony = true;
                team = Team.GetTeam("Player");
                Colony.sInitialEnemyColonyCount++;
                Colony.sConqueredColonyCount++;
                // Activate would count a hidden one as a hidden player colony, so that count is
                // offset here.
                if (hidden == true)
                    Colony.sInitialHiddenPlayerColonyCount--;
            }
            else
            {
                Colony.sDiscoveredPlayerColonyCount++;
                if (hidden == null || (Boolean)hidden == false)
                    Colony.sInitialHiddenPlayerColonyCount++;
                hiddenButPlayers = true;
            }
            hasArtefact = true;
        }

        // create
        Colony colony = new Colony();
        // Activate must run after the team and counters are adjusted, because it counts the colony
        // by the team it is given.
        colony.Activate(name, team, position, size, floraSpawnPosition, FloraSpawnAreaZone, attributes, spawnedGroups, hidden);

        if (hiddenButPlayers)
        {
            colony.mUnhidden = true; // player colonies already discovered in a saved game stay discovered
        }

        if (label == null)
            label = Game.GenerateLabel(Game.LabelGenerator.Colony, new Random((int)(position.x + position.y) + Level.Seed));
        colony.mLabel = label;

        if (terraformEnergy >= 0.0f)
            colony.mTerraformEnergy = terraformEnergy;

        colony.mSpawnRateMultiplierRange = spawnRateMultiplierRange;
        colony.mColonised = conqueredColony;

        // Restored colonies skip the first-visit handling and fade to the level colour.
        if (hasArtefact)
        {
            colony.mEncounteredPlayer = true;
            colony.mHidden = false;
            colony.mColourSource = colony.mColourTarget;
            colony.mColourTarget = Level.LevelColour1;
            colony.mColourTransitionTime = ColonyFadeTimer;
        }

        if (vortexName != null)
        {
            // The vortex is looked up by name and locked if it is not already locked; FixedUpdate
            // reports a locked vortex on entry, and ChangeOwner unlocks it.
            colony.mVortex = (Vortex)App.sMobManager.FindMob(vortexName);

            if ((colony.mVortex != null) && !colony.mVortex.IsLocked)
            {
                colony.mVortex.LockUnlessUnlocked(null);
            }
        }
    }
}
