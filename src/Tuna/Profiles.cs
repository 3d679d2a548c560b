namespace Tuna
{
	/// <summary>
	/// Profiling slots for TTDebug.StartProfile (0 to 3). Map shares slot 0 with TTDebug.Profile(string),
	/// which reports against slot 0.
	/// </summary>
	public enum Profiles
	{
		Map = 0,
	}
}
