/*
 * Owns the particle pool and every live particle. Any Add method takes a particle from the
 * inactive stack, or makes a new one, and activates it into a pending list. Update moves pending
 * particles into the live list before and after stepping them, so particles spawned from inside
 * Particle.Update or Activate are never added to the list being looped over. Particles whose
 * Update returns false are trashed after the loop, and Trash sends a particle back to the inactive
 * stack.
 */
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Tuna;

public class ParticleManager
{
	/// <summary>
	/// Number of particles made up front and starting capacity of the live list and the pool.
	/// </summary>
	private const int PARTICLE_BUFFER_SIZE = 256;
	
	private List<Particle> m_Particles;
	private List<Particle> m_ParticlesToAdd;
	/// <summary>
	/// Idle particles ready for reuse; it only grows, because particles made when it is empty are
	/// also pushed here on Trash.
	/// </summary>
	private Stack<Particle> m_ParticlesInactive;
			
    public ParticleManager()
    {
		m_Particles = new List<Particle>(PARTICLE_BUFFER_SIZE);
		m_ParticlesToAdd = new List<Particle>(16);
		m_ParticlesInactive = new Stack<Particle>(PARTICLE_BUFFER_SIZE);
		
		for(int i=0;i<PARTICLE_BUFFER_SIZE;i++)
		{
			m_ParticlesInactive.Push(new Particle());
		}
    }

    public void Update(float time)
	{
		foreach(var p in m_ParticlesToAdd)
		{
			m_Particles.Add(p);
			p.m_Active = true;
		}
		m_ParticlesToAdd.Clear();
		
		
		// Dead particles are gathered here and trashed after the loop, because removing them from
		// m_Particles during the foreach would break the enumeration.
		List<Particle> temp = new List<Particle>(16);
		foreach(var p in m_Particles)
		{
			if(!p.Update(time))
			{
				temp.Add(p);
			}
		}
	
		// Picks up particles spawned during the loop above, such as the ExplosionBloom created by
		// a finished flash, so they take part from the next frame.
		foreach(var p in m_ParticlesToAdd)
		{
			m_Particles.Add(p);
			p.m_Active = true;
		}
		m_ParticlesToAdd.Clear();
		
		foreach(var p in temp)
		{
			Trash(p);
		}

	}

    public void Render()
    {
		// Sets the layer for every particle; a pulse laser switches to its own layer and back
		// while it draws.
		App.sDrawing.SetLayer(Drawing.Layers.ForegroundParticles);
		foreach(var p in m_Particles)
		{
			p.Render();
        }
    }
	
	public void Trash(Particle particle)
	{
		// m_Active tells which list holds the particle: the live list once Update has moved it in,
		// otherwise the pending list.
		if(particle.m_Active)
		{
			m_Particles.Remove(particle);
		}
		else
		{
			m_ParticlesToAdd.Remove(particle);
		}
		particle.OnTrash();
		m_ParticlesInactive.Push(particle);
	}
	
	/// <summary>
	/// Each particle is cleaned up with OnTrash and both lists are emptied; nothing here pushes the
	/// particles back onto the inactive stack.
	/// </summary>
	public void TrashAll()
	{
		foreach(var p in m_Particles)
		{
			p.OnTrash();
		}
		m_Particles.Clear();
		
		foreach(var p in m_ParticlesToAdd)
		{
			p.OnTrash();
		}
		m_ParticlesToAdd.Clear();
	}
	
	public void AddParticle(Particle.ParticleType type, ZalsaLix.Vector2 position, ZalsaLix.Vector2 velocity, ZalsaLix.Color colour1, ZalsaLix.Color colour2, float scale=1.0f)
    {
        Particle particle = GetInactiveParticle();
		
		// The particle is queued before it is activated; an ExplosionBloom activation itself
		// queues Spot particles, which then come after it in the pending list.
		m_ParticlesToAdd.Add(particle);
        particle.Activate(type, position, velocity, colour1, colour2, scale);
    }
	
	public void AddParticle(Particle.ParticleType type, ZalsaLix.Vector2 position, float radius, Team team, float time=1.0f)
	{
		Particle particle = GetInactiveParticle();
		
		m_ParticlesToAdd.Add(particle);
        particle.Activate(type, position, radius, team, time);
	}
	
	public void AddPulseLaser(Entity source, SpriteInstance.RawElement sourceRawElement, ZalsaLix.Vector2 offset, ZalsaLix.Vector2 position)
	{
		Particle particle = GetInactiveParticle();
		
		m_ParticlesToAdd.Add(particle);
        particle.ActivatePulseLaser(source, sourceRawElement, offset, position);
	}
	
	public void AddPulseLaser(Entity source, SpriteInstance.RawElement sourceRawElement, ZalsaLix.Vector2 offset, FloraLeaf leaf)
	{
		Particle particle = GetInactiveParticle();
		
		m_ParticlesToAdd.Add(particle);
        particle.ActivatePulseLaser(source, sourceRawElement, offset, leaf);
	}
	
	public void AddPulseLaser(Entity source, SpriteInstance.RawElement sourceRawElement, ZalsaLix.Vector2 offset, Entity target, SpriteInstance.RawElement targetRawElement = null)
	{
		Particle particle = GetInactiveParticle();
		
		m_ParticlesToAdd.Add(particle);
        particle.ActivatePulseLaser(source, sourceRawElement, offset, target, targetRawElement);
	}
	
	public void AddParticleBurstSmall(ZalsaLix.Vector2 position, Team team, bool valid=true)
	{
		if(valid)
		{
			// Particles
		    for(int i=0;i<15;i++)
		    {
				// Fifteen SpotSmall particles fly out in random directions, each speed 6 plus
				// Randf(6), each with a colour picked from the team's particle colours.
				float angle = App.sRandom.Range(0.0f, (float)Math.PI*2.0f);
				float vel = 6.0f + App.sRandom.Randf(6.0f);
		
				ZalsaLix.Vector2 velocity = new ZalsaLix.Vector2((float)Math.Sin(angle), -(float)Math.Cos(angle)) * vel;
				int colour = (int) Team.ParticleColours[App.sRandom.Rand(Team.ParticleColours.Length)];
				ZalsaLix.Color colour1 = team.mColours[colour];
	
				App.sParticleManager.AddParticle(Particle.ParticleType.SpotSmall, position, velocity, colour1, colour1);
        	}
		}
	}
	
	public void AddParticleBurstLarge(ZalsaLix.Vector2 position, Team team, bool valid=true)
	{
		if(valid)
		{
			// Particles
		    for(int i=0;i<15;i++)
		    {
				float angle = App.sRandom.Range(0.0f, (float)Math.PI*2.0f);
				float vel = 9.0f + App.sRandom.Randf(6.0f);
		
				ZalsaLix.Vector2 velocity = new ZalsaLix.Vector2((float)Math.Sin(angle), -(float)Math.Cos(angle)) * vel;
				int colour = (int) Team.ParticleColours[App.sRandom.Rand(Team.ParticleColours.Length)];
				ZalsaLix.Color colour1 = team.mColours[colour];
	
				App.sParticleManager.AddParticle(Particle.ParticleType.Spot, position, velocity, colour1, colour1);
        	}
		}
	}
	
	//
	// Private Methods
	//
	private Particle GetInactiveParticle()
	{
		// When the pool is empty a new particle is made, so a busy frame grows the pool instead of
		// losing effects.
		if(m_ParticlesInactive.Count > 0)
		{
			return m_ParticlesInactive.Pop();
		}
		
		return new Particle();
	}
}
