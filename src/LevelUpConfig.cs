/*
 * Per-level tuning values for one attribute specialisation, identified by an integer level and the
 * specialisation enum value; Tunaf here is an alias of float. Display names are built from the
 * enum member name and the level number. CloneConfiguration makes a copy that can be changed
 * without altering the original's fields.
 */
using System;
using Tuna;

using Tunaf = System.Single;
using Vec2 = ZalsaLix.Vector2;

public class LevelUpConfig
{
	public int m_ID;
	public Attributes.Types m_Specialisation;
	public Tunaf m_AccumulativeEnergy;

	public Tunaf TerraformEnergy { get; set; }
	public Tunaf PrimaryAttribute { get; set; }
	public Tunaf SecondaryAttribute { get; set; }

	public string Sprite { get; set; }

	public Tunaf HealthRegenRate { get; set; }
	public Vec2 HealthRange { get; set; }
	public Tunaf HealthPowerRule { get; set; }

	public Vec2 SpeedRange { get; set; }
	public Tunaf SpeedPowerRule { get; set; }

	public Vec2 AttackDamageRange { get; set; }
	public Tunaf AttackDamagePowerRule { get; set; }

	public Tunaf ThinkTimer { get; set; }
	public Tunaf AttackTimer { get; set; }
	public Tunaf AttackRange { get; set; }	

	public Tunaf AccelerationMaxBaseline { get; set; }
	public Tunaf DragBaseline { get; set; }
	public Tunaf PitchSpeed { get; set; }
	public Tunaf FieldOfView { get; set; }
	public Tunaf WingFoldSpeedProportion { get; set; }
	public Tunaf WingFoldMax { get; set; }
	public int ArtifactSlots { get; set;}
	public bool TripleShot { get; set; }
	public bool RearShot { get; set; }
	public Tunaf EnergyAttractDistance { get; set; }
	public Tunaf EnergyDeadDropMax { get; set; }
	public Tunaf BankEnergyReleaseTime { get; set; }
	public Tunaf BankEnergyBlobAmount { get; set; }
	public bool AttackFilters { get; set; }

	public string Name
	{
		get
		{
			// Enum.GetName is reached through the enum type, so member X at id 3 gives "X 3"; a
			// value not defined in the enum gives a null name, leaving only " 3".
			return Attributes.Types.GetName(typeof(Attributes.Types), m_Specialisation) + " " + m_ID.ToString();
		}
	}

	public string AttributeName
	{
		get
		{
			return Attributes.Types.GetName(typeof(Attributes.Types), m_Specialisation);
		}
	}

	/// <summary>
	/// Level number alone as text, to pair with AttributeName.
	/// </summary>
	public string AttributeLevel
	{
		get
		{
			return m_ID.ToString();
		}
	}

	public LevelUpConfig(int id, Attributes.Types specialisation)
	{
		m_ID = id;

		m_Specialisation = specialisation;
	}

	public LevelUpConfig CloneConfiguration()
	{
		// MemberwiseClone is a shallow copy, so each field's value is copied and any
		// reference-type member is shared with the original.
		LevelUpConfig lObject = (LevelUpConfig)this.MemberwiseClone();

		return lObject;
	}
}
