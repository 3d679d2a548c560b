/*
 * Simulates a one-axis joint with angular velocity, friction and an optional spring toward a rest
 * angle, stepping in fixed 1/60 increments. FloraElement creates one per hinged branch and calls
 * Update on full-processing ticks with the parent angle, the desired offset and any torque. The
 * hinge then rewrites the caller's angle in place.
 */
using System;
using Tuna;

public class Hinge
{
	private bool mSprung;
	
	private float mAngleLimit;
	private float mStiffness;
	private float mAngularVelocity;
	private float mJointFriction;
	private float mLastTime;
	
	public float AngleLimit { get { return mAngleLimit; } set { mAngleLimit = value; } }
	public float Stiffness { get { return mStiffness; } set { mStiffness = value; } }
	public float AngularVelocity { get { return mAngularVelocity; } set { mAngularVelocity = value; } }
	/// <summary>
	/// Negative values become zero. The value multiplies angular velocity on each step, so 1 keeps
	/// the velocity and 0 stops it.
	/// </summary>
	public float JointFriction { get { return mJointFriction; } set { if(value < 0f) value = 0f; mJointFriction = value; } }
	
	
	/// <summary>
	/// Without stiffness the hinge is unsprung: only torque moves it, and friction slows it.
	/// </summary>
	public Hinge(float friction, float angleLimit)
	{
		mJointFriction = friction;
		mAngleLimit = angleLimit;

		mStiffness = 0f;
		mAngularVelocity = 0;
		mSprung = false;
		
		mLastTime = 0f;
	}
	
	
	public Hinge(float friction, float angleLimit, float stiffness)
	{
		mJointFriction = friction;
		mAngleLimit = angleLimit;
		mStiffness = stiffness;
		mAngularVelocity = 0f;
		mSprung = true;
		
		mLastTime = 0f;
	}
	
	
	public void SetToRest()
	{
		mAngularVelocity = 0f;
	}
	
	
	/// <summary>
	/// Returns at once, without banking time, when there is no velocity or torque and there is
	/// either no spring or the angle is already at the target. Otherwise time is spent in whole
	/// 1/60 steps with the remainder carried; 0.04 gives two steps and leaves about 0.0067. The
	/// same torque is applied on every step.
	/// </summary>
	public void Update(float time, float baseAngle, float desiredAngle, ref float mCurrentAngle, float torque)
	{
		if( mAngularVelocity == 0f && torque == 0f ) {
			// Check for spring movement
			if( !mSprung || mCurrentAngle == baseAngle + desiredAngle ) {
				return;
			}
		}
		
		const float fixedIncrement = 1f / 60f;
		mLastTime += time;
		
		while( mLastTime >= fixedIncrement ) {
			InternalUpdate( torque, baseAngle, desiredAngle, ref mCurrentAngle );
			mLastTime -= fixedIncrement;
		}
	}

	
	/// <summary>
	/// Adds torque, then a spring pull equal to the clamped angular error times stiffness. Near the
	/// target, with no torque and negligible velocity, the angle snaps exactly and motion stops.
	/// Friction then scales the velocity, and the angle is wrapped into -2π to 2π.
	/// </summary>
	private void InternalUpdate(float torque, float baseAngle, float desiredAngle, ref float mCurrentAngle)
	{
		const float fixedIncrement = 1f / 60f;
		mAngularVelocity += torque * fixedIncrement;
		
		if( mSprung ) {
			// Convert the branch back towards its desired angle.
			float aangle = baseAngle + desiredAngle;
			float diff = TTMathf.AngularDifference( aangle, mCurrentAngle );
			if( TTMathf.Abs(diff) > 0.001f ) {
				// SpringDiff Angular Velocity
				diff = TTMathf.Clamp( diff, -mAngleLimit, mAngleLimit );
				mAngularVelocity += diff * mStiffness;
			}
			else {		// Force no velocity/stiffness to remove jitter
				if( torque == 0f && TTMathf.Abs(mAngularVelocity) < 0.001f ) {
					// 0.001 rad is too small to break it free of spring mode
					mAngularVelocity = 0f;
					mCurrentAngle = aangle;
					
					return;
				}
			}
		}
		
		if( TTMathf.Abs(mAngularVelocity) > 0.001f ) {
			mAngularVelocity *= mJointFriction;
			
			mCurrentAngle += mAngularVelocity * fixedIncrement;
			
			while( mCurrentAngle > TTMathf.PI * 2f ) {
				mCurrentAngle -= TTMathf.PI * 2f;
			}
			
			while( mCurrentAngle < -TTMathf.PI * 2f ) {
				mCurrentAngle += TTMathf.PI * 2f;
			}
		}
	}
}
