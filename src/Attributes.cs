/// <summary>
/// Holds three float stats, energy, strength and speed, with a readable ToString and an enum naming
/// each stat plus None.
/// </summary>
public struct Attributes
{
	public float energy;
	public float strength;
	public float speed;

	public Attributes(float energy, float strength, float speed)
	{
		this.energy = energy;
		this.strength = strength;
		this.speed = speed;
	}

	public override string ToString()
	{
		return string.Concat("Attributes(", energy, ",", strength, ",", speed, ")");
	}

	public enum Types
	{
		Energy,
		Strength,
		Speed,
		None
	}
}
