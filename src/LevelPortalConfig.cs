/*
 * One exit from a level node: its name, its target level and an optional angle, which is -1 when
 * none was given.
 */
using Tuna;

public class LevelPortalConfig
{
	public string m_PortalName;
	public string m_TargetLevelName;
	public float m_PortalAngle;
}
