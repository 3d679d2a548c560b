/*
 * Data for one node in the level graph: its name, position, half extents and the portals leading
 * out of it. LevelNodeManager fills in the name, X, Y and portals while parsing.
 */
using System.Collections.Generic;
using Tuna;

using Vec2 = ZalsaLix.Vector2;

public class LevelNodeConfig
{
	public string m_LevelName;
	public float m_X;
	public float m_Y;
	public Vec2 m_Position;
	public float m_HalfWidth;
	public float m_HalfHeight;
	public List<LevelPortalConfig> m_Portals = new List<LevelPortalConfig>();
}
