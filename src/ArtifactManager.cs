/*
 * Registers script keyword handlers that build a name-keyed table of artifacts while the artifacts
 * config is parsed, then on each level reads per-artifact settings and rebuilds a list indexed by
 * artifact type. AddArtifact creates an artifact and makes it current. The ArtifactAffects and
 * ArtifactIgnores lines that follow attach to that current artifact, so they must come after an
 * AddArtifact. GiveArtifacts and EquipArtifacts pass names straight to the player state. NewGame
 * resets each artifact and clears the two affect lists. CleanUpLevel deactivates a snapshot of the
 * active artifacts and then clears the artifact mob group.
 */
using System;
using System.Collections.Generic;

public class ArtifactManager
{
    /// <summary>
    /// Owns every artifact created by AddArtifactCB, keyed by its exact name string; a second
    /// AddArtifact with the same name throws instead of replacing the entry.
    /// </summary>
    private Dictionary<string, Artifact> mArtifacts;

    public List<Artifact> mArtifactList;
    /// <summary>
    /// Written only by AddArtifactCB and read by the Affects/Ignores callbacks, so those keywords
    /// always modify the most recently added artifact.
    /// </summary>
    private Artifact mCurrentArtifact;

    /// <summary>
    /// a global list of artifacts that are affecting F.I.S.H.:
    /// affects behaviour or targeting modules.
    /// Rebuilt when an artifact deactivates, and may need to toggle
    /// another artifact:
    /// e.g. Avoid artifact deactivated may need to restore Defend
    /// targeting if a Defend artifact is active
    /// </summary>
    public List<Artifact> mAffectBehaviour;
    public List<Artifact> mAffectTargeting;

    /// <summary>
    /// list of active artifacts
    /// </summary>
    public List<Artifact> mActiveArtifacts;

    /// <summary>
    /// CollectDistance and CollectSpeed are read from the "Core" settings block in InitialiseLevel.
    /// ArtifactMob compares its squared distance to a tree tip against CollectDistance squared, and
    /// moves at CollectSpeed until it is inside that distance.
    /// </summary>
    public float CollectDistance { get; set; }
    public float CollectSpeed { get; set; }

    /// <summary>
    /// Keyword delegates are registered here so they already exist when InitialiseApp loads the
    /// config that invokes them.
    /// </summary>
    public ArtifactManager()
    {
        TTScript.AddKeywordDelegate("AddArtifact", AddArtifactCB);
        TTScript.AddKeywordDelegate("ArtifactAffects", ArtifactAffectsCB);
        TTScript.AddKeywordDelegate("ArtifactIgnores", ArtifactIgnoresCB);
        TTScript.AddKeywordDelegate("GiveArtifacts", GiveArtifactsCB);
        TTScript.AddKeywordDelegate("EquipArtifacts", EquipArtifactsCB);
        mArtifacts = new Dictionary<string, Artifact>(32);
        mArtifactList = new List<Artifact>(32);
        mAffectBehaviour = new List<Artifact>();
        mAffectTargeting = new List<Artifact>();
        mActiveArtifacts = new List<Artifact>();
    }


    public void InitialiseApp()
    {
        mCurrentArtifact = null;
        // Parsing the config runs the registered keyword callbacks, which fill mArtifacts.
        // Clearing mCurrentArtifact on both sides of the load keeps a stale artifact from
        // receiving Affects/Ignores lines outside this load.
        App.sGlobalParser.Load("/Application/Settings/Artifacts.cfg", false);
        mCurrentArtifact = null;
    }


    public void NewGame()
    {
        foreach (Artifact artifact in mArtifacts.Values)
        {
            artifact.NewGame();
        }
        mAffectBehaviour.Clear();
        mAffectTargeting.Clear();
    }



    /// <summary>
    /// Initialises list of artifacts with the settings for the current level
    /// </summary>
    public void InitialiseLevel()
    {
        mArtifactList.Clear();

        // The manager reads its own fields from the "Core" sub-block, and each artifact reads the
        // sub-block named after it.
        TTSetting artifactSettings = TTScript.Get("Artifact");
        TTSetting coreSettings;
        artifactSettings.GetFast("Core", out coreSettings);
        TTScript.ReadSettings(this, coreSettings);

        foreach (Artifact artifact in mArtifacts.Values)
        {
            artifactSettings.GetFast(artifact.mName, out artifact.mSetting);
            TTScript.ReadSettings(artifact, artifact.mSetting);
            artifact.InitialiseLevel();
            // This first pass gives the list one slot per artifact, in dictionary order; the next
            // loop overwrites slot (int)mType for each artifact. For example, artifacts enumerated
            // with types 2, 0, 1 end up in the order type0, type1, type2. This relies on the types
            // being distinct values from 0 to count minus one; an index outside that range throws.
            mArtifactList.Add(artifact);
        }

        // Ensure that mArtifactList is sorted by artifact type.
        // Artifact type is set in data files, but this sorts out any out of order entries
        // that do not match the enum in Artifact.cs
        foreach (Artifact artifact in mArtifacts.Values)
        {
            mArtifactList[(int)artifact.mType] = artifact;
        }
    }


