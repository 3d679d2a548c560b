/*
 * Pooled particles carry the game's visual effects: drifting spots and circles, spinning wings,
 * wandering dust, explosions, player warnings and short pulse-laser beams. A ParticleManager calls
 * one of the Activate methods to set a particle up, then calls Update once per frame and Render to
 * draw it. When Update returns false, or an entity the laser depends on is trashed, the manager
 * calls OnTrash and reuses the object. An ExplosionFlash must be rendered before its next Update
 * can replace it with an ExplosionBloom, and the bloom spawns Spot particles through the shared
 * App.sParticleManager.
 */
using System;
using System.Linq;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Tuna;

public class Particle
{
	//
	// Types
	//
	public enum ParticleType
	{
		Circle,
		Spot,
		SpotSmall,
		CircleSmall,
		Wing,
		PulseLaser,
		BeamLaser,
		Dust,
		ExplosionFlash,
		ExplosionBloom,
		Warning
	}
	
	//
	// Fields
	//
	public bool m_Active;
	private ParticleType m_ParticleType;
	private float m_Life;
	private float m_MaxLife;
	private float m_Angle;
	private float m_AngleVel;
	private ZalsaLix.Vector2 m_Position;
	private ZalsaLix.Vector2 m_Velocity;
	private ZalsaLix.Color m_Colour;
	private ZalsaLix.Color m_Colour2;
	/// <summary>
	/// Seconds left before a Dust particle picks a new turning speed; it starts at zero so the
	/// first Update picks one at once.
	/// </summary>
	private float m_TurningTime;
	private float m_Alpha;
	private float m_Radius;
	private Team m_Team;
	/// <summary>
	/// Set by Render so that Update only turns an ExplosionFlash into a bloom after the flash has
	/// been drawn at least once.
	/// </summary>
	private bool m_Rendered;
		
	// Source
	private Entity m_Source;
	private SpriteInstance.RawElement m_SourceRawElement;
	/// <summary>
	/// Local offset on the source sprite element that the laser starts from, passed to
	/// GetTransformedPoint.
	/// </summary>
	private ZalsaLix.Vector2 m_Offset;
	
	// Target
	private Entity m_Target;
	private SpriteInstance.RawElement m_TargetRawElement;
	
	// Targetting position FloraLeaf
	private FloraLeaf m_Leaf;
	
	//
	// Constructors
	//
	public Particle() {}
	
	
	//
	// Public Methods
	//
	public void Activate(ParticleType type, ZalsaLix.Vector2 position, float radius, Team team, float time)
	{
		m_ParticleType = type;
		m_Position = position;
		m_Team = team;
		m_Radius = radius;
		
		// Only the two explosion types set a lifetime here; for any other type m_MaxLife keeps
		// whatever this pooled object last held.
		switch(type)
		{
		case ParticleType.ExplosionFlash:
			m_Rendered = false;
			m_MaxLife = 0.2f;
			break;
		case ParticleType.ExplosionBloom:
			m_MaxLife = 1.5f;
			m_Colour = m_Team.mColours[0];
			
			// The cast binds before the multiply, so a radius of 2.7 becomes 2 and then gives 4
			// spots, and the count is capped at 5.
			int count = Math.Min((int)m_Radius*2, 5);
			for(int i=0;i<count;i++)
			{
				float angle = App.sRandom.Randf(((float)Math.PI) * 2.0f);
				float vel = 2.0f + App.sRandom.Randf(m_Radius-2.0f);
				
				// With angle 0 the direction is (0, -1), so angles are measured from the negative
				// y axis.
				ZalsaLix.Vector2 velocity = new ZalsaLix.Vector2((float)Math.Sin(angle), -(float)Math.Cos(angle)) * vel;
				int colour = (int) Team.ParticleColours[App.sRandom.Rand(Team.ParticleColours.Length)];
				ZalsaLix.Color colour1 = m_Team.mColours[colour];
				
				App.sParticleManager.AddParticle(Particle.ParticleType.Spot, m_Position, velocity, colour1, colour1);				
			}	
			break;	
		}
			
		// Life starts full so that Render's m_Life / m_MaxLife ratios begin at 1.
		m_Life = m_MaxLife;
	}
	
