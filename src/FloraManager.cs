/*
 * Loads flora species from script configuration and keeps the level's lists of live and targetable
 * flora. The AddFlora script keyword only queues a type name and an optional parent.
 * InitialiseLevel then turns that queue into FloraSpecies objects: it clones the parent, then
 * applies that type's own settings through ReadConfig. This makes the order of AddFlora calls
 * matter, since a parent must already exist when its child is built. Other code finds species with
 * GetSpecies. The nearby-tree queries scan the targetable list, and Rebuild re-runs species setup
 * before rebuilding every live flora.
 */
using System;
using System.Collections.Generic;
using ZalsaLix;
using Tuna;

public class FloraManager
{
	/// <summary>
	/// One queued AddFlora request, held until InitialiseLevel builds its species.
	/// </summary>
	private class FloraTypesConfig
	{
		public string mTypeName;
		public string mParentName;
		
		public FloraTypesConfig(string type, string parentName)
		{
			mTypeName = type;
			mParentName = parentName;
		}
	}
	
	/// <summary>
	/// Built species keyed by type name; only LoadGameConfiguration empties it.
	/// </summary>
	private Dictionary<string, FloraSpecies> mSpecies;
	/// <summary>
	/// Pending AddFlora requests in call order; InitialiseLevel consumes and clears it.
	/// </summary>
	private List<FloraTypesConfig> mTypesConfigs;
	
	public List<Flora> mFloraList;
	/// <summary>
	/// Searched by GetNearbyTerraformTree and GetNearbyArtifactTree; CleanUpLevel empties it along
	/// with mFloraList.
	/// </summary>
	public List<Flora> mTargetableFloraList;
	
	public FloraManager()
	{
		// Script keywords route to the private callbacks below, which fill the pending queue and
		// trigger rebuilds.
		TTScript.AddKeywordDelegate("AddFlora", AddFloraCB);
		TTScript.AddKeywordDelegate("RebuildFlora", RebuildFloraCB);
		
		mSpecies = new Dictionary<string, FloraSpecies>(64);
		mTypesConfigs = new List<FloraTypesConfig>(64);
		
		mFloraList = new List<Flora>(128);
		mTargetableFloraList = new List<Flora>(64);
	}
	
	public void LoadGameConfiguration()
	{
		// Clears existing species and deletes the Flora setting tree before reloading, so settings
		// from an earlier load do not carry over.
		mSpecies.Clear();
		TTScript.Delete("Flora", null);
		
		App.sGlobalParser.Load("/Application/Settings/Flora.cfg", false);
	}
	
	public void InitialiseLevel()
	{
		TTSetting floraRoot = TTScript.Get("Flora");
		
		// Used to be done per Flora object instance, now do once.
		foreach(FloraTypesConfig floraTypeConfig in mTypesConfigs)
		{
			if(mSpecies.ContainsKey(floraTypeConfig.mTypeName))
			{
				// A duplicate name is reported and skipped, keeping the first definition; fresh
				// settings for an existing species only apply after LoadGameConfiguration clears
				// mSpecies.
				TTDebug.Error("Flora species already exists: " + floraTypeConfig.mTypeName);
			}
			else
			{
				FloraSpecies species;
				FloraSpecies parent;
				
				// Every species except Default inherits from Default unless a parent was named, so
				// Default must be queued first.
				if(floraTypeConfig.mParentName == null && floraTypeConfig.mTypeName != "Default")
				{
					floraTypeConfig.mParentName = "Default";
				}
				
				if(floraTypeConfig.mParentName != null)
				{
					GetSpecies(floraTypeConfig.mParentName, out parent);
			
					if(parent == null)
					{
						TTDebug.Error("Parent Species:" + floraTypeConfig.mParentName + 
									  " not defined. Ensure Parent Species is defined before this Species:" + floraTypeConfig.mTypeName);
						// A species with a missing parent is dropped entirely, not built with
						// defaults.
						continue;
					}
					
					// Starts from a copy of the parent's values, so ReadConfig only overrides the
					// keys this species sets.
					species = parent.CloneConfiguration();
				}
				else
				{
					parent = null;
					species = new FloraSpecies();
				}
					
				
				species.Initialise(floraTypeConfig.mTypeName, parent);
			    // Registered before its settings are read, so it is available as a parent to later
			    // entries in the loop.
			    mSpecies.Add(floraTypeConfig.mTypeName, species);
				
				TTSetting speciesRoot;
				
				// A species with no settings block keeps its inherited values unchanged.
				if(floraRoot.GetFast(floraTypeConfig.mTypeName, out speciesRoot))	
				{
					ReadConfig(species, speciesRoot);
				}
			}
		}
		
		// Each request is consumed once; a later InitialiseLevel or Rebuild only handles types
		// queued since.
		mTypesConfigs.Clear();
	}
	
