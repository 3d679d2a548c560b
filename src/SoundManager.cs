using System;
using System.Collections.Generic;
using ZalsaLix;
using Tuna;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Audio;
using Vector2 = ZalsaLix.Vector2;

public class MusicDefinition
{
    public string	Name { get; set; }
    public string	Filename { get; set; }
    
	public MusicDefinition(string name, string filename)
    {
        Name = name;
        Filename = filename;
    }
}

public class SampleDefinition
{
	public Sound	m_Sound;
    public string	Name { get; set; }
    public string	Filename { get; set; }
    
	public SampleDefinition(string name, string filename)
    {
        Name = name;
        Filename = filename;
    }
}

public class SoundVoice
{
	private const float TRANSITION_SPEED = 0.2f;

	private float m_Volume = 1.0f;

	private SoundPlayer m_Player;
	
	private enum VoiceState
	{
		Stopped,
		Playing,
		Stopping,
		Paused
	}
	private VoiceState m_State;
	private bool m_Looping;
	/// <summary>
	/// Crossfade helper. Its alpha scales the volume every update, not just at start.
	/// </summary>
	private FadeHelper m_Transition = new FadeHelper(FadeHelper.Transition.EaseOut, FadeHelper.Transition.EaseIn, TRANSITION_SPEED);

	public SoundVoice(SampleDefinition sample_def, SoundDefinition.VoiceTransitions voicetransition)
	{
		m_State = VoiceState.Stopped;
		m_Player = sample_def.m_Sound.CreatePlayer();
		m_VoiceTransition = voicetransition;
	}

	public SoundPlayer Player { get { return m_Player; } }

    public void Dispose()
    {
        m_Player.Dispose();
        m_Player = null;
    }

	private SoundDefinition.VoiceTransitions m_VoiceTransition;
	public void Play(float volume = 1f, float pan = 0f, float pitch = 1f, bool loop = false)
	{
		m_State = VoiceState.Playing;

		m_Looping = loop;
		m_Volume = volume;
		m_Player.Pan = pan;
		m_Player.PlaybackRate = pitch;
		m_Player.Loop = loop;
		
		if (m_VoiceTransition == SoundDefinition.VoiceTransitions.FadeInOut)
		{
			m_Transition.FadeIn();
		}
		else
		{
			m_Transition.SetAlpha(1);
		}
		
		// Final volume is the per-voice volume times the master volume times the fade alpha.
		m_Player.Volume = volume * App.sSoundManager.Volume * m_Transition.Alpha();
		m_Player.Play();
	}

	public void Stop()
	{
		// Looping or fading sounds fade before stopping, while others stop at once. Update
		// completes the stop once the fade-out ends.
		if (m_Looping || m_VoiceTransition == SoundDefinition.VoiceTransitions.FadeOut)
		{
			m_State = VoiceState.Stopping;
			m_Transition.FadeOut();
		}
		else
		{
			m_Player.Stop();
			m_State = VoiceState.Stopped;
		}
	}
	
	public void Pause()
	{
		// Only looping voices pause, and one-shot voices keep playing through a pause.
		if (m_Looping == false)
		{
			return;
		}
		m_Player.Stop();
		m_State = VoiceState.Paused;
	}
	public void Resume()
	{
		if (m_Looping == false)
		{
			return;
		}
		if (m_Player.Status == SoundStatus.Stopped)
		{
			m_Player.Play();
		}
		m_State = VoiceState.Playing;
	}
	public void Volume(float volume)
	{
		m_Volume = volume;
		m_Player.Volume = volume * App.sSoundManager.Volume * m_Transition.Alpha();
	}
	public void Pan(float pan)
	{
		m_Player.Pan = pan;
	}
	public void Pitch(float pitch)
	{
		m_Player.PlaybackRate = pitch;
	}
	
	public bool IsStopped()
	{
		return m_State == VoiceState.Stopped;
	}
	
