/*
 * Models one segment of a growing plant as a node in a tree. Each element keeps its parent and a
 * list of children, and the Flora it belongs to supplies the species settings. Initialise places a
 * new element at its parent's end point, or at the Flora's position for a root. FixedUpdate then
 * recurses through the children each tick: it grows length and thickness toward their targets,
 * blends colour and local damage, and derives the angle either directly or through a Hinge driven
 * by forces from AddForce. End points are recomputed from angle and length and passed down to the
 * children. SetStunted freezes growth and, when the level check allows, climbs to every ancestor.
 */
using System;
using System.Collections.Generic;
using Tuna;
using ZalsaLix;

public class FloraElement
{
	public enum FloraElementTypes
	{
		Unknown,
		Branch,
		Leaf,
	}
	
	protected const float ColonyAreaRange	= 4f;		// Based on the radius of MaleFly
	protected const float ColonyFloraRange	= 0f;		// Based no radius of flora

	/// <summary>
	/// Starting thickness for every new element. InitialiseCommon sets it before computing the
	/// thickness growth rate, so growth runs from this floor rather than from zero.
	/// </summary>
	protected const float MinimumThickness	= 0.03f;

	protected FloraElementTypes mElementType = FloraElementTypes.Unknown;
	public Flora mFlora;

	public FloraElement mParent;
	protected List<FloraElement> mChildren;

	protected bool mAutoExpand;
	protected bool mStunted;
	/// <summary>
	/// Distance field sample at the end point from the previous collision test.
	/// SceneryCollisionTest compares each new sample against it to detect a rise, and FloraBranch
	/// reads it when a branch finishes growing.
	/// </summary>
	protected int mLastSceneryProximity;

	/// <summary>
	/// Zero for an element created from a Flora; otherwise the parent's depth plus one.
	/// </summary>
	protected int mDepth;

	/// <summary>
	/// Working copy of the angle offset. Each full-processing FixedUpdate copies mAngleOffsetTarget
	/// into it, and SetStunted freezes the target back to this value.
	/// </summary>
	protected float mAngleOffset;
	public float mAngleOffsetTarget;
	public float mCurrentAngle;

	protected float mStartLength;
	public float mCurrentLength;
	public float mTargetLength;
	protected float mGrowthRateLength;

	protected float mStartThickness;
	public float mCurrentThickness;
	protected float mTargetThickness;
	protected float mGrowthRateThickness;

	public Vector2 mStartPosition;
	public Vector2 mEndPosition;
	
	protected Vector2 mExternalForce;
	protected bool mExternalForceApplied;
	protected Hinge mHinge;

	public Color mColour;
	public Color mRenderColour;
	protected float mLocalDamage;

	public virtual bool IsLeaf { get { return false; } }
	public virtual bool IsBranch { get { return false; } }
	public bool IsStunted { get { return mStunted; } }
	/// <summary>
	/// Exact equality works because growth clamps the length to the target on overshoot, and
	/// OnFinishedGrowing and SnapToGrown assign it outright.
	/// </summary>
	public virtual bool HasFinishedGrowing { get { return mCurrentLength == mTargetLength; } }
	
	
	public FloraElement()
	{
		mChildren = new List<FloraElement>(2);
	}


	/// <summary>
	/// Sets up a root that starts and ends at the Flora's position, so it begins with zero extent.
	/// With relative angles the requested angle becomes the offset; otherwise the offset is the
	/// Flora's grow angle and atAngle is ignored.
	/// </summary>
	public virtual void Initialise(Flora pParent, float atAngle, float toLength, float toThickness, float overTime)
	{
		mFlora = pParent;
		if (mFlora.mSpecies.BranchAngleRelative) {
			mAngleOffset = atAngle;
		} else {
			mAngleOffset = pParent.mGrowAngle;
		}
		mAngleOffsetTarget = mAngleOffset;
		
		mCurrentAngle = pParent.mGrowAngle;
		
		mEndPosition = pParent.mPosition;
		mStartPosition = pParent.mPosition;
		
		InitialiseCommon(toLength, toThickness, overTime);
	}