	/// <summary>
	/// Copies each key present under the species' setting root onto the species; absent keys keep
	/// the inherited or default value.
	/// </summary>
	public void ReadConfig(FloraSpecies species, TTSetting root)
	{
		TTSetting setting;
		
		if(root.GetFast("MaxLevel", out setting))
		{
			species.MaxLevel = setting.Integer;
		}
		
		// The return value is ignored here; the null check on setting decides whether the key was
		// present.
		root.GetFast("LevelUpTimes", out setting);
	
		if(setting != null)
		{
			float[] tmpLevelUpTimes = setting.Reals;
			// Total age sums every level's time, repeating the last listed time for levels beyond
			// the array up to MaxLevel; e.g. {10, 20} with MaxLevel 4 gives 10+20+20+20 = 70.
			species.mLevelTotalAge = 0.0f;
			
			species.LevelUpTimes = new float[tmpLevelUpTimes.Length];
			
			for(int i = 0; i < tmpLevelUpTimes.Length; i++)
			{
				species.mLevelTotalAge += tmpLevelUpTimes[i];
				species.LevelUpTimes[i] = tmpLevelUpTimes[i];
			}
			
			// MaxLevel must already be set, so it is read first in this method (or inherited).
			for(int i = tmpLevelUpTimes.Length; i < species.MaxLevel; i++)
			{
				species.mLevelTotalAge += tmpLevelUpTimes[tmpLevelUpTimes.Length-1];
			}
		}

		root.GetFast("LevelGrowthTimes", out setting);
	
		if(setting != null)
		{
			float[] tmpLevelGrowthTimes = setting.Reals;
			species.LevelGrowthTimes = new float[tmpLevelGrowthTimes.Length];
			
			for(int i = 0; i < tmpLevelGrowthTimes.Length; i++)
			{
				// Each growth time is capped by that level's level-up time, so growth never
				// outlasts a level; this relies on LevelUpTimes already being in place.
				species.LevelGrowthTimes[i] = TTMathf.Min(species.GetLevelUpTime(i), tmpLevelGrowthTimes[i]);
			}
		}
		
		if(root.GetFast("LevelUpParticles", out setting))
		{
			species.LevelUpParticles = setting.Integer;
		}
		
		if(root.GetFast("Depth", out setting))
		{
			species.Depth = setting.Integer;
		}
		
		// This way we don't have to do the subtraction during run time.
		if(root.GetFast("SceneryProximityMax", out setting))
		{
			// E.g. a configured 100 is stored as 28.
			species.SceneryProximityMax = (uint)(128 - setting.Integer);
		}
		
		if(root.GetFast("PlantedArea", out setting))	
		{
			species.PlantedArea = setting.Real;
		}
		
		if(root.GetFast("PlantedLength", out setting))	
		{
			species.PlantedLength = setting.Real;
		}
		
		if(root.GetFast("StalkAngleVariation", out setting))	
		{
			species.StalkAngleVariation = setting.Real;
		}
		
		if(root.GetFast("Stuntable", out setting))	
		{
			species.Stuntable = setting.Boolean;
		}
		
		if(root.GetFast("Targetable", out setting))	
		{
			species.Targetable = setting.Boolean;
		}
		
		if(root.GetFast("HealthMin", out setting))
		{
			species.HealthMin = setting.Real;
		}
		
		if(root.GetFast("HealthMax", out setting))
		{
			species.HealthMax = setting.Real;
		}
		
		if(root.GetFast("HealthPowerRule", out setting))
		{
			species.HealthPowerRule = setting.Real;
		}
		
		if(root.GetFast("HealthRegenRate", out setting))
		{
			species.HealthRegenRate = setting.Real;
		}
		
		if(root.GetFast("ArmourLowestLevel", out setting))
		{
			// Stored as one minus the configured value, e.g. 0.25 becomes 0.75.
			species.ArmourLowestLevel = 1.0f - setting.Real;
		}
		
		if(root.GetFast("ArmourHighestLevel", out setting))
		{
			species.ArmourHighestLevel = 1.0f - setting.Real;
		}
		
		if(root.GetFast("ArmourInterpolationPowerRule", out setting))
		{
			species.ArmourInterpolationPowerRule = setting.Real;
		}
		
		if(root.GetFast("HitParticleCount", out setting))
		{
			species.HitParticleCount = setting.Integer;
		}
		
		if(root.GetFast("HitVelocity", out setting))
		{
			species.HitVelocity = setting.Real;
		}
		
		if(root.GetFast("HitVelocityVariation", out setting))
		{
			species.HitVelocityVariation = setting.Real;
		}
		
		if(root.GetFast("DeathParticleStemCount", out setting))
		{
			species.DeathParticleStemCount = setting.Integer;
		}
		
		if(root.GetFast("DeathParticleBranchCount", out setting))
		{
			species.DeathParticleBranchCount = setting.Integer;
		}
		
		if(root.GetFast("DeathParticleVelocityRange", out setting))
		{
			species.DeathParticleVelocityRange = setting.Vector2;
		}
		
		if(root.GetFast("TerraformEnergyMin", out setting))
		{
			species.TerraformEnergyMin = setting.Real;
		}
		
		if(root.GetFast("TerraformEnergyMax", out setting))
		{
			species.TerraformEnergyMax = setting.Real;
		}
		
		if(root.GetFast("TerraformEnergyPowerRule", out setting))
		{
			species.TerraformEnergyPowerRule = setting.Real;
		}
		
		if(root.GetFast("BranchType", out setting))
		{
			// Enum.Parse ignores case here and throws on a name that is not a member of the enum.
			species.BranchType = (FloraBranch.TreeBranchTypes)Enum.Parse(typeof(FloraBranch.TreeBranchTypes), setting.String, true);	
		}
		
		if(root.GetFast("BranchTexture", out setting))
		{
			species.BranchTexture = (ResourceManager.Textures)Enum.Parse(typeof(ResourceManager.Textures), setting.String, true);	
		}
		
		if(root.GetFast("BranchChildIterations", out setting))
		{
			species.BranchChildIterations = setting.Integer;
		}
		
		if(root.GetFast("BranchIterateOnlyIfStunted", out setting))
		{
			species.BranchIterateOnlyIfStunted = setting.Boolean;
		}
		
		if(root.GetFast("BranchNumberRange", out setting))
		{
			species.BranchNumberRange = setting.Vector2;
		}
		
		if(root.GetFast("BranchOnlyOnceFromLevel", out setting))
		{
			species.BranchOnlyOnceFromLevel = setting.Integer;
		}
		
		if(root.GetFast("BranchAngleRange", out setting))
		{
			// Angles are configured in degrees and stored in radians (multiplied by pi/180).
			species.BranchAngleRange = setting.Vector2 * 0.017453292f;
		}
		
		if(root.GetFast("BranchAngleRelative", out setting))
		{
			species.BranchAngleRelative = setting.Boolean;
		}
		
		if(root.GetFast("BranchOppositeDirections", out setting))
		{
			species.BranchOppositeDirections = setting.Boolean;
		}
		
		if(root.GetFast("BranchRandomRange", out setting))
		{
			species.BranchRandomRange = setting.Boolean;
		}
		
		if(root.GetFast("BranchTowardsTarget", out setting))
		{
			species.BranchTowardsTarget = setting.Boolean;
		}
		
		if(root.GetFast("BranchAngleTarget", out setting))
		{
			species.BranchAngleTarget = setting.Real * 0.017453292f;
		}
		
		if(root.GetFast("BranchStemRange", out setting))
		{
			species.BranchStemRange = setting.Vector2;
		}
		
		if(root.GetFast("BranchLengthRange", out setting))
		{
			species.BranchLengthRange = setting.Vector2;
		}
		
		if(root.GetFast("BranchMustBeShorterThanParent", out setting))
		{
			species.BranchMustBeShorterThanParent = setting.Boolean;
		}
		
		if(root.GetFast("BranchThickness", out setting))
		{
			species.BranchThickness = setting.Real;	
		}
		
		if(root.GetFast("BranchedLengthMultiplier", out setting))
		{
			species.BranchedLengthMultiplier = setting.Real;	
		}
		
		if(root.GetFast("BranchedThicknessMultiplier", out setting))
		{
			species.BranchedThicknessMultiplier = setting.Real;	
		}
		
		if(root.GetFast("BranchSolidLength", out setting))
		{
			species.BranchSolidLength = setting.Real;	
		}
		
		if(root.GetFast("HitByForce", out setting))
		{
			species.HitByForce = setting.Real;
		}
		
		if(root.GetFast("BranchColour", out setting))
		{
			species.BranchColour = ColourDef.ReadSetting(setting);
		}
		
		if(root.GetFast("DamageColour", out setting))
		{
			species.DamageColour = ColourDef.ReadSetting(setting);
		}
		
		if(root.GetFast("LocalDamageColour", out setting))
		{
			species.LocalDamageColour = ColourDef.ReadSetting(setting);
		}
		
		if(root.GetFast("HeartbeatColour", out setting))
		{
			species.HeartbeatColour = ColourDef.ReadSetting(setting);
		}
		
		if(root.GetFast("LocalDamageSpreadUpMultiplier", out setting))
		{
			species.LocalDamageSpreadUpMultiplier = setting.Real;
		}
		
		if(root.GetFast("LocalDamageFriction", out setting))
		{
			species.LocalDamageFriction = setting.Real;
		}
		
		if(root.GetFast("HeartbeatTimeRange", out setting))
		{
			species.HeartbeatTimeRange = setting.Vector2;
		}
		
		if(root.GetFast("HeartbeatFadeUp", out setting))
		{
			species.HeartbeatFadeUp = setting.Real;
		}
		
		if(root.GetFast("HeartbeatFadeUpAcc", out setting))
		{
			species.HeartbeatFadeUpAcc = setting.Real;
		}
		
		if(root.GetFast("ColourSpreadDownMultiplier", out setting))
		{
			species.ColourSpreadDownMultiplier = setting.Real;
		}
		
		if(root.GetFast("ColourNormalisationMultiplier", out setting))
		{
			species.ColourNormalisationMultiplier = setting.Real;
		}
		
		if(root.GetFast("LeafType", out setting))
		{
			Mob entity;
			// The name is first tried as a mob prototype; if none exists it is kept as a sprite
			// name and LeafType is left null.
			App.sMobPrototypeManager.GetPrototype(setting.String, out entity, false);
			
			if(entity == null)
			{
				species.mLeafTypeSpriteName = setting.String;
				App.sMobPrototypeManager.GetPrototype("Entity", out entity, true);
				species.LeafType = null;
			}
			else
			{
				species.LeafType = (Entity)entity;	
				species.mLeafTypeSpriteName = null;	
			}
		}
		
		if(root.GetFast("LeafTypeStem", out setting))
		{
			Mob entity;
			App.sMobPrototypeManager.GetPrototype(setting.String, out entity, false);
			
			if(entity == null)
			{
				// FloraLeaf.Initialise reads this name when LeafTypeStem is null.
				species.mLeafTypeStemSpriteName = setting.String;
				App.sMobPrototypeManager.GetPrototype("Entity", out entity, true);
				species.LeafTypeStem = null;
			}
			else
			{
				species.LeafTypeStem = (Entity)entity;	
				species.mLeafTypeStemSpriteName = null;	
			}
		}
		
		if(root.GetFast("LeafGrowTime", out setting))
		{
			species.LeafGrowTime = setting.Real;
		}
		
		if(root.GetFast("LeafSize", out setting))
		{
			species.LeafSize = setting.Real;
		}
		
		if(root.GetFast("LeafAngleRange", out setting))
		{
			species.LeafAngleRange = setting.Vector2 * 0.017453292f;
		}
		
		if(root.GetFast("LeafAngleRelative", out setting))
		{
			species.LeafAngleRelative = setting.Boolean;
		}
		
		
		if(root.GetFast("BranchHinge", out setting))
		{
			species.BranchHinge = setting.Boolean;
		}
		
		if(root.GetFast("BranchHingeFrictionRange", out setting))
		{
			species.BranchHingeFrictionRange = setting.Vector2;
		}
		
		if(root.GetFast("BranchHingeAngleLimit", out setting))
		{
			species.BranchHingeAngleLimit = setting.Real * 0.017453292f;
		}
		
		if(root.GetFast("BranchHingeStiffness", out setting))
		{
			species.BranchHingeStiffness = setting.Real;
		}
		
		if(root.GetFast("BranchedHingeStiffnessMod", out setting))
		{
			species.BranchedHingeStiffnessMod = setting.Real;
		}
		
		if(root.GetFast("BranchedHingeJointFrictionModRange", out setting))
		{
			species.BranchedHingeJointFrictionModRange = setting.Vector2;
		}
		
		
		if(root.GetFast("LeafHinge", out setting))
		{
			species.LeafHinge = setting.Boolean;
		}
		
		if(root.GetFast("LeafHingeFrictionRange", out setting))
		{
			species.LeafHingeFrictionRange = setting.Vector2;
		}
		
		if(root.GetFast("LeafHingeAngleLimit", out setting))
		{
			species.LeafHingeAngleLimit = setting.Real * 0.017453292f;
		}
		
		if(root.GetFast("LeafHingeStiffness", out setting))
		{
			species.LeafHingeStiffness = setting.Real;
		}
		
		if(root.GetFast("Spawner", out setting))
		{
			species.Spawner = setting.Boolean;
		}
		
		if(root.GetFast("SpawnRule", out setting))
		{
			species.SpawnRule = (Flora.SpawnRules)Enum.Parse(typeof(Flora.SpawnRules), setting.String, true);
		}
		
		if(root.GetFast("SoloSpawnMax", out setting))
		{
			species.SoloSpawnMax = setting.Integer;
		}
		
		if(root.GetFast("SpawnTotal", out setting))
		{
			species.SpawnTotal = setting.Integer;
		}
		
		if(root.GetFast("RespawnLeaf", out setting))
		{
			species.RespawnLeaf = setting.Boolean;
		}
		
		if(root.GetFast("SpawnMatureLeaf", out setting))
		{
			species.SpawnMatureLeaf = setting.Boolean;
		}
		
		if(root.GetFast("SpawnParticleCountRange", out setting))
		{
			species.SpawnParticleCountRange = setting.Vector2;
		}
		
		if(root.GetFast("SpawnParticleVelocityRange", out setting))
		{
			species.SpawnParticleVelocityRange = setting.Vector2;
		}
		
		if(root.GetFast("ActivationRange", out setting))
		{
			species.ActivationRange = setting.Real;
		}
		
		root.GetFast("ConcurrentSpawns", out setting);
	
		if(setting != null)
		{
			// Copied element by element into a new array owned by this species.
			int[] tmpConcurrentSpawns = setting.Integers;
			species.ConcurrentSpawns = new int[tmpConcurrentSpawns.Length];
			
			for(int i = 0; i < tmpConcurrentSpawns.Length; i++)
			{
				species.ConcurrentSpawns[i] = tmpConcurrentSpawns[i];
			}
		}
		
		
		root.GetFast("DysonSpawnRate", out setting);
	
		if(setting != null)
		{
			float[] tmpDysonSpawnRate = setting.Reals;
			species.DysonSpawnRate = new float[tmpDysonSpawnRate.Length];
			
			for(int i = 0; i < tmpDysonSpawnRate.Length; i++)
			{
				species.DysonSpawnRate[i] = tmpDysonSpawnRate[i];
			}
		}
		
		if(root.GetFast("DefenseReloadMin", out setting))
		{
			species.DefenseReloadMin = setting.Real;
		}
		
		if(root.GetFast("DefenseReloadMax", out setting))
		{
			species.DefenseReloadMax = setting.Real;
		}
		
		if(root.GetFast("DefenseReloadRule", out setting))
		{
			species.DefenseReloadRule = setting.Real;
		}
		
		if(root.GetFast("Ability", out setting))
		{
			species.Ability = (Flora.Ability)Enum.Parse(typeof(Flora.Ability), setting.String, true);
		}
	}
	