	public bool IsStopping()
	{
		// Voices already fading out count as stopped for the voice limit, so they do not block new
		// plays.
		return m_State == VoiceState.Stopped || m_State == VoiceState.Stopping;
	}
	
	public void Update(float time)
	{
		m_Transition.Update(time);
		m_Player.Volume = m_Volume * App.sSoundManager.Volume * m_Transition.Alpha();
		
		if (m_State == VoiceState.Stopping)
		{
			if (m_Transition.IsComplete() && m_Transition.IsFadingOut())
			{
				m_Player.Stop();
				m_State = VoiceState.Stopped;
			}
		}
		
		if (m_State == VoiceState.Playing)
		{
			// A one-shot voice that finished by itself is marked stopped here, so the owner can
			// dispose it.
			if (m_Player.Status == SoundStatus.Stopped)
			{
				m_State = VoiceState.Stopped;
			}
		}
	}
}

public class SoundDefinition
{
    public string Name { get; set; }
    //Comma seperated list, one sample chosen at play time
    public string Sample { get; set; }
    public int MaxVoices { get; set; }
	public string StealVoiceMode { get; set; }	//Oldest | Newest | Never (don't play this sound if no voices free)
	public string VoiceTransition { get; set; }	//Stop | FadeOut | FadeInOut
	public string SampleSelectMode { get; set; }//Single | Random | RoundRobin
	public string PitchMode { get; set; }		//Normal | Random | Key
	public Vector2 PitchRange { get; set; } 	//0.7125 - 3
	public SampleDefinition SampleDefinition { get; set; }
	public float Volume { get; set; }
    
    private enum StealVoiceModes { Oldest, Newest, Never }
    public enum VoiceTransitions { Stop, FadeOut, FadeInOut }
    private enum SampleSelectModes { Single, RoundRobin, Random }
    private enum PitchModes { Normal, Random, Key }
    
    private SampleDefinition[] m_SampleDefinitions;
    private StealVoiceModes m_StealVoiceMode;
    private VoiceTransitions m_VoiceTransition;
    private SampleSelectModes m_SampleSelectMode;
    private PitchModes m_PitchMode;
    private int m_SampleIndex = 0;
    private List<SoundVoice> m_ActiveVoices = new List<SoundVoice>();
    
	public SoundDefinition(string name)
    {
        Name = name;
        MaxVoices = 1;
		StealVoiceMode = "Oldest";
		VoiceTransition = "Stop";
		SampleSelectMode = "Single";
		PitchMode = "Normal";
		PitchRange = Vector2.one;
		Volume = 1f;
	}
	
	public void Setup(SoundManager sound_manager)
    {
        if(Enum.IsDefined(typeof(StealVoiceModes), StealVoiceMode))
            m_StealVoiceMode = (StealVoiceModes)Enum.Parse(typeof(StealVoiceModes), StealVoiceMode);
        else
            TTDebug.Error("SetupSamples "+Name+": Invalid StealVoiceMode: "+StealVoiceMode);

        if(Enum.IsDefined(typeof(VoiceTransitions), VoiceTransition))
            m_VoiceTransition = (VoiceTransitions)Enum.Parse(typeof(VoiceTransitions), VoiceTransition);
        else
            TTDebug.Error("SetupSamples "+Name+": Invalid VoiceTransition: "+VoiceTransition);

        if(Enum.IsDefined(typeof(SampleSelectModes), SampleSelectMode))
            m_SampleSelectMode = (SampleSelectModes)Enum.Parse(typeof(SampleSelectModes), SampleSelectMode);
        else
            TTDebug.Error("SetupSamples "+Name+": Invalid SampleSelectMode: "+SampleSelectMode);
			
        if(Enum.IsDefined(typeof(PitchModes), PitchMode))
            m_PitchMode = (PitchModes)Enum.Parse(typeof(PitchModes), PitchMode);
        else
            TTDebug.Error("SetupSamples "+Name+": Invalid PitchMode: "+PitchMode);

		// Names are split on commas but not trimmed, so a space after a comma becomes part of the
		// looked-up name.
		var samples = Sample.Split(',');
		m_SampleDefinitions = new SampleDefinition[samples.Length];
		for(int i = 0; i < m_SampleDefinitions.Length; i++)
		{
			m_SampleDefinitions[i] = sound_manager.GetSampleDefinition(samples[i]);
			if (m_SampleDefinitions[i] == null)
			{
				TTDebug.Error("SetupSamples "+Name+": SampleDefinition not found: "+samples[i]);
			}
        }
    }
	