    public void CleanUpLevel()
    {
        // Deactivation iterates an array copy, so the loop is unaffected if Deactivate changes
        // mActiveArtifacts.
        Artifact[] artifactList = mActiveArtifacts.ToArray();
        foreach (Artifact artifact in artifactList)
        {
            artifact.Deactivate();
        }

        // Runs after every artifact is deactivated and drops the static mob group that
        // DoActivation adds to.
        ArtifactMob.CleanUpLevel();
    }


    public void GetArtifact(string name, out Artifact artifact)
    {
        // Leaves artifact null when no entry has this name, so callers must check the result.
        mArtifacts.TryGetValue(name, out artifact);
    }


    public string[] GetArtifactNames()
    {
        Dictionary<string, Artifact>.KeyCollection keys = mArtifacts.Keys;
        // The array is sized from the key count and filled in dictionary enumeration order, which
        // is not sorted.
        string[] names = new string[keys.Count];
        int i = 0;
        foreach (string key in keys)
        {
            names[i++] = key;
        }
        return names;
    }


    /// <summary>
    /// Parameters are keyword/value pairs matched case-insensitively, for example "Name", "X",
    /// "Type", "Bomb"; each match consumes the next entry by pre-incrementing i. Enum.Parse here is
    /// case-sensitive and throws on an unknown type name, and any other keyword throws.
    /// </summary>
    private void AddArtifactCB(string[] parameters)
    {
        string name = null;
        Artifact.ArtifactTypes type = Artifact.ArtifactTypes.Unknown;
        for (int i = 0; i < parameters.Length; ++i)
        {
            string param = parameters[i];
            if (string.Compare(param, "Name", true) == 0)
            {
                name = parameters[++i];
            }
            else if (string.Compare(param, "Type", true) == 0)
            {
                type = (Artifact.ArtifactTypes)Enum.Parse(typeof(Artifact.ArtifactTypes), parameters[++i]);
            }
            else
            {
                throw new Exception("AddArtifact: Unknown Parameter:" + param);
            }
        }
        if (name == null)
        {
            throw new Exception("AddArtifact: Name missing");
        }
        if (mArtifacts.ContainsKey(name))
        {
            throw new Exception("AddArtifact: Artifact already exists: " + type);
        }
        mCurrentArtifact = new Artifact(name, type);
        mArtifacts.Add(name, mCurrentArtifact);
        // Sets the script root to the same "Artifact" plus name path that InitialiseLevel later
        // reads this artifact's settings from.
        TTScript.SetRoot("Artifact." + name);
    }


    /// <summary>
    /// Appends every parameter to the current artifact's affected-mob list; it needs a preceding
    /// AddArtifact in the same load.
    /// </summary>
    private void ArtifactAffectsCB(string[] parameters)
    {
        for (int i = 0; i < parameters.Length; ++i)
        {
            mCurrentArtifact.mMobsAffected.Add(parameters[i]);
        }
    }


    /// <summary>
    /// Same as ArtifactAffectsCB, but fills the ignored-mob list.
    /// </summary>
    private void ArtifactIgnoresCB(string[] parameters)
    {
        for (int i = 0; i < parameters.Length; ++i)
        {
            mCurrentArtifact.mMobsIgnored.Add(parameters[i]);
        }
    }



    private void GiveArtifactsCB(string[] parameters)
    {
        for (int i = 0; i < parameters.Length; ++i)
        {
            App.sPlayerState.GiveArtifact(parameters[i]);
        }
    }




    /// <summary>
    /// Gives each named artifact before equipping it. After the loop it sets the
    /// PlayerArtifactLoadout state flag to true once, even when no names are passed.
    /// </summary>
    private void EquipArtifactsCB(string[] parameters)
    {
        for (int i = 0; i < parameters.Length; ++i)
        {
            App.sPlayerState.GiveArtifact(parameters[i]);
            App.sPlayerState.EquipArtifact(parameters[i]);
        }
        App.sStateManager.Set(StateManager.StateID.PlayerArtifactLoadout, true);
    }
}