	/// <summary>
	/// Only empties the flora lists; species stay loaded across levels.
	/// </summary>
	public void CleanUpLevel()
	{
		mFloraList.Clear();
		mTargetableFloraList.Clear();
	}
	
	public void GetSpecies(string name, out FloraSpecies species)
	{
		// Leaves species null when the name is unknown; callers must check.
		mSpecies.TryGetValue(name, out species);	
	}
	
	public Flora GetNearbyTerraformTree(Vector2 position)
	{
		// Run through our targetable list and see if anything has been within activation range.
		foreach(Flora flora in App.sFloraManager.mTargetableFloraList)
		{
			if(flora.mSpecies.Ability == Flora.Ability.Terraform && flora.IsMature)
			{
				// Relies on mHeadLeaf having been set by a leaf grown on a vertical branch.
				FloraLeaf floraLeaf = flora.mHeadLeaf;
				float sqrDist = (position - floraLeaf.mStartPosition).sqrMagnitude;
				
				if(sqrDist <= flora.mSpecies.ActivationRange * flora.mSpecies.ActivationRange)
				{
					return flora;
				}
			}
		}
		
		return null;
	}
	
	public Flora GetNearbyArtifactTree(Vector2 position)
	{
		// Run through our targetable list and see if anything has been within activation range.
		foreach(Flora flora in App.sFloraManager.mTargetableFloraList)
		{
			if(flora.mSpecies.Ability == Flora.Ability.Artifact && flora.IsMature)
			{
				FloraLeaf floraLeaf = flora.mHeadLeaf;
				float sqrDist = (position - floraLeaf.mStartPosition).sqrMagnitude;
				
				if(sqrDist <= flora.mSpecies.ActivationRange * flora.mSpecies.ActivationRange)
				{
					return flora;
				}
			}
		}
		
		return null;
	}
	