	public SampleDefinition GetSampleDefinition()
	{
		int count = m_SampleDefinitions.Length;
		// Lookup failures are logged but leave null entries, which can then be returned.
		if (m_SampleDefinitions.Length == 0)
		{
			return null;
		}
		if (count == 1)
		{
			return m_SampleDefinitions[0];
		}
		
		SampleDefinition sample_def = null;
		
		switch(m_SampleSelectMode)
		{
			case SampleSelectModes.Single:
				sample_def = m_SampleDefinitions[0];
				break;
			case SampleSelectModes.RoundRobin:
				sample_def = m_SampleDefinitions[m_SampleIndex];
				m_SampleIndex++;
				if(m_SampleIndex >= count)
				{
					m_SampleIndex = 0;
				}
				break;
			case SampleSelectModes.Random:
				int index;
				// Never repeats the previous pick. This needs at least two samples, which the
				// count of 1 check above guarantees.
				do
				{
					index = App.sRandom.Rand(count);
				} while (index == m_SampleIndex);
				m_SampleIndex = index;
				sample_def = m_SampleDefinitions[m_SampleIndex];
				break;
			default:
				break;
		}
		
		return sample_def;
	}

	public float GetSamplePitch()
	{
		float pitch = 1f;
		
		switch(m_PitchMode)
		{
			case PitchModes.Normal:
				pitch = PitchRange.x;
				break;
			case PitchModes.Random:
				pitch = App.sRandom.Range(PitchRange.x, PitchRange.y);
				break;
			case PitchModes.Key:
				// Picks a ratio at random from this fixed set.
				float[] KeyRatios = {1f, 1.0833333f, 1.1666666f, 1.25f};
				pitch = KeyRatios[App.sRandom.Rand(KeyRatios.Length)];
				break;
				default:
				break;
		}
		
		return pitch;
	}
	
	public SoundVoice Play(float volume = 1f, float pan = 0, bool loop = false, bool override_fade = false)
	{
		SampleDefinition sample_def = GetSampleDefinition();
		if (sample_def == null)
		{
			return null;
		}
		
		// Voices that are fading out are left out of the count.
		int count = 0;
		for(int i = 0; i < m_ActiveVoices.Count; i++)
		{
			if (m_ActiveVoices[i].IsStopping() == false)
			{
				count++;
			}
		}
		
		//Playingcount has reached voicemax limit, apply voicestealmode
        if (count >= MaxVoices)
        {
            // Stealing only starts a fade or stop, so the stolen voice may still sound while the
            // new one plays.
            switch(m_StealVoiceMode)
            {
                case StealVoiceModes.Oldest:
                    for(int i = 0; i < m_ActiveVoices.Count; i++)
                    {
				        if (m_ActiveVoices[i].IsStopping() == false)
				        {
                            m_ActiveVoices[i].Stop();
                            break;
                        }
                    }
                    break;
                case StealVoiceModes.Newest:
                    for(int i = m_ActiveVoices.Count - 1; i >= 0; i--)
                    {
				        if (m_ActiveVoices[i].IsStopping() == false)
				        {
                            m_ActiveVoices[i].Stop();
                            break;
                        }
                    }
                    break;
                case StealVoiceModes.Never:
                    //don't play this voice
                    return null;
            }
        }
		
		//Create voice candidate
        SoundVoice voice = new SoundVoice(sample_def, m_VoiceTransition);
		
		//Otherwise play it
		m_ActiveVoices.Add(voice);
		// Per-call volume is scaled by this definition's volume, and pitch is chosen again for
		// each play.
		voice.Play(volume * Volume, pan, GetSamplePitch(), loop);
		return voice;
	}

