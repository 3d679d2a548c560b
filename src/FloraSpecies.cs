/*
 * Holds one flora species' tuning values plus its identity and parent. FloraManager fills these
 * fields by cloning a parent species and then reading overrides. Per-level lookups clamp the level
 * to both MaxLevel and the last array entry, so a short table repeats its final value for higher
 * levels. GetSpawnRate picks its formula from SpawnRule.
 */
using System;
using ZalsaLix;
using Tuna;

public class FloraSpecies
{
	public float[] LevelUpTimes;
	public float[] LevelGrowthTimes;
	public int MaxLevel;
	public int LevelUpParticles;
	public int Depth;
	public uint SceneryProximityMax;
	public float PlantedArea;
	public float PlantedLength;
	public float StalkAngleVariation;
	public bool Stuntable;
	public FloraBranch.TreeBranchTypes BranchType;
	public ResourceManager.Textures BranchTexture;
	public int BranchChildIterations;
	public bool BranchIterateOnlyIfStunted;
	public Vector2 BranchNumberRange;
	public int BranchOnlyOnceFromLevel;
	public Vector2 BranchAngleRange;
	public bool BranchAngleRelative;
	public bool BranchOppositeDirections;
	public bool BranchRandomRange;
	public bool BranchTowardsTarget;
	public float BranchAngleTarget;
	public Vector2 BranchStemRange;
	public Vector2 BranchLengthRange;
	public bool BranchMustBeShorterThanParent;
	public float BranchThickness;
	public float BranchedLengthMultiplier;
	public float BranchedThicknessMultiplier;
	public float BranchSolidLength;
	public float HitByForce;
	public bool Targetable;
	public float HealthMin;
	public float HealthMax;
	public float HealthPowerRule;
	public float HealthRegenRate;
	public float ArmourLowestLevel;
	public float ArmourHighestLevel;
	public float ArmourInterpolationPowerRule;
	public int HitParticleCount;
	public float HitVelocity;
	public float HitVelocityVariation;
	public int DeathParticleStemCount;
	public int DeathParticleBranchCount;
	public Vector2 DeathParticleVelocityRange;
	public float TerraformEnergyMin;
	public float TerraformEnergyMax;
	public float TerraformEnergyPowerRule;
	public ColourDef BranchColour;
	public ColourDef DamageColour;
	public ColourDef LocalDamageColour;
	public ColourDef HeartbeatColour;
	public float LocalDamageSpreadUpMultiplier;
	public float LocalDamageFriction;
	public Vector2 HeartbeatTimeRange;
	public float HeartbeatFadeUp;
	public float HeartbeatFadeUpAcc;
	public float ColourSpreadDownMultiplier;
	public float ColourNormalisationMultiplier;
	public Entity LeafType;
	public Entity LeafTypeStem;
	public float LeafGrowTime;
	public float LeafSize;
	public Vector2 LeafAngleRange;
	public bool LeafAngleRelative;
	public bool BranchHinge;
	public Vector2 BranchHingeFrictionRange;
	public float BranchHingeAngleLimit;
	public float BranchHingeStiffness;
	public float BranchedHingeStiffnessMod;
	public Vector2 BranchedHingeJointFrictionModRange;
	public bool LeafHinge;
	public Vector2 LeafHingeFrictionRange;
	public float LeafHingeAngleLimit;
	public float LeafHingeStiffness;
	public bool Spawner;
	public Flora.SpawnRules SpawnRule;
	public int SoloSpawnMax;
	public int SpawnTotal;
	public bool RespawnLeaf;
	public bool SpawnMatureLeaf;
	public Vector2 SpawnParticleCountRange;
	public Vector2 SpawnParticleVelocityRange;
	public int[] ConcurrentSpawns;
	public float[] DysonSpawnRate;
	public float DefenseReloadMin;
	public float DefenseReloadMax;
	public float DefenseReloadRule;
	public float ActivationRange;
	public Flora.Ability Ability;
	
	
	// Internal Data
	public string mTypeName;
	public QuickHash mType;
	public FloraSpecies mParent;
	/// <summary>
	/// Sum of level-up times up to MaxLevel, computed by FloraManager.ReadConfig.
	/// </summary>
	public float mLevelTotalAge;
	/// <summary>
	/// Set when the configured LeafType name matched no prototype, and cleared when it did.
	/// </summary>
	public string mLeafTypeSpriteName;		// Only used if Entity is not found.
	public string mLeafTypeStemSpriteName;	// Ditto.
	
