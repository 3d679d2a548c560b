/*
 * Vehicle adds AI-driven movement to Entity: a steering behaviour's force is turned each update
 * into speed along a heading (pitch), and a named state machine and two countdowns decide when the
 * vehicle thinks and attacks. Activate randomises the countdowns and the speed and acceleration
 * limits, resolves behaviour names through App.sBehaviourManager and starts the state machine.
 * EntityUpdate then runs UpdateVelocity, which computes speed, pitch and mVelocity, and
 * UpdatePitch, which copies pitch into rotation. After that it steps the timers and the state
 * machine. State machine states can change behaviours, speed, acceleration and drag through
 * ReadAIStateConfig, and attack notifications are forwarded to the state machine.
 */
using System;
using Tuna;
using ZalsaLix;

public class Vehicle : Entity
{
	//Helpers
	public AITick			mBehaviourTimer = new AITick();

	//Behaviour Data
	public string			Behaviour { get; set; }
	public string			TargetBehaviour { get; set; }
	public bool				mBehaviourEnabled;

	public AIBehaviour		mBehaviour;
	public AIBehaviour		mTargetBehaviour;
	public AISteerTarget	mTargetSteering;

	//State machine data
	public string			StateMachine { get; set; }
	public AIStateMachine	mStateMachine;
	public AIStateMachineData mStateMachineData;
	public bool				mStateLocked;
	public float			ThinkTimer { get; set; }
	protected float			mThinkTime;
	public bool				mThink;
	public float			AttackTimer { get; set; }
	public float			mAttackTime;
	public ZalsaLix.Vector2	AttackRangeRange { get; set; }
	public float			AttackRangePowerRule { get; set; }
	public float			mAttackRange;
	public float			mPacifiedSpeedMultiplier;

	/// <summary>
	/// Force multiplier used when turning sharply, scaled by mSpeedMax / BrakingSpeedMax; for
	/// example mSpeedMax 12.5 gives 0.05 + 0.2 * 0.5 = 0.15, so slow vehicles lose more force.
	/// </summary>
	private static Vector2	BrakingRange = new Vector2( 0.05f, 0.25f );
	/// <summary>
	/// Fraction of speed removed per second during a scenery collision while turning more than
	/// about 45 degrees, from 0.75 for slow vehicles up to 3.0 at BrakingSpeedMax and above.
	/// </summary>
	private static Vector2	CollisionBrakingRange = new Vector2( 0.75f, 3.0f );
	
	private const float		BrakingSpeedMax = 25.0f;	
	private const float		BrakeCollision = 4.0f;
	private const float		MaxSpeedDampingTime = 0.5f;

	//Movement
	public const float		MinimumVehicleSpeed = 0.01f;
	private const float		MinimumSpeedForPitch = 1.0f;
	private const float		MinimumAccelForPitch = 5.0f;
	
	public float			mSpeedMaxBaseline;
	protected float			mSpeedMaxTarget;
	private float			mSpeedMaxTargetInterpolator;
	public float			mParamRescale;
	
	public float			AccelerationMaxBaseline { get; set; }
	public float			DragBaseline { get; set; }
	
	public float			SpeedVariationMulti { get; set; }
	public float			AccelerationVariationMulti { get; set; }
	
	protected float			mSpeed;
	private float			mSpeedLast;
	protected Vector2		mAccelerationVector;
	protected float			mAccelerationMaxCurrent;
	protected float			mDrag;

	public float			PitchSpeed { get; set; }
	private float 			mPitch;
	private float			mPitchInterpolator;
	
	public float			FrequentForceAccModifier { get; set; }
	
	//Collisions
	public float			mSceneryCollisionTimer;
	public bool				mCollidedWithScenery;

	//Misc
	public override float Pitch
	{
		get { return mPitch; }
		set { mPitch = value;}
	}
	
	private float			mVisiblePitch;
	/// <summary>
	/// The setter does nothing unless the vehicle is Rotateable, and it also sets mRotation.
	/// </summary>
	public override float VisiblePitch
	{
		get { return mVisiblePitch; }
		set 
		{ 
			if( Rotateable )
			{
				mVisiblePitch = value;
				mRotation = value;
			}
		}
	}