	public void StopAllVoices()
    {
		for (int i = 0; i < m_ActiveVoices.Count; i++)
		{
            m_ActiveVoices[i].Stop();
            m_ActiveVoices[i].Dispose();
		}
		m_ActiveVoices.Clear();
	}

	public void PauseAllVoices()
    {
		for(int i = 0; i < m_ActiveVoices.Count; i++)
		{
			m_ActiveVoices[i].Pause();
		}
	}

	public void ResumeAllVoices()
    {
		for(int i = 0; i < m_ActiveVoices.Count; i++)
		{
			m_ActiveVoices[i].Resume();
		}
	}

	public void Update(float time)
    {
		for (int i = 0; i < m_ActiveVoices.Count; i++)
		{
			m_ActiveVoices[i].Update(time);
		}
		
		// Iterates backward so removing a voice does not skip the next one.
		for(int i = m_ActiveVoices.Count - 1; i >= 0; i--)
		{
			if (m_ActiveVoices[i].IsStopped())
            {
                m_ActiveVoices[i].Dispose();
				m_ActiveVoices.Remove(m_ActiveVoices[i]);
			}
		}
	}
}

/// <summary>
/// Owns the sample, sound, music and music group definitions read from Sounds.cfg, plays sounds by
/// name and one streamed music group at a time. One global fade scales both sound and music, so
/// menus can fade the game out and wait for IsFadeOutComplete.
/// </summary>
public class SoundManager : IDisposable
{
	private const float FADE_SPEED = 0.75f;

	private Dictionary<string, SampleDefinition> m_SampleDefinitions = new Dictionary<string, SampleDefinition>(StringComparer.OrdinalIgnoreCase);
	private Dictionary<string, MusicDefinition> m_MusicDefinitions = new Dictionary<string, MusicDefinition>(StringComparer.OrdinalIgnoreCase);
	private Dictionary<string, SoundDefinition> m_SoundDefinitions = new Dictionary<string, SoundDefinition>(StringComparer.OrdinalIgnoreCase);
	private Dictionary<string, MusicGroup> m_MusicGroups = new Dictionary<string, MusicGroup>(StringComparer.OrdinalIgnoreCase);

	private FadeHelper m_Fade = new FadeHelper(FadeHelper.Transition.EaseOut, FadeHelper.Transition.EaseIn, FADE_SPEED);

	private MusicGroup m_StreamGroup;
	private int m_StreamIndex;
	private bool m_StreamPaused;
	private Bgm m_Bgm;
	private BgmPlayer m_BgmPlayer;

	/// <summary>
	/// Player setting for sound effects, 0 to 1.
	/// </summary>
	public float MasterVolume { get; set; }
	/// <summary>
	/// Player setting for music, 0 to 1.
	/// </summary>
	public float MusicMasterVolume { get; set; }
	/// <summary>
	/// Mix levels from MixerVolume.InternalSound / InternalMusic, applied under the player settings.
	/// </summary>
	public float InternalSoundVolume { get; set; }
	public float InternalMusicVolume { get; set; }

	/// <summary>
	/// Scale for every sound voice: master volume times the internal mix times the global fade.
	/// </summary>
	public float Volume { get { return MasterVolume * InternalSoundVolume * m_Fade.Alpha(); } }
	private float MusicVolume { get { return MusicMasterVolume * InternalMusicVolume * m_Fade.Alpha(); } }

	public SoundManager()
	{
		MasterVolume = 1f;
		MusicMasterVolume = 1f;
		InternalSoundVolume = 1f;
		InternalMusicVolume = 1f;

		m_Fade.FadeIn();
		m_Fade.SetAlpha(1f);
	}