	/// <summary>
	/// Sets up a child at its parent's end point, inheriting the parent's Flora and current angle.
	/// Only the target offset is set here; mAngleOffset picks it up on the next full-processing
	/// FixedUpdate.
	/// </summary>
	public virtual void Initialise(FloraElement pParent, float atAngle, float toLength, float toThickness, float overTime)
	{
		mFlora = pParent.mFlora;
		mParent = pParent;
		
		mAngleOffsetTarget = atAngle;
		
		mCurrentAngle = pParent.mCurrentAngle;
		
		mEndPosition = pParent.mEndPosition;
		mStartPosition = pParent.mEndPosition;
		
		mDepth = pParent.mDepth + 1;
		
		InitialiseCommon(toLength, toThickness, overTime);
	}
	
	
	/// <summary>
	/// Needs mFlora set first, because it reads species and team colours. Thickness is reset before
	/// SetGrowthTime, so the thickness rate runs from MinimumThickness to the target over overTime.
	/// The scenery sample taken last seeds the first collision comparison.
	/// </summary>
	public void InitialiseCommon(float toLength, float toThickness, float overTime)
	{
		mTargetLength = toLength;
		mTargetThickness = toThickness;
		
		mCurrentThickness = MinimumThickness;
		
		mColour = mFlora.mSpecies.BranchColour.GetColour( mFlora.mTeamColours );
		mRenderColour = mColour;

		mExternalForce = Vector2.zero;
		mExternalForceApplied = false;
		
		SetGrowthTime( overTime );
		
		mLastSceneryProximity = DistanceField.GetPoint( mEndPosition );
	}
	
	
	/// <summary>
	/// Updates this element and then its subtree, returning true if anything visible changed.
	/// Branches blend colour and damage only on full processing. Other elements grow their length
	/// here unless dormant, and without full processing they return before visiting their children.
	/// The full-processing block then moves the start to the parent's end, grows branches, resolves
	/// the angle and recomputes the end point that the children receive.
	/// </summary>
	public virtual bool FixedUpdate(float time, float parentAngle, Vector2 parentEndPosition, bool fullProcessing, bool dormant)
	{
		bool hasChanged = false;
		
		if( IsBranch ) {
			if (fullProcessing) {
				if( !mFlora.mSpecies.BranchAngleRelative ) {
					parentAngle = 0f;		// Don't add the parent angle, because it's not relative
				}
			
				// Modulate the branch colour into a target colour, and adjust the final colour incrementally towards it.  This
				// looks more natural than changing colour in a single discrete step.
				Color desiredColour = mFlora.mSpecies.BranchColour.GetColour( mFlora.mTeamColours );
	
				// Spreading, blending and damage decay all run twice per tick.
				int colourPassCount = 2;
				while (colourPassCount-- != 0) {
					// Clamp the tiny errors in the colour values by rejecting if > 1/255 -- the shade of one value.
					const float colourDifferenceClamp = 1f / 255f;
	
					// Apply spreading of damage and colour from parent branches
					if( mParent != null ) {
						// Parent damage can only rise here, because the Max keeps the old value
						// whenever the child's damage is lower.
						mParent.mLocalDamage = TTMathf.Max( mParent.mLocalDamage, mParent.mLocalDamage + (mLocalDamage - mParent.mLocalDamage) * mFlora.mSpecies.LocalDamageSpreadUpMultiplier );
						mColour += ((mParent.mColour - mColour) * mFlora.mSpecies.ColourSpreadDownMultiplier);
					}
					
					// Colour blending and damage
					if( mFlora.mHealthMax != mFlora.Health ) {
						// The damage weight is the squared fraction of missing health. At 50%
						// health a is 0.25, so the first pass gives 25% damage colour.
						// desiredColour is not reset between passes, so the second pass blends
						// again, reaching 43.75%.
						float a = 1f - mFlora.HealthProportion;
						a *= a;
						desiredColour = desiredColour * (1f - a) + mFlora.mSpecies.DamageColour.GetColour( mFlora.mTeamColours ) * a;
					}
	
	
					// Normalise the local colour back to the desired colour
					mColour += (desiredColour - mColour) * mFlora.mSpecies.ColourNormalisationMultiplier;
	
	
					// Employ local, temporary damage.
					if( mLocalDamage == 0f ) {
						mRenderColour = mColour;
						Color difference = desiredColour - mColour;
						// Signed component differences are summed. The change flag is raised only
						// when the sum exceeds one 8-bit shade.
						float absDifference = difference.r + difference.g + difference.b + difference.a;
						if( absDifference > colourDifferenceClamp ) {
							hasChanged = true;
						}
					}
					else {
						// Tints toward the local damage colour by mLocalDamage, then decays that
						// value by LocalDamageFriction. Once it is at or below 1/255 it becomes
						// exactly zero, so the undamaged path above takes over.
						mRenderColour = mColour * (1f - mLocalDamage) + mFlora.mSpecies.LocalDamageColour.GetColour( mFlora.mTeamColours ) * mLocalDamage;
	
						if( mLocalDamage > colourDifferenceClamp ) {
							mLocalDamage *= mFlora.mSpecies.LocalDamageFriction;
						}
						
						if( mLocalDamage <= colourDifferenceClamp ) {
							mLocalDamage = 0f;
						}
						
						hasChanged = true;
					}
				}
			}
		}
		else {
			// Update the growth
			if( !dormant ) {
				// An auto-levelling Flora jumps straight to full length. Otherwise length moves by
				// rate times time and is clamped at the target from whichever side the rate
				// approaches.
				if( !mFlora.mAutoLevelingUp ) {
					if( mCurrentLength != mTargetLength ) {
						mCurrentLength += mGrowthRateLength * time;
	
						if( mGrowthRateLength > 0f ) {
							if( mCurrentLength > mTargetLength ) {
								mCurrentLength = mTargetLength;
							}
						}
						else {
							if( mCurrentLength < mTargetLength ) {
								mCurrentLength = mTargetLength;
							}
						}
					}
				}
				else {
					mCurrentLength = mTargetLength;
				}
			}
			
			if( fullProcessing ) {
				if( !mFlora.mSpecies.LeafAngleRelative )
				{
					parentAngle = 0f;		// Don't add the parent angle, because it's not relative
				}
			}
			else {
				// Non-branch elements stop here without full processing and their children are not
				// visited. Branches fall through to FixedUpdateChildren.
				return false;
			}
		}
		

		if( fullProcessing ) {
			bool hasChangedPosition = false;
			
			// Set the current start position from the master hierarchy
			if( mStartPosition != parentEndPosition ) {			// NOTE: This is a != comparison, because 'zero' of parenting isn't zero if this child grows before the parent
				mStartPosition = parentEndPosition;
				hasChangedPosition = true;
			}
			
			// Branch growth pauses while dormant, once the Flora is mature, or after stunting.
			if( !dormant && IsBranch && !mFlora.IsMature && !IsStunted ) {
				// Same comment as for the leaves, more or less.
				// Update the growth
				if( mCurrentLength != mTargetLength ) {
					mCurrentLength += mGrowthRateLength * time;
		
					if( mGrowthRateLength > 0f ) {
						if( mCurrentLength > mTargetLength ) {
							mCurrentLength = mTargetLength;
						}
					}
					else {
						if( mCurrentLength < mTargetLength ) {
							mCurrentLength = mTargetLength;
						}
					}
					
					hasChangedPosition = true;		// Force changed, since the endposition will vary along with the length
				}
				
				// Update the thickness
				if( mCurrentThickness != mTargetThickness ) {
					mCurrentThickness += mGrowthRateThickness * time;
		
					// Only an upward overshoot is clamped.
					if( mCurrentThickness > mTargetThickness ) {
						mCurrentThickness = mTargetThickness;
					}
				}
			}
			
			
			// Update the growth of the leaf
			float lastAngle = mCurrentAngle;
			// The target is copied in on every full pass, so changes made through
			// mAngleOffsetTarget take effect here.
			mAngleOffset = mAngleOffsetTarget;
			if( mHinge != null ) {
				float torque = 0f;
				
				if( mExternalForceApplied ) {
					if( mParent != null ) {
						// This is hard to explain... What external force into this branch is transferring to the parent branch...
						Vector2 forceNormalised = TTUtils.FastNormalise( mExternalForce );
						// The joint normal is the branch direction (sin, -cos). The force is
						// scaled by how closely it aligns with that direction and damped by this
						// hinge's joint friction. It is then passed to the parent non-recursively,
						// which also flags the Flora for full processing.
						Vector2 suppliedJointNormal = new Vector2(TTMathf.Sin(mCurrentAngle), -TTMathf.Cos(mCurrentAngle));
						float dotSupplied = TTMathf.Abs( Vector2.Dot(forceNormalised, suppliedJointNormal) );
						Vector2 forceSupplied = mExternalForce * dotSupplied;
						
						mParent.AddForce( forceSupplied * mHinge.JointFriction, false );
					}
					
					Vector2 branchAngleNormal = new Vector2(TTMathf.Sin(mCurrentAngle) * mCurrentLength, -TTMathf.Cos(mCurrentAngle) * mCurrentLength);
					// 2D cross product of the force with the branch vector. A force along the
					// branch gives no torque, and a perpendicular force gives the most, growing
					// with length. The accumulated force is then cleared, so each AddForce feeds a
					// single hinge update.
					torque = ((mExternalForce.x * branchAngleNormal.y) - (mExternalForce.y * branchAngleNormal.x));
					
					// Clean up
					mExternalForce = Vector2.zero;
					mExternalForceApplied = false;
				}
				
				// The hinge rewrites mCurrentAngle in place, springing toward parentAngle plus the
				// offset. Without a hinge, the angle follows the parent exactly.
				mHinge.Update(time, parentAngle, mAngleOffset, ref mCurrentAngle, torque);
			}
			else {
				mCurrentAngle = parentAngle + mAngleOffset;
			}
			
			
			// Render the branch/leaf/etc.
			if( !TTMathf.Approximately(mCurrentAngle, lastAngle) ) {
				hasChangedPosition = true;
			}
			
			if( hasChangedPosition && IsBranch ) {
				// Angle zero points along negative y. For example, angle π/2 with length 10 puts
				// the end 10 units along positive x from the start.
				Vector2 mouldLength = new Vector2(TTMathf.Sin(mCurrentAngle), -TTMathf.Cos(mCurrentAngle));
				mEndPosition = mStartPosition + (mouldLength * mCurrentLength);
				
				// Collision tests run only while the branch can still grow. The FloraBranch cast
				// below holds because this block is reached only for branches.
				if( !mFlora.IsMature
					&& !IsStunted
				    && mFlora.mSpecies.Stuntable ) {
					SceneryCollisionTest();
					
					if( mFlora.mParentColony != null
						&& ((FloraBranch)this).mLeaf != null ){
						ColonyAreaTest( mouldLength );
					}
				}
			}
			
			hasChanged |= hasChangedPosition;
		}
		
		// Children receive this element's resolved angle and end point, so a parent must be
		// updated before its children.
		hasChanged |= FixedUpdateChildren( time, mCurrentAngle, mEndPosition, fullProcessing, dormant );
		
		return hasChanged;
	}