	public void Rebuild()
	{
		// Create a temp version since the one in App will change as we rebuild!
		InitialiseLevel();
		
		// The copy lets flora.Rebuild alter the live list without breaking this loop.
		List<Flora> tmpFloraList = new List<Flora>(App.sFloraManager.mFloraList);
		
		foreach(Flora flora in tmpFloraList)
		{
			flora.Rebuild();
		}
	}
	
	private void AddFloraCB(string[] parameters)
	{
		string typeName = null;
		string parentName = null;
		
		// Parameters come as key/value pairs with case-insensitive keys; each key consumes the
		// following entry as its value.
		for(int i = 0; i < parameters.Length; ++i)
		{
			string parameter = parameters[i];
			
			if(String.Compare(parameter, "Type", true) == 0)
			{
				typeName = parameters[++i];
			}
			else if(String.Compare(parameter, "Parent", true) == 0)
			{
				parentName = parameters[++i];
			}
			else
			{
				// Any unrecognised key aborts the whole AddFlora call.
				throw new Exception("Unknown Parameter:" + parameter);
			}
		}
		
		if(typeName == null)
		{
			throw new Exception("Missing Type parameter");
		}
		
		FloraTypesConfig floraTypesConfig = new FloraTypesConfig(typeName, parentName);
		
		mTypesConfigs.Add(floraTypesConfig);
		// InitialiseLevel later looks up this type's settings under the same name within the Flora
		// setting.
		TTScript.SetRoot("Flora." + typeName);
	}
	
	private void RebuildFloraCB(string[] parameters)
	{
		Rebuild();
	}
}