	public void Initialise(string type, FloraSpecies parent)
	{
		mTypeName = type;
		// Hash of the type name, set alongside it so the two always match.
		mType = new QuickHash(mTypeName);
		
		mParent = parent;
	}
	
	public FloraSpecies CloneConfiguration()
	{
		// After the shallow copy, the four array fields are reallocated below so the clone's
		// arrays are separate from the parent's; other reference fields, such as the leaf Entity
		// entries, still point to the same objects.
		FloraSpecies species = (FloraSpecies)MemberwiseClone(); // This does not do a deep copy of array elements.
		
		// Requires all four arrays on the source to be non-null.
		species.LevelUpTimes = new float[LevelUpTimes.Length];
		Array.Copy(LevelUpTimes, species.LevelUpTimes, LevelUpTimes.Length);
		
		species.LevelGrowthTimes = new float[LevelGrowthTimes.Length];
		Array.Copy(LevelGrowthTimes, species.LevelGrowthTimes, LevelGrowthTimes.Length);
		
		species.DysonSpawnRate = new float[DysonSpawnRate.Length];
		Array.Copy(DysonSpawnRate, species.DysonSpawnRate, DysonSpawnRate.Length);
		
		species.ConcurrentSpawns = new int[ConcurrentSpawns.Length];
		Array.Copy(ConcurrentSpawns, species.ConcurrentSpawns, ConcurrentSpawns.Length);
		
		return species;
	}
	
	public float GetLevelUpTime(int level)
	{
		level = TTMathf.Min(level, MaxLevel);
		// E.g. LevelUpTimes {10, 20} with MaxLevel 4: level 3 clamps to 3, then to 1, returning
		// 20.
		level = TTMathf.Min(level, LevelUpTimes.Length - 1);
		return LevelUpTimes[level];
	}
	
	public float GetGrowthTime(int level)
	{
		level = TTMathf.Min(level, MaxLevel);
		level = TTMathf.Min(level, LevelGrowthTimes.Length - 1);
		return LevelGrowthTimes[level];
	}
	
	public float GetSpawnRate(Flora flora, int level)
	{
		// Rules other than Dyson and Defense fall through with a rate of 1.
		float spawnRate = 1.0f;
		
		switch(SpawnRule)
		{
			case Flora.SpawnRules.Dyson:
				level = TTMathf.Min(level, MaxLevel);
				level = TTMathf.Min(level, DysonSpawnRate.Length - 1);
				spawnRate = DysonSpawnRate[level];
				
				if(flora.mParentColony != null)
				{
					// A parent colony scales the table rate for this flora's leaf type.
					spawnRate *= flora.mParentColony.GetSpawnRateMultipler(flora.mLeafType);
				}
				break;	
				
			case Flora.SpawnRules.Defense:
				// Interpolates between the reload bounds by speed raised to DefenseReloadRule;
				// e.g. speed 0.5, rule 2, min 1, max 5 gives 1 + 0.25 × 4 = 2.
				spawnRate = DefenseReloadMin + TTMathf.Pow(flora.mAttributes.speed, DefenseReloadRule) * (DefenseReloadMax - DefenseReloadMin);
				break;
		}
		
		return spawnRate;
	}
	
	public int GetConcurrentSpawns(int level)
	{
		level = TTMathf.Min(level, MaxLevel);
		// Same double clamp as the other level lookups; higher levels reuse the last entry.
		level = TTMathf.Min(level, ConcurrentSpawns.Length - 1);
		return ConcurrentSpawns[level];
	}
}