	protected virtual bool FixedUpdateChildren(float time, float parentAngle, Vector2 parentEndPosition, bool fullProcessing, bool dormant)
	{
		bool children = false;
		
		foreach( FloraElement child in mChildren ) {
			children |= child.FixedUpdate( time, parentAngle, parentEndPosition, fullProcessing, dormant );
		}
		
		return children;
	}

	
	public virtual void Render()
	{
		foreach( FloraElement child in mChildren ) {
			child.Render();
		}
	}

	
	/// <summary>
	/// Stunts the branch, even below level 1, only when three things hold: the end sample exceeds
	/// SceneryProximityMax, it has risen since the last test, and a probe two units further along
	/// does the same. The sample is stored on every call, so a rise is measured between consecutive
	/// tests.
	/// </summary>
	private void SceneryCollisionTest()
	{
		int current = DistanceField.GetPoint( mEndPosition );
		if( current > mFlora.mSpecies.SceneryProximityMax ) {
			if(current > mLastSceneryProximity ) {
				
				// Is it actually still emerging from the wall
				Vector2 direction = new Vector2(TTMathf.Sin(mCurrentAngle), -TTMathf.Cos(mCurrentAngle));
				Vector2 position = mEndPosition + (direction * 2);
				int point = DistanceField.GetPoint( position );
				if( point > mFlora.mSpecies.SceneryProximityMax ) {
					if(point > mLastSceneryProximity ) {
						// Enough data to conclude that it's stuck in the wall
						SetStunted(true);
					}
				}
			}
		}
		
		mLastSceneryProximity = current;
	}
	
	
	/// <summary>
	/// Stunts the branch, subject to the level check, in two cases. One is a point ahead of its end
	/// falling in a zone other than the parent colony's UID. The other is its end lying inside
	/// another Flora's clip region in that colony.
	/// </summary>
	private void ColonyAreaTest(Vector2 direction)
	{
		// Make sure that this branch stays within the parent's colony's zone
		Vector2 colonyPoint = mEndPosition + (direction * ColonyAreaRange);		// NOTE: Should be along an orthogonal of the current to it's leaf
		int colonyZoneIndex = Colony.GetColonyZoneIndex( colonyPoint );
		if( colonyZoneIndex != mFlora.mParentColony.mUID ) {
			SetStunted(false);
			return;
		}
		
		
		// Make sure that this branch stays outside of all the other branches
		// Just a point test as a start
		colonyPoint = mEndPosition + (direction * ColonyFloraRange);
		List<Flora>.Enumerator fit = mFlora.mParentColony.FloraList.GetEnumerator();
		while( fit.MoveNext() ) {
			if( fit.Current != mFlora ) {
				if( Collision.PointContainedAABB(colonyPoint, fit.Current.mClipRegion) ) {
					SetStunted(false);
					break;
				}
			}
		}
	}
	
	
	/// <summary>
	/// Places this element and its subtree straight at their grown state. Relative angles add the
	/// offset to the parent's angle, or to the Flora's grow angle at a root; absolute angles use
	/// the offset alone. This element's end point is set before recursing, so each child reads an
	/// updated parent end.
	/// </summary>
	public virtual void SnapToGrown()
	{
		if( mFlora.mSpecies.BranchAngleRelative )
		{
			if( mParent != null ) {
				mStartPosition = mParent.mEndPosition;
				mCurrentAngle = mParent.mCurrentAngle + mAngleOffsetTarget;
			}
			else {
				mCurrentAngle = mFlora.mGrowAngle + mAngleOffsetTarget;
			}
		}
		else {
			mCurrentAngle = mAngleOffsetTarget;
		}
			
		mCurrentLength = mTargetLength;
		mCurrentThickness = mTargetThickness;

		Vector2 vec = new Vector2( TTMathf.Sin(mCurrentAngle), -TTMathf.Cos(mCurrentAngle) );		// This should be 'AndLength', but it's not assigned yet
		mEndPosition = mStartPosition + (vec * mCurrentLength);
		
		// Reset the hinge so there's no initial spring
		if( mHinge != null ) {
			mHinge.SetToRest();
		}
		
		foreach( FloraElement element in mChildren ) {
			element.SnapToGrown();
		}
	}