	/// <summary>
	/// Loads Sounds.cfg. Samples and music tracks are read first, because sound definitions and
	/// music groups look them up by name in their Setup.
	/// </summary>
	public void InitialiseApp()
	{
		App.sGlobalParser.Load("/Application/Settings/Sounds.cfg", false);

		TTSetting node;
		if (TTScript.GetIfExists("Sound.Samples", out node) && node.Count > 0)
		{
			foreach (KeyValuePair<string, TTSetting> kvp in node.Settings)
			{
				SampleDefinition sample_def = new SampleDefinition(kvp.Key, kvp.Value.String);
				sample_def.m_Sound = new Sound(sample_def.Filename);
				m_SampleDefinitions[kvp.Key] = sample_def;
			}
		}
		if (TTScript.GetIfExists("Sound.Music", out node) && node.Count > 0)
		{
			foreach (KeyValuePair<string, TTSetting> kvp in node.Settings)
			{
				m_MusicDefinitions[kvp.Key] = new MusicDefinition(kvp.Key, kvp.Value.String);
			}
		}
		if (TTScript.GetIfExists("Sound.Definitions", out node) && node.Count > 0)
		{
			foreach (KeyValuePair<string, TTSetting> kvp in node.Settings)
			{
				SoundDefinition sound_def = new SoundDefinition(kvp.Key);
				TTScript.ReadSettings(sound_def, kvp.Value);
				sound_def.Setup(this);
				m_SoundDefinitions[kvp.Key] = sound_def;
			}
		}
		if (TTScript.GetIfExists("Sound.MusicGroups", out node) && node.Count > 0)
		{
			foreach (KeyValuePair<string, TTSetting> kvp in node.Settings)
			{
				MusicGroup group = new MusicGroup(kvp.Key);
				TTScript.ReadSettings(group, kvp.Value);
				group.Setup(this);
				m_MusicGroups[kvp.Key] = group;
			}
		}
	}

	public SampleDefinition GetSampleDefinition(string name)
	{
		SampleDefinition sample_def;
		m_SampleDefinitions.TryGetValue(name, out sample_def);
		return sample_def;
	}

	public MusicDefinition GetMusicDefinition(string name)
	{
		MusicDefinition music_def;
		m_MusicDefinitions.TryGetValue(name, out music_def);
		return music_def;
	}

	/// <summary>
	/// Plays the named sound definition. Returns the voice, which callers keep for looping sounds
	/// so they can Stop it, or null when the name is unknown or the voice limit refuses it.
	/// </summary>
	public SoundVoice Play(string name, float volume = 1f, float pan = 0f, bool loop = false, bool override_fade = false)
	{
		SoundDefinition sound_def;
		if (name == null || m_SoundDefinitions.TryGetValue(name, out sound_def) == false)
		{
			TTDebug.Warning("SoundManager.Play: Sound not defined: " + name);
			return null;
		}
		return sound_def.Play(volume, pan, loop, override_fade);
	}

	/// <summary>
	/// Streams the named music group, replacing any current stream. A group of one track loops it;
	/// otherwise a track that ends is followed by another from the group picked at random. The
	/// first track is random too, unless play_first asks for the group's first track.
	/// </summary>
	public void PlayStreamGroup(string name, bool play_first = false)
	{
		MusicGroup group;
		if (m_MusicGroups.TryGetValue(name, out group) == false || group.MusicDefinitions.Length == 0)
		{
			TTDebug.Warning("SoundManager.PlayStreamGroup: Music group not defined: " + name);
			return;
		}

		StopStream();
		m_StreamGroup = group;
		int count = group.MusicDefinitions.Length;
		StartStream(play_first || count == 1 ? 0 : App.sRandom.Rand(count));
	}