	private float			mRotationInterpolator;
	
	private Vector2			mForce;
	
	public override void CloneConfiguration(Mob mob)
	{
		base.CloneConfiguration(mob);
		
		// The cast throws InvalidCastException if mob is not a Vehicle; only configuration
		// properties are copied, not runtime state.
		Vehicle vehicle = (Vehicle)mob;
		
		vehicle.Behaviour = Behaviour;
		vehicle.TargetBehaviour = TargetBehaviour;
		vehicle.StateMachine = StateMachine;
		vehicle.ThinkTimer = ThinkTimer;
		vehicle.AttackTimer = AttackTimer;
		vehicle.AttackRangeRange = AttackRangeRange;
		vehicle.AttackRangePowerRule = AttackRangePowerRule;
		vehicle.AccelerationMaxBaseline = AccelerationMaxBaseline;
		vehicle.DragBaseline = DragBaseline;
		vehicle.SpeedVariationMulti = SpeedVariationMulti;
		vehicle.AccelerationVariationMulti = AccelerationVariationMulti;
		vehicle.PitchSpeed = PitchSpeed;
		vehicle.FrequentForceAccModifier = FrequentForceAccModifier;
	}
	
	public override void Activate (Attributes attributes, Vector2 atPosition, Colony colony, Team team)
	{
		// Entities activated without an angle start facing rotation zero.
		Activate(attributes, atPosition, 0.0f, colony, team);
	}

	public virtual void Activate (Attributes attributes, Vector2 atPosition, float atAngle, Colony colony, Team team)
	{
		base.Activate (attributes, atPosition, colony, team);

		mBehaviourEnabled = true;
		mBehaviour = null;
		mTargetSteering = null;
		// The first think and attack countdowns are random values based on their timers; after
		// expiry the think countdown resets to the full ThinkTimer.
		mThinkTime = App.sRandom.Randf( ThinkTimer );
		mThink = false;
		mAttackTime = App.sRandom.Randf( AttackTimer );
		mAttackRange = PowerRule( mAttributes.speed, AttackRangeRange, AttackRangePowerRule );

		SetBehaviour( App.sBehaviourManager.GetBehaviour( Behaviour ) );
		SetTargetBehaviour( App.sBehaviourManager.GetBehaviour( TargetBehaviour ) );

		// Captures the speed limit from the base activation before mSpeedMax is overwritten by the
		// randomised target below.
		mSpeedMaxBaseline = mSpeedMax;
		// For example, baseline 10 with SpeedVariationMulti 0.2 gives variation 1, so the target
		// falls between 9 and 11.
		float variation = mSpeedMaxBaseline * SpeedVariationMulti * 0.5f;
		mSpeedMaxTarget = mSpeedMaxBaseline + App.sRandom.Range( -variation, variation );
		variation = AccelerationMaxBaseline * AccelerationVariationMulti * 0.5f;
		mAccelerationMaxCurrent = AccelerationMaxBaseline + App.sRandom.Range( -variation, variation );
		mDrag = DragBaseline;
		
		mStateLocked = false;
		StartAIStateMachine();
		
		// Set after the state machine starts, so any target chosen during start applies at once
		// instead of easing in.
		mSpeedMax = mSpeedMaxTarget;
		mSpeedMaxTargetInterpolator = 0.0f;
		mSpeed = 0.0f;
		mSpeedLast = 0.0f;
		mParamRescale = 1.0f;
		mAccelerationVector = Vector2.zero;
		mForce = Vector2.zero;

		mRotation = atAngle;

		if( Rotateable )
		{
			mPitch = mRotation;
			mVisiblePitch = mRotation;
		}

		mPitchInterpolator = 0;
		mRotationInterpolator = 0;
		mSceneryCollisionTimer = 0;
		mCollidedWithScenery = false;
	}