	/// <summary>
	/// Finishes the subtree bottom-up: every child completes before this element's
	/// OnFinishedGrowing runs. Children that OnFinishedGrowing adds are not expanded in this pass,
	/// because the loop has already ended.
	/// </summary>
	public void Expand(float nextDuration)
	{
		foreach( FloraElement child in mChildren ) {
			child.Expand(nextDuration);
		}
		
		OnFinishedGrowing( nextDuration );
	}


	/// <summary>
	/// Snaps offset, length and thickness to their targets. FloraBranch calls this first and then
	/// sets new targets.
	/// </summary>
	protected virtual void OnFinishedGrowing(float nextDuration)
	{
		mAngleOffset = mAngleOffsetTarget;
		mCurrentLength = mTargetLength;
		mCurrentThickness = mTargetThickness;
	}


	/// <summary>
	/// Rates are per unit of time. For example, current length 0, target 12 and time 4 give 3 per
	/// unit, so the target is reached after 4 units of FixedUpdate time. A time of zero makes float
	/// division give infinite or NaN rates.
	/// </summary>
	public void SetGrowthTime(float time)
	{
		mStartLength = mCurrentLength;
		mStartThickness = mCurrentThickness;
		
		mGrowthRateLength = (mTargetLength - mCurrentLength) / time;
		mGrowthRateThickness = (mTargetThickness - mCurrentThickness) / time;
	}
	
	
	/// <summary>
	/// Without always, nothing happens below level 1. Otherwise it freezes length, thickness and
	/// angle at their current values and recurses to the parent with always false, so each ancestor
	/// is stunted too while the level allows.
	/// </summary>
	protected void SetStunted(bool always = false)
	{
		if( !always && mFlora.CurrentLevel < 1 ) {
			return;
		}
		
		mStunted = true;
		mTargetLength = mCurrentLength;
		mTargetThickness = mCurrentThickness;
		mAngleOffsetTarget = mAngleOffset;
		
		if( mParent != null ) {
			mParent.SetStunted(false);
		}
	}
	
	
	/// <summary>
	/// Forces build up until the next full-processing FixedUpdate consumes them, and only hinged
	/// elements read them. A recursive call adds the same full force to every descendant; the
	/// non-recursive path instead flags the Flora for full processing.
	/// </summary>
	public void AddForce(Vector2 force, bool recursive)
	{
		mExternalForce += force;
		mExternalForceApplied = true;

		if( recursive ) {
			foreach( FloraElement element in mChildren ) {
				element.AddForce( force, recursive );
			}
		}
		else {
			mFlora.mRequiresFullProcessing = true;
		}
	}
	
	
	public void SetAutoExpand()
	{
		mAutoExpand = true;
	}
	
	
	protected void SetHinge(float friction, float angleLimit, float stiffness)
	{
		mHinge = new Hinge( friction, angleLimit, stiffness );
	}
	
	
	/// <summary>
	/// Appends in depth-first pre-order to the caller's list, without clearing it.
	/// </summary>
	public void FindBranches(List<FloraBranch> branches)
	{
		if( IsBranch ) {
			branches.Add( (FloraBranch)this );
		}
		
		foreach( FloraElement element in mChildren ) {
			element.FindBranches( branches );
		}
	}
	
