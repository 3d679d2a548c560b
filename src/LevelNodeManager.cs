/*
 * Builds the level node table from a settings file. The constructor registers handlers for the
 * LevelNode, Position and Exit keywords. While InitialiseApp's file is parsed, each LevelNode line
 * makes a new current node, and the Position and Exit lines that follow attach to it, so a file
 * must name a node before its position and exits. The demo flag selects which node file is loaded.
 */
using System;
using System.Collections.Generic;
using Tuna;

public class LevelNodeManager
{
	/// <summary>
	/// Node that Position and Exit lines apply to; it is null after a duplicate name, so the lines
	/// that follow throw.
	/// </summary>
	private LevelNodeConfig m_LevelNodeConfig;
	private Dictionary<string, LevelNodeConfig> m_Nodes;

	public Dictionary<string, LevelNodeConfig> Nodes { get { return m_Nodes; } }

	public LevelNodeManager()
	{
		TTScript.AddKeywordDelegate("LevelNode", AddLevelNodeCB);
		TTScript.AddKeywordDelegate("Position", PositionCB);
		TTScript.AddKeywordDelegate("Exit", AddExitCB);

		m_Nodes = new Dictionary<string, LevelNodeConfig>();
	}

	public static void InitialiseApp()
	{
		if (App.sDemoMode == true)
		{
			App.sGlobalParser.Load("/Application/Settings/DemoLevelNodes.cfg");
		}
		else
		{
			App.sGlobalParser.Load("/Application/Settings/LevelNodes.cfg");
		}
	}

	private void AddLevelNodeCB(string[] parameters)
	{
		m_LevelNodeConfig = new LevelNodeConfig();

		int i = 0;

		// Only the first parameter is used as the node name, because the loop exits after one
		// pass.
		while (i < parameters.Length)
		{
			string lNodeName = parameters[i];
			
			if (m_Nodes.ContainsKey(lNodeName) == false)
			{
				m_LevelNodeConfig.m_LevelName = lNodeName;

				m_Nodes.Add(lNodeName, m_LevelNodeConfig);
			}
			else
			{
				m_LevelNodeConfig = null;
				TTDebug.Error("LevelNodeManager: LevelNode already exists: " + lNodeName);
			}

			break;
		}
	}

	private void PositionCB(string[] parameters)
	{
		if (m_LevelNodeConfig == null)
		{
			throw new Exception("Missing LevelNode before Position");
		}

		if (parameters.Length < 2)
		{
			throw new Exception("Not enough parameters for Position");
		}

		int i = 0;

		float lX;
		// A value that does not parse leaves 0, because TryParse sets its output to zero on
		// failure.
		float.TryParse(parameters[i++], out lX);

		float lY;
		float.TryParse(parameters[i++], out lY);

		m_LevelNodeConfig.m_X = lX;
		m_LevelNodeConfig.m_Y = lY;
	}

	private void AddExitCB(string[] parameters)
	{
		if (m_LevelNodeConfig == null)
		{
			throw new Exception("Missing LevelNode before Exit linkage");
		}

		if (parameters.Length < 2)
		{
			throw new Exception("Not enough parameters for Exit");
		}

		LevelPortalConfig lLinkSetup = new LevelPortalConfig();

		int i = 0;

		lLinkSetup.m_PortalName = parameters[i++];
		lLinkSetup.m_TargetLevelName = parameters[i++];
		// -1 marks a portal with no angle given.
		lLinkSetup.m_PortalAngle = -1;
		if (parameters.Length > 2)
		{
			float lAngle = 0;
			float.TryParse(parameters[i++], out lAngle);	// Angle of portal
			lLinkSetup.m_PortalAngle = lAngle;
		}
		
		m_LevelNodeConfig.m_Portals.Add(lLinkSetup);
	}
}