    public override void EntityUpdate (float time)
	{
		// Saved so UpdateVelocity can tell whether the vehicle is slowing down.
		mSpeedLast = mSpeed;
		
		if( Rotateable && mVisiblePitch != mRotation )
		{
			mVisiblePitch = mRotation;
		}
		
		if( mSceneryCollisionTimer > 0.0f )
		{
			mSceneryCollisionTimer -= time;
		}
		
		mCollidedWithScenery = false;
		
		UpdateVelocity( time );
		UpdatePitch( time );

		mThink = false;
		// mThink is true for exactly one update each time the countdown runs out.
		mThinkTime -= time;
		if( mThinkTime <= 0.0f )
		{
			mThink = true;
			mThinkTime = ThinkTimer;
		}

		// The attack countdown stops at zero.
		if( mAttackTime > 0.0f )
		{
			mAttackTime -= time;
		}
		else
		{
			mAttackTime = 0.0f;
		}

		if( mStateMachine != null )
		{
			mStateMachine.Update( mStateMachineData, time );
		}

		if( App.sDebugRenderOptions.Enabled )
		{
			if( App.sDebugRenderOptions.Vehicles )
			{
				if( mStateMachine != null )
				{
					mStateMachine.UpdateDebug( mStateMachineData );
				}
				if( mBehaviourEnabled && mBehaviour != null )
				{
					StatRecord( "~Cg~Behaviour:~Cw~{0}", mBehaviour.mName );
					if( mTargetBehaviour != null )
					{
						StatRecordLine( " ~Cg~Target:~Cw~{0}", mTargetBehaviour.mName );
					}
					else
					{
						StatRecordLine( "" );
					}
				}
				StatRecordLine( "~Cg~Speed:~Cw~{0,4:F2} ~Cg~Vel:~Cw~{1,5:F2}, {2,5:F2}", mSpeed, mVelocity.x, mVelocity.y );
				Vector2 force = mAccelerationVector.normalized;
				StatRecordLine( "~Cg~Force:~Cw~{0,5:F2}, {1,5:F2}", force.x, force.y );
			}
		}
	}
	
	public override void RenderDebug ()
	{
		if( App.sDebugRenderOptions.Steerings )
		{
			if( mBehaviourEnabled && mBehaviour != null )
			{
				mBehaviour.Steering.RenderDebug( this );
			}
		}

		if( App.sDebugRenderOptions.Vehicles )
		{
			if( mStateMachine != null )
			{
				mStateMachine.RenderDebug( mStateMachineData );
			}
		}

		base.RenderDebug ();
	}

	protected void StartAIStateMachine()
	{
		// The data object is recreated on every start; a null StateMachine name skips the lookup.
		mStateMachineData = new AIStateMachineData( this );
		if( StateMachine != null )
		{
			mStateMachine = AIStateMachine.GetAIStateMachine( StateMachine );
			if( mStateMachine == null )
			{
				TTDebug.Error( "State machine:" + StateMachine + " doesn't exist. Vehicle:" + Name );
			}
			else
			{
				mStateMachine.Start( mStateMachineData );
			}
		}
	}

	/// <summary>
	/// Each field only overrides current values when set: null names, non-positive multipliers and
	/// negative drag leave settings as they are, while a drag of zero is applied.
	/// </summary>
	public void ReadAIStateConfig( AIState state )
	{
		if( state.Behaviour != null )
		{
			SetBehaviour( App.sBehaviourManager.GetBehaviour( state.Behaviour ) );
		}
		if( state.TargetBehaviour != null )
		{
			SetTargetBehaviour( App.sBehaviourManager.GetBehaviour( state.TargetBehaviour ) );
		}
		if( state.Sprite != null )
		{
			SetSpriteDef( state.Sprite, true );
		}
		if( state.SpeedMulti > 0.0f )
		{
			// With baseline 10, SpeedMulti 0.5 and SpeedVariationMulti 0.2, variation is 0.5, so
			// the target falls between 4.5 and 5.5.
			float speedVariation = mSpeedMaxBaseline * state.SpeedMulti * SpeedVariationMulti * 0.5f;
			mSpeedMaxTarget = mSpeedMaxBaseline * state.SpeedMulti + App.sRandom.Range( -speedVariation, speedVariation );

			if(mBehaviourEnabled && mBehaviour != null)
			{
				mBehaviourTimer.RandomStartTime();
			}
		}
		if( state.AccelerationMulti > 0.0f )
		{
			float accelerationVariation = AccelerationMaxBaseline * state.AccelerationMulti * AccelerationVariationMulti * 0.5f;
			mAccelerationMaxCurrent = AccelerationMaxBaseline * state.AccelerationMulti + App.sRandom.Range( -accelerationVariation, accelerationVariation );
		}
		if( state.Drag >= 0.0f )
		{
			mDrag = state.Drag;
		}
	}