	/// <summary>
	/// Collects each branch's leaf from the subtree. FindLeavesLiving below also skips hidden
	/// leaves.
	/// </summary>
	public void FindLeaves(List<FloraLeaf> leaves)
	{
		if( IsBranch ) {
			FloraLeaf leaf = ((FloraBranch)this).mLeaf;
			if (leaf != null) {
				leaves.Add( leaf );
			}
		}
		
		foreach( FloraElement element in mChildren ) {
			element.FindLeaves( leaves );
		}
	}

	public void FindLeavesLiving(List<FloraLeaf> leaves) {
		if( IsBranch ) {
			FloraLeaf leaf = ((FloraBranch)this).mLeaf;
			if (leaf != null && !leaf.mHidden) {
				leaves.Add( leaf );
			}
		}
		
		foreach( FloraElement element in mChildren ) {
			element.FindLeavesLiving( leaves );
		}
	}
	
	/// <summary>
	/// Widens the caller's running extents to cover this segment, its subtree and any visible leaf.
	/// The caller must seed the extents before the first call.
	/// </summary>
	public virtual void SetBoundingBox(ref float clipLeft, ref float clipRight, ref float clipTop, ref float clipBottom)
	{
		float regionLeft = TTMathf.Min(mStartPosition.x, mEndPosition.x);
		float regionRight = TTMathf.Max(mStartPosition.x, mEndPosition.x);
		
		float regionTop = TTMathf.Min(mStartPosition.y, mEndPosition.y);
		float regionBottom = TTMathf.Max(mStartPosition.y, mEndPosition.y);
		
		clipLeft = TTMathf.Min(regionLeft, clipLeft);
		clipRight = TTMathf.Max(regionRight, clipRight);
		
		clipTop = TTMathf.Min(regionTop, clipTop);
		clipBottom = TTMathf.Max(regionBottom, clipBottom);
		
		foreach( FloraElement element in mChildren ) {
			element.SetBoundingBox(ref clipLeft, ref clipRight, ref clipTop, ref clipBottom);
		}
		
		if( IsBranch ) {
			FloraLeaf leaf = ((FloraBranch)this).mLeaf;
			if( leaf != null && !leaf.mHidden ) {
				leaf.SetBoundingBox(ref clipLeft, ref clipRight, ref clipTop, ref clipBottom);
			}
		}
	}
	
	
	/// <summary>
	/// Pushes the whole subtree with the hit force and sets full local damage on this element only.
	/// FixedUpdate later spreads that damage to ancestors. Particles are shed from the end point.
	/// </summary>
	public void HitBy(ZalsaLix.Vector2 direction, float damage = 1f)
	{
		direction = TTUtils.FastNormalise(direction);
		AddForce( direction * mFlora.mSpecies.HitByForce, true );

		mLocalDamage = 1f;
		mFlora.mRequiresFullProcessing = true;
		
		ShedFeather( mFlora.mSpecies.HitParticleCount, direction * mFlora.mSpecies.HitVelocity, mFlora.mSpecies.HitVelocityVariation );
	}
	
	
	/// <summary>
	/// Each particle gets the base velocity plus an independent uniform jitter on each axis, and
	/// two team colours picked at random through Team.ParticleColours.
	/// </summary>
	protected void ShedFeather(int particleCount, Vector2 velocity, float velocityVariation)
	{
		for( int i=0; i<particleCount; i++ ) {
			Vector2 vel = velocity;
			vel.x += App.sRandom.Range( -velocityVariation, velocityVariation );
			vel.y += App.sRandom.Range( -velocityVariation, velocityVariation );
			
			int colourRand1 = (int)Team.ParticleColours[ App.sRandom.Rand( Team.ParticleColours.Length ) ];
			int colourRand2 = (int)Team.ParticleColours[ App.sRandom.Rand( Team.ParticleColours.Length ) ];
			App.sParticleManager.AddParticle( Particle.ParticleType.Wing, mEndPosition, vel, mFlora.mTeamColours[ colourRand1 ], mFlora.mTeamColours[ colourRand2 ], 1f + mFlora.mAttributes.energy * 2f );
		}
	}
}