	public void Activate(ParticleType type, ZalsaLix.Vector2 position, ZalsaLix.Vector2 velocity, ZalsaLix.Color colour1, ZalsaLix.Color colour2, float scale)
	{
		// Members
		m_Angle = 0.0f;
		m_AngleVel = 0.0f;
		m_ParticleType = type;
		m_Colour = colour1;
		m_Colour2 = colour2;
		m_Position = position;
		m_Velocity = velocity;
		
		// Each type gets its own lifetime; Spot, for example, lives 2 seconds plus up to twice the
		// value Randf() returns.
		switch(m_ParticleType)
		{
		case ParticleType.Circle:
			m_Life = m_MaxLife = 3.0f;
			break;
			
		case ParticleType.Spot:
			m_Life = m_MaxLife = 2.0f + App.sRandom.Randf()*2.0f;
			break;
			
		case ParticleType.SpotSmall:
			m_Life = m_MaxLife = 1.5f + App.sRandom.Randf()*1.5f;
			break;
			
		case ParticleType.CircleSmall:
			m_Life = m_MaxLife = 1.5f + App.sRandom.Randf()*1.5f;
			break;

		case ParticleType.Wing:
			m_Life = m_MaxLife = 1.0f + App.sRandom.Randf();
			m_Angle = App.sRandom.Randf() * 2.0f * (float)Math.PI;		// Rotation
			m_AngleVel = (App.sRandom.Randf()-0.5f) * 40.0f;			// Rotation Speed
			break;
			
		case ParticleType.Dust:
			m_Life = m_MaxLife = App.sRandom.Randf()*3.0f + 3.0f;
			m_TurningTime = 0.0f;
			// Per-particle opacity factor that Render multiplies into the Dust fade.
			m_Alpha = App.sRandom.Randf(0.5f) + 0.5f;
			break;
			
		case ParticleType.Warning:
			m_Life = m_MaxLife = 3.0f;
			break;
		}
	}
	
	/// <summary>
	/// Each overload stores a different kind of beam end (a fixed point, a FloraLeaf or an entity)
	/// and then runs the shared setup; Render checks m_Target, then m_Leaf, then falls back to
	/// m_Position.
	/// </summary>
	public void ActivatePulseLaser(Entity source, SpriteInstance.RawElement sourceRawElement, ZalsaLix.Vector2 offset, ZalsaLix.Vector2 position)
	{
		m_Source = source;
		m_SourceRawElement = sourceRawElement;
		m_Offset = offset;
		m_Position = position;
		ActivatePulseLaser();
	}
	
	public void ActivatePulseLaser(Entity source, SpriteInstance.RawElement sourceRawElement, ZalsaLix.Vector2 offset, FloraLeaf leaf)
	{
		m_Source = source;
		m_SourceRawElement = sourceRawElement;
		m_Offset = offset;
		m_Leaf = leaf;
		ActivatePulseLaser();
	}
	
	public void ActivatePulseLaser(Entity source, SpriteInstance.RawElement sourceRawElement, ZalsaLix.Vector2 offset, Entity target, SpriteInstance.RawElement targetRawElement)
	{
		m_Source = source;
		m_SourceRawElement = sourceRawElement;
		m_Offset = offset;
		m_Target = target;
		m_TargetRawElement = targetRawElement;
		ActivatePulseLaser();
	}
	
	/// <summary>
	/// Must run after m_Source is set, because the colour is read from the source's team colours.
	/// The "OnEntityTrash" listener lets the beam end itself when its source or target goes away,
	/// and OnTrash removes it again.
	/// </summary>
	private void ActivatePulseLaser()
	{
		// SetType
		m_ParticleType = ParticleType.PulseLaser;
		
		// Events
		TTEventManager.AddListener("OnEntityTrash", EntityTrashListener, this);
				
		// Timing
		m_Life = m_MaxLife = 0.25f;
		
		// Colour
		m_Colour = m_Source.mTeamColours[7];
	}
	