	/// <summary>
	/// A null behaviour also clears the acceleration vector; otherwise the tick timer copies the
	/// steering's tick settings and gets a random start time.
	/// </summary>
	public void SetBehaviour( AIBehaviour behaviour )
	{
		if( behaviour != null )
		{
			mBehaviour = behaviour;
			mBehaviourTimer.mTickTime = mBehaviour.Steering.Tick.mTickTime;
			mBehaviourTimer.mRandomRange = mBehaviour.Steering.Tick.mRandomRange;
			mBehaviourTimer.RandomStartTime();
		}
		else
		{
			mBehaviour = null;
			mAccelerationVector = Vector2.zero;
		}
	}

	public void SetTargetBehaviour( AIBehaviour behaviour )
	{
		if( behaviour != null )
		{
			mTargetBehaviour = behaviour;
			// The cast throws if the behaviour's steering is not an AISteerTarget.
			mTargetSteering = (AISteerTarget)behaviour.Steering;
		}
		else
		{
			mTargetBehaviour = null;
			mTargetSteering = null;
		}
	}
	
	private void UpdateVelocity( float time )
	{
		// Pacified vehicles scale their target speed by the multiplier stored in EnterPacified.
		float maxSpeed = !IsPacified ? mSpeedMaxTarget : mSpeedMaxTarget * mPacifiedSpeedMultiplier;

		//Steering
		if( mBehaviourEnabled && mBehaviour != null )
		{
			// During a scenery collision the full force is recalculated every update; otherwise
			// only when the tick timer is due, and the cheaper frequent force is used between
			// ticks.
			if(mSceneryCollisionTimer > 0.0f || mBehaviourTimer.WillTick())
			{
				// mParamRescale is at least 1 and grows as max speed falls below baseline;
				// baseline 10 and maxSpeed 5 give 2, and an ungrouped vehicle outside a collision
				// then gets otherRescale between 5 and 9 for ShouldTick.
				mParamRescale = TTMathf.Max( 1.0f, mSpeedMaxBaseline / maxSpeed ); 
			
				float otherRescale = 1.0f;
				if(mSceneryCollisionTimer <= 0.0f && mAIGroup == null)
				{
					otherRescale = 1.0f + (mParamRescale-1.0f) * (4.0f + App.sRandom.Randf( 4.0f ));
				}
				

				if(mSceneryCollisionTimer > 0.0f || mBehaviourTimer.ShouldTick( otherRescale ))
				{
					mForce = mBehaviour.Steering.CalculateForce( this );
					float sqrMagnitude = mForce.sqrMagnitude;
					// The force is only normalised when longer than 1, so its magnitude stays at
					// or below 1.
					if( sqrMagnitude > 1.0f )
					{
						mForce = TTUtils.FastNormalise( mForce, sqrMagnitude );
					}
				}
			}
			else
			{
				Vector2 forceFrequnet = mBehaviour.Steering.CalculateForceFrequent( this );
				// A zero frequent force keeps the previous force.
				if(!ExtensionMethods.IsZero( forceFrequnet ))
				{
					mForce = forceFrequnet;
					float sqrMagnitude = mForce.sqrMagnitude;
					if( sqrMagnitude > 1.0f )
					{
						mForce = TTUtils.FastNormalise( mForce, sqrMagnitude );
					}
				}
			}
			
			float forceMagnitude = mForce.magnitude;
			

			// Forces at or below 0.025 leave speed and pitch unchanged here.
			if( forceMagnitude > 0.025f )
			{
				// Atan2(x, -y) makes pitch zero point along negative y, matching the (sin, -cos)
				// heading used for the velocity below.
				float steerToPitch = TTMathf.Atan2( mForce.x, -mForce.y );

				//Angular difference (radians)
				float angularDifference = TTMathf.AngularDifference( steerToPitch, mPitch );

				float cosA = TTMathf.Cos( angularDifference );
				// cosA below 0.5 means the desired heading is more than 60 degrees off the current
				// pitch.
				if(cosA < 0.5f )
				{
					float brakeValue = TTMathf.Min( 1.0f, mSpeedMax / BrakingSpeedMax );
				
					forceMagnitude *= BrakingRange.x + ( BrakingRange.y - BrakingRange.x ) * brakeValue;
				}

				//Increase speed
				mSpeed += cosA * forceMagnitude * mAccelerationMaxCurrent * time;

				if( mSceneryCollisionTimer > 0.0f )
				{
					if(cosA < 0.7f)
					{
						float brakeValue = TTMathf.Min( 1.0f, mSpeedMax / BrakingSpeedMax );
				
						float brakeRange = CollisionBrakingRange.x + ( CollisionBrakingRange.y - CollisionBrakingRange.x ) * brakeValue;
						mSpeed -= mSpeed * brakeRange * time;
					}
				}

				if( mSpeed < MinimumVehicleSpeed )
				{
					mSpeed = 0.0f;
				}

				//Smooth transition of pitch
				mPitch = TTMathf.SmoothDampAngleRadians( mPitch, steerToPitch, ref mPitchInterpolator, 0.1f, PitchSpeed );
			}
		}

		//Speed Management
		//Moving up/down to targeted speed maximum
		if( mSpeedMax > maxSpeed )
		{
			// Only reductions of max speed are eased, over MaxSpeedDampingTime; increases apply
			// immediately.
			mSpeedMax = TTMathf.SmoothDamp( mSpeedMax, maxSpeed, ref mSpeedMaxTargetInterpolator, MaxSpeedDampingTime );
		}
		else if( mSpeedMax != maxSpeed )
		{
			mSpeedMax = maxSpeed;
		}

		// A vehicle that is below the minimum speed and still slowing is stopped completely,
		// including its velocity.
		if( mSpeed < MinimumVehicleSpeed && mSpeed < mSpeedLast )
		{
			mSpeed = 0.0f;
			mVelocity = Vector2.zero;
		}
		else
		{
			if( mSpeed > mSpeedMax )
			{
				mSpeed = mSpeedMax;
			}

			//Apply drag
			if( mDrag != 0.0f && mSpeed > MinimumVehicleSpeed )
			{
				// For example, speed 10, drag 0.5 and time 0.1 remove 0.5, leaving 9.5.
				mSpeed -= (mSpeed * mDrag) * time;

				//Have we come to a compleat stop
				if( mSpeed < MinimumVehicleSpeed )
				{
					mSpeed = 0.0f;
				}
			}

			// Velocity is speed along the pitch heading.
			mVelocity = mSpeed * new Vector2( TTMathf.Sin( mPitch ), -TTMathf.Cos( mPitch ) );
		}
	}

