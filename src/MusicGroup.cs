/*
 * Resolves a group's comma-separated Music string into music definitions through a SoundManager;
 * MusicDefinitions stays null until Setup runs.
 */
using System;

public class MusicGroup
{
	private MusicDefinition[] m_MusicDefinitions;

	public string Name { get; set; }
	public string Music { get; set; }
	public MusicDefinition[] MusicDefinitions { get { return m_MusicDefinitions; } }

	public MusicGroup( string name )
	{
		Name = name;
	}

	public void Setup( SoundManager sound_manager )
	{
		string[] music = Music.Split(',');
		m_MusicDefinitions = new MusicDefinition[ music.Length ];

		for( int i = 0; i < m_MusicDefinitions.Length; ++i )
		{
			m_MusicDefinitions[i] = sound_manager.GetMusicDefinition( music[ i ] );
			// Unknown names are logged but leave null in their slot, so indices still match the
			// split names.
			if( m_MusicDefinitions[i] == null )
			{
				Tuna.TTDebug.Error( "SetupMusic " + Name + ": MusicDefinition not found: " + music[ i ] );
			}
		}
	}
}