	/// <summary>
	/// Clears the references and the listener so that a pooled particle holds no entities and gets
	/// no events after reuse; m_Active set to false makes ParticleManager.Trash look in the pending
	/// list next time.
	/// </summary>
	public void OnTrash()
	{
		if(m_ParticleType == ParticleType.PulseLaser)
		{
			TTEventManager.RemoveReceiver(this);
			m_Source = null;
			m_SourceRawElement = null;
			m_Target = null;
			m_TargetRawElement = null;
			m_Leaf = null;
		}
		m_Team = null;
		m_Active = false;
	}
	
	/// <summary>
	/// Trashes this particle if the trashed entity is the leaf's flora, the source or the target,
	/// so Render never reads the position of a trashed entity.
	/// </summary>
	void EntityTrashListener(string ev, object sender, object[] data)
    {
        Entity e = (Entity)sender;
		
		// Leaf
		if(m_Leaf != null && m_Leaf.mFlora == e)
		{
			App.sParticleManager.Trash(this);	
		}
		else 
		// Other
		if(m_Source == e || m_Target == e)
		{
			App.sParticleManager.Trash(this);
		}
    }
	
	/// <summary>
	/// Returns false once the life has run out, or when a type ends early, and the manager then
	/// trashes the particle; PulseLaser has no case here and only counts down its 0.25 seconds.
	/// </summary>
	public bool Update(float time)
	{
		m_Life -= time;

		if(m_Life <= 0.0f)
		{
			return false;
		}
		else
		{
			switch(m_ParticleType)
			{
			case ParticleType.Circle:
				m_Position += m_Velocity * time;
				break;
				
			case ParticleType.Spot:
				m_Position += m_Velocity * time;
				// The damping is applied once per call, not scaled by time, so the slowdown
				// depends on how often Update runs.
				m_Velocity *= 0.97f;
				break;
				
			case ParticleType.SpotSmall:
				m_Position += m_Velocity * time;
				m_Velocity *= 0.97f;
				break;
				
			case ParticleType.CircleSmall:
				m_Position += m_Velocity * time;
				m_Velocity *= 0.97f;
				break;
				
			case ParticleType.Wing:
				m_Position += m_Velocity * time;
				m_Velocity *= 0.97f;
				m_AngleVel *= 0.97f;
				m_Angle += m_AngleVel * time;
				break;
				
			case ParticleType.Dust:
				m_TurningTime -= time;
				if(m_TurningTime <= 0.0f)
				{
					// Picks a new turning rate between -π/2 and π/2 radians per second and holds
					// it until m_TurningTime runs out again.
					m_AngleVel = ((float)Math.PI) * App.sRandom.Range(-0.5f, 0.5f);
					m_TurningTime = App.sRandom.Randf() + 1.0f;
				}
				float turn = m_AngleVel*time;
				float cos = (float)Math.Cos(turn);
				float sin = (float)Math.Sin(turn);
				float velX = m_Velocity.x;
				// Rotates the velocity by the angle turn with the 2D rotation matrix; velX keeps
				// the old x so that y uses the value from before the change. Speed stays the same
				// and only the heading changes.
				m_Velocity.x = velX * cos - m_Velocity.y * sin;
				m_Velocity.y = velX * sin + m_Velocity.y * cos;
				m_Position += m_Velocity * time;
				break;
				
			case ParticleType.ExplosionFlash:
				// Hands over to an ExplosionBloom of the same radius and team after the first
				// drawn frame; the flash's own 0.2 s life ends it if it is never drawn.
				if(m_Rendered)
				{
					App.sParticleManager.AddParticle(Particle.ParticleType.ExplosionBloom, m_Position, m_Radius, m_Team);
					return false;
				}
				break;
				
			case ParticleType.Warning:
				// Follows the player ship and ends as soon as the ship is no longer alive.
				if(!App.sGame.mPlayerShip.IsAlive)
				{
					return false;	
				}
				m_Position = App.sGame.mPlayerShip.mPosition;
				break;
			}
		}
		return true;
	}
	