	private void UpdatePitch( float time )
	{
		if( Rotateable )
		{
			mVisiblePitch = mPitch;
			mRotation = mVisiblePitch;
		}
		else if( !TTMathf.Approximately( mRotation, 0.0f ) )
		{
			// Vehicles that cannot rotate ease their rotation back to zero.
			mRotation = TTMathf.SmoothDampAngleRadians( mRotation, 0.0f, ref mRotationInterpolator, 1.0f );
		}
	}

	public override bool AttackedBy (Entity other, float damage)
	{
		// The state machine is only told about an attack the vehicle survived.
		bool death = base.AttackedBy (other, damage);
		if (death == false)
		{
			if( mStateMachine != null )
			{
				mStateMachine.OnAttacked( mStateMachineData, other );
			}
		}
		
		return death;
	}
	
	public override void OnFloraAttacked (Entity other)
	{
		if( mStateMachine != null )
		{
			mStateMachine.OnFloraAttacked( mStateMachineData, other );
		}
	}

	public override void EnterStasis (float time)
	{
		mStasisTime = time;
		base.EnterStasis (time);
	}

	public override void EnterPacified (float time, float attackMulti, float speedMulti)
	{
		// The multipliers are stored before the base call; the speed multiplier is read each
		// update in UpdateVelocity.
		mPacifiedTime = time;
		mAttackDamage *= attackMulti; 
		mPacifiedSpeedMultiplier = speedMulti;
		base.EnterPacified (time, attackMulti, speedMulti);
	}
}