	private void StartStream(int index)
	{
		ReleaseStream();

		m_StreamIndex = index;
		MusicDefinition music_def = m_StreamGroup.MusicDefinitions[index];
		if (music_def == null)
		{
			return;
		}

		m_Bgm = new Bgm(music_def.Filename);
		m_BgmPlayer = m_Bgm.CreatePlayer();
		m_BgmPlayer.Loop = m_StreamGroup.MusicDefinitions.Length == 1;
		m_BgmPlayer.Volume = MusicVolume;
		m_BgmPlayer.Play();
	}

	private void ReleaseStream()
	{
		if (m_BgmPlayer != null)
		{
			m_BgmPlayer.Stop();
			m_BgmPlayer.Dispose();
			m_BgmPlayer = null;
		}
		if (m_Bgm != null)
		{
			m_Bgm.Dispose();
			m_Bgm = null;
		}
	}

	public void PauseStream()
	{
		m_StreamPaused = true;
		if (m_BgmPlayer != null)
		{
			m_BgmPlayer.Pause();
		}
	}

	public void ResumeStream()
	{
		m_StreamPaused = false;
		if (m_BgmPlayer != null)
		{
			m_BgmPlayer.Resume();
		}
	}

	public void StopStream()
	{
		ReleaseStream();
		m_StreamGroup = null;
		m_StreamPaused = false;
	}

	public void PauseAllVoices()
	{
		foreach (SoundDefinition sound_def in m_SoundDefinitions.Values)
		{
			sound_def.PauseAllVoices();
		}
	}

	public void ResumeAllVoices()
	{
		foreach (SoundDefinition sound_def in m_SoundDefinitions.Values)
		{
			sound_def.ResumeAllVoices();
		}
	}

	public void StopAllVoices()
	{
		foreach (SoundDefinition sound_def in m_SoundDefinitions.Values)
		{
			sound_def.StopAllVoices();
		}
	}

	/// <summary>
	/// Starts the global fade back up to full volume.
	/// </summary>
	public void FadeIn()
	{
		m_Fade.FadeIn();
	}

	/// <summary>
	/// Starts the global fade down to silence; IsFadeOutComplete reports when it is there.
	/// </summary>
	public void FadeOut()
	{
		m_Fade.FadeOut();
	}

	public bool IsFadeOutComplete()
	{
		return m_Fade.IsFadingOut() && m_Fade.IsComplete();
	}

	/// <summary>
	/// Called when a level is cleaned up, just before its voices and stream stop. The global fade
	/// is left alone: a menu or popup that faded the game out waits for the fade-out to finish and
	/// then fades back in itself (UnpauseGame), and EnterLevel and the main menu fade in too.
	/// </summary>
	public void DisposeGame()
	{
	}

	/// <summary>
	/// Runs the global fade, every voice (fades, finished voices) and the stream: its volume
	/// follows the fade, and a finished track moves on to the next of its group.
	/// </summary>
	public void Update(float time)
	{
		m_Fade.Update(time);

		foreach (SoundDefinition sound_def in m_SoundDefinitions.Values)
		{
			sound_def.Update(time);
		}

		if (m_BgmPlayer != null)
		{
			m_BgmPlayer.Volume = MusicVolume;

			if (m_StreamPaused == false && m_BgmPlayer.Status == BgmStatus.Stopped)
			{
				int count = m_StreamGroup.MusicDefinitions.Length;
				int index = m_StreamIndex;
				if (count > 1)
				{
					// Never repeats the track that just ended.
					do
					{
						index = App.sRandom.Rand(count);
					} while (index == m_StreamIndex);
				}
				StartStream(index);
			}
		}
	}

	public void Dispose()
	{
		StopAllVoices();
		StopStream();

		foreach (SampleDefinition sample_def in m_SampleDefinitions.Values)
		{
			if (sample_def.m_Sound != null)
			{
				sample_def.m_Sound.Dispose();
				sample_def.m_Sound = null;
			}
		}
		m_SampleDefinitions.Clear();
		m_SoundDefinitions.Clear();
	}
}