	public void Render()
	{
		switch(m_ParticleType)
		{				
		case ParticleType.Circle:
			break;
			
		case ParticleType.Spot:
			// Fades as life runs down and grows with the square of elapsed time: at half life the
			// alpha is 0.5 × 0.8 = 0.4 of the colour's alpha and the size is 0.3 + 0.25 × 4 = 1.3.
			float alpha1 = m_Life / m_MaxLife;
			float i1 = (1.0f - alpha1);
			ZalsaLix.Color colour1 = new ZalsaLix.Color(m_Colour.r, m_Colour.g, m_Colour.b, m_Colour.a * alpha1 * 0.8f);
			App.sDrawing.ParticleCircle((int)ResourceManager.Textures.ParticleCircle, m_Position, 0.3f+(i1*i1)*4.0f, colour1);
			break;
			
		case ParticleType.SpotSmall:
			float alpha2 = m_Life / m_MaxLife;
			float i2 = (1.0f - alpha2);
			ZalsaLix.Color colour2 = new ZalsaLix.Color(m_Colour.r, m_Colour.g, m_Colour.b, m_Colour.a * alpha2 * 0.8f);
			App.sDrawing.ParticleCircle((int)ResourceManager.Textures.ParticleCircle, m_Position, 0.3f+(i2*i2)*1.0f, colour2);
			break;
			
		case ParticleType.CircleSmall:
			float alpha3 = m_Life / m_MaxLife;
			float i3 = (1.0f - alpha3);
			ZalsaLix.Color colour3 = new ZalsaLix.Color(m_Colour.r, m_Colour.g, m_Colour.b, m_Colour.a * alpha3 * 0.8f);
			App.sDrawing.ParticleCircle((int)ResourceManager.Textures.ParticleTexture1, m_Position, 0.3f+(i3*i3)*1.0f, colour3);
			break;
			
		case ParticleType.Wing:
			float alpha4 = m_Life / m_MaxLife;
			ZalsaLix.Color colour4 = new ZalsaLix.Color(m_Colour.r, m_Colour.g, m_Colour.b, m_Colour.a*alpha4);
			ZalsaLix.Color colour5 = new ZalsaLix.Color(m_Colour2.r, m_Colour2.g, m_Colour2.b, m_Colour2.a*alpha4);
			// Both colours fade linearly with remaining life.
			App.sDrawing.Sprite((int)ResourceManager.Textures.ParticleSoftCircle, Drawing.DrawTypes.RotateCenterHotspot, m_Position, m_Angle, 0.5f, 2.0f, colour4, colour5);
			break;
			
		case ParticleType.PulseLaser:
			float alpha5 = m_Life / m_MaxLife;
			ZalsaLix.Color colour6 = new ZalsaLix.Color(m_Colour.r, m_Colour.g, m_Colour.b, m_Colour.a*alpha5);
			
			// Both ends are worked out again each frame, so the beam follows moving entities and
			// sprite elements.
			ZalsaLix.Vector2 source = ZalsaLix.Vector2.zero;
			ZalsaLix.Vector2 target = ZalsaLix.Vector2.zero;
			
			// Source
			if(m_SourceRawElement == null)
			{
				source = m_Source.mPosition;
			}
			else
			{
				source = m_Source.mSpriteInstance.GetTransformedPoint(m_SourceRawElement, m_Offset, m_Source.mPosition, m_Source.Scale, m_Source.VisiblePitch);	
			}
			
			// Target
			if(m_Target != null)
			{
				if(m_TargetRawElement == null)
				{
					target = m_Target.mPosition;
				}
				else
				{
					target = m_Target.mSpriteInstance.GetTransformedPoint(m_TargetRawElement, ZalsaLix.Vector2.zero, m_Target.mPosition, m_Target.Scale, m_Target.VisiblePitch);	
				}
			}
			else if(m_Leaf != null)
			{
				target = m_Leaf.GetTargettingPosition();
			}
			else
			{
				target = m_Position;
			}
			
			// pre scale
			ZalsaLix.Vector2 line = target-source;
			// While more than half the life remains, the scale is 0 and the full beam shows; after
			// that the start slides toward the target. At alpha 0.25 the scale is 1 − 0.5 = 0.5,
			// so the beam covers only its far half.
			float scale = TTMathf.Min(1.0f, alpha5*2.0f);
			scale = 1.0f-scale;
			source += line*scale;
			
			// The beam is drawn on the ammo layer, and the previous layer is put back so that
			// later particles still draw on the particle layer.
			Drawing.Layers oldDrawingLayers = App.sDrawing.SwapLayer(Drawing.Layers.ForegroundAmmo);
			App.sDrawing.SpriteLine((int)ResourceManager.Textures.ParticleSoftSidesSquare, source, target, 0.25f, colour6, colour6);
			App.sDrawing.SwapLayer(oldDrawingLayers);
			break;
			
		case ParticleType.Dust:
			// Fades in over the first half of life and out over the second: after 25% of the
			// lifetime j is 0.25 / 0.5 = 0.5, and after 75% it is 0.25 / 0.5 = 0.5 again.
			float j = 1.0f-(m_Life / m_MaxLife);
			if(j < 0.5f)
			{
				j /= 0.5f;
			}
			else
			{
				j = m_Life / m_MaxLife;
				j /= 0.5f;
			}
			ZalsaLix.Color colour7 = new ZalsaLix.Color(m_Colour.r, m_Colour.g, m_Colour.b, m_Colour.a*j * m_Alpha);
			App.sDrawing.ParticleCircle((int)ResourceManager.Textures.ParticleSoftCircle, m_Position, 1.0f, colour7);
			break;
			
		case ParticleType.ExplosionFlash:
			if(!m_Rendered)
			{
				m_Rendered = true;
			}
			ZalsaLix.Color colourE = new ZalsaLix.Color(1.0f,0.4f,0.3f,0.7f);
			App.sDrawing.Sprite((int)ResourceManager.Textures.ParticleSoftCircle, m_Position, m_Radius * 1.05f, colourE);
			break;
			
		case ParticleType.ExplosionBloom:
			float r;
			// The radius grows linearly from 1 to m_Radius over the first 0.3 s and then holds;
			// for example, 0.15 s in gives 1 + 0.5 × (m_Radius − 1).
			if(m_Life < (m_MaxLife - 0.3f))
			{
				r = m_Radius;
			}
			else
			{
				float s = (m_MaxLife - m_Life) / 0.3f;
				r = 1.0f + s * (m_Radius-1.0f);
			}
			// Since 1 − a equals m_Life / m_MaxLife, the final alpha is half the team colour's
			// alpha times the life fraction left.
			float a = 1.0f-(m_Life / m_MaxLife);
			
			ZalsaLix.Color c = m_Colour;
			c.a *= 0.5f;
			c.a *= 1.0f-a;
			
			App.sDrawing.Sprite((int)ResourceManager.Textures.ParticleCircle, m_Position, r, c);
			break;
			
		case ParticleType.Warning:
			float alpha6 = m_Life / m_MaxLife;
			float i6 = (1.0f - alpha6);
			ZalsaLix.Color colour8 = new ZalsaLix.Color(m_Colour.r, m_Colour.g, m_Colour.b, m_Colour.a * alpha6);
			// A ring that grows from 3 to 11 in size while it fades out over its 3 seconds.
			App.sDrawing.ParticleCircle((int)ResourceManager.Textures.ParticleTexture1, m_Position, 3.0f+(i6*i6)*8.0f, colour8);
			break;
		}
	}
}
