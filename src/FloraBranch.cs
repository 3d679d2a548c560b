using System;
using Tuna;
using ZalsaLix;

public class FloraBranch : FloraElement
{
	public enum TreeBranchTypes
	{
		// All levels should have one 'vertical' branch that carries on
		
		// All levels should bridge at least every 3 branches in the tree
		
		// Classic
		// 		Regular branch that branches off at an angle towards the closest room
		Classic,
		
		// Vertical
		//		Straight up
		Vertical,
	}
	
	
	/// <summary>
	/// Compared against distance field readings from DistanceField.GetPoint.
	/// </summary>
	private const int MinBranchSplitDistance = 4 * 28;

	public TreeBranchTypes mBranchType;
	public FloraLeaf mLeaf;
	private int mCreatedChildBranches;
	
	
	public override bool IsBranch { get { return true; } }

	
	public FloraBranch(TreeBranchTypes type)
	{
		mElementType = FloraElementTypes.Branch;
		
		mBranchType = type;
	}
	
	
	public override void Initialise(Flora pParent, float atAngle, float toLength, float toThickness, float overTime)
	{
		base.Initialise(pParent, atAngle, toLength, toThickness, overTime);
		
		if( mFlora.mSpecies.BranchHinge ) {
			SetHinge( App.sRandom.Range( mFlora.mSpecies.BranchHingeFrictionRange ), mFlora.mSpecies.BranchHingeAngleLimit, mFlora.mSpecies.BranchHingeStiffness );
		}
		else if( !mFlora.mSpecies.BranchAngleRelative ) {
			// For non-hinge relative colonies that aren't relative, set the angle once,
			// in the initialisation.  That way, regrowth won't re-set the angle to vertical,
			// in the case of zero-grown branches.
			// On re-using flora, the angles are already ok at reset anyway.
			mCurrentAngle = mAngleOffsetTarget;
		}
	}


	public override void Initialise(FloraElement pParent, float atAngle, float toLength, float toThickness, float overTime)
	{
		base.Initialise(pParent, atAngle, toLength, toThickness, overTime);
		
		if( mFlora.mSpecies.BranchHinge ) {
			SetHinge( App.sRandom.Range( mFlora.mSpecies.BranchHingeFrictionRange ), mFlora.mSpecies.BranchHingeAngleLimit, mFlora.mSpecies.BranchHingeStiffness );
		}
		else if( !mFlora.mSpecies.BranchAngleRelative ) {
			// For non-hinge relative colonies that aren't relative, set the angle once,
			// in the initialisation.  That way, regrowth won't re-set the angle to vertical,
			// in the case of zero-grown branches.
			// On re-using flora, the angles are already ok at reset anyway.
			mCurrentAngle = mAngleOffsetTarget;
		}
	}

	
	/// <summary>
	/// The leaf updates before the child branches and shares this branch's end point and angle;
	/// hidden leaves are skipped entirely.
	/// </summary>
	protected override bool FixedUpdateChildren(float time, float parentAngle, Vector2 parentEndPosition, bool fullProcessing, bool dormant)
	{
		bool changed = false;
		
		if( mLeaf != null ) {
			if( !mLeaf.mHidden ) {
				changed |= mLeaf.FixedUpdate( time, parentAngle, parentEndPosition, fullProcessing, dormant );
			}
		}

		changed |= base.FixedUpdateChildren( time, parentAngle, parentEndPosition, fullProcessing, dormant );
		
		return changed;
	}
	
	
	public override void Render()
	{
		App.sDrawing.SetLayer(Drawing.Layers.ForegroundBranches);
		
		// Render the branch
		ResourceManager.Textures texture = mFlora.mSpecies.BranchTexture;

		float radius = App.sResourceManager.GetTextureInfo(texture).mRadiusSolid;
		
		// The start of the taper matches the parent's thickness and colour, so joints look
		// seamless.
		float startThickness = mParent != null ? mParent.mCurrentThickness : mCurrentThickness;
		// Thickness is a width, halved to a radius and then divided by the texture's solid radius
		// to give a draw scale.
		startThickness = startThickness / 2f / radius; // Div texture
		
		float endThickness = mCurrentThickness / 2f / radius; // Div texture
		
		Color startColour = mParent != null ? mParent.mRenderColour : mRenderColour;
		Color endColour = mRenderColour;
		
		startColour.Clamp();
		endColour.Clamp();
		
		// Short branches fade in: for example, at half the solid length, alpha is halved.
		if( mCurrentLength < mFlora.mSpecies.BranchSolidLength ) {
			startColour.a = startColour.a * (mCurrentLength / mFlora.mSpecies.BranchSolidLength);
			endColour.a = endColour.a * (mCurrentLength / mFlora.mSpecies.BranchSolidLength);
		}
		
		App.sDrawing.TaperedLine((int)texture, mStartPosition, mEndPosition, mCurrentLength, startThickness, endThickness, startColour, endColour, true);
		
		// Render the leaf
		if( mLeaf != null ) {
			mLeaf.Render();
		}
		
		foreach( FloraElement child in mChildren ) {
			child.Render();
		}
	}
	
	
	public override void SnapToGrown()
	{
		base.SnapToGrown();
		
		if( mLeaf != null ) {
			mLeaf.SnapToGrown();
		}
	}
	
	
	/// <summary>
	/// Called once a growth stage ends: it thickens the branch, possibly adds children, then
	/// restarts growth towards new targets over nextDuration.
	/// </summary>
	protected override void OnFinishedGrowing(float nextDuration)
	{
		base.OnFinishedGrowing( nextDuration );
		
		mTargetThickness *= mFlora.mSpecies.BranchedThicknessMultiplier;
		
		bool nearScenery = false;
		if( mFlora.mSpecies.Stuntable ) {
			// Stunt the branch towards scenery walls
			if( mLastSceneryProximity > MinBranchSplitDistance ) {
				int current = DistanceField.GetPoint( mStartPosition );
				// A positive value means the start of the branch is closer to scenery than its tip
				// was.
				int next = mLastSceneryProximity - current;
				if( next > 4 ) {
					nearScenery = true;
					
					// If something has gone horribly wrong, and the end of the branch is in
					// open space, then stunt it to its current length, as there's an infinite
					// supply of wall to climb...
					if( !IsStunted && mLeaf != null ) {
						SetStunted(false);
					}
				}
			}
		}
		
		
		// A stunted branch holding a leaf, or one near scenery, stops splitting; its targets are
		// also left unchanged, because SetGrowthTime is skipped.
		if( (IsStunted && mLeaf != null) || nearScenery ) {
			return;		// No more branches
		}
		
		bool changedBranch = false;
		switch( mBranchType ) {
			case TreeBranchTypes.Classic: {
				// Only add new levels of this branch type if it's not going vertically,
				// because otherwise everything branches when reaching the top of the tank
				if( mCreatedChildBranches++ < mFlora.mSpecies.BranchChildIterations ) {
					if( mCreatedChildBranches == 1
						|| !mFlora.mSpecies.BranchIterateOnlyIfStunted
					    || IsStunted ) {
						changedBranch = true;
						
						// New child branches at a limit, or at the last iteration level
						// Odd numbers can create in 1s, even numbers should create in 2s
						int branchCount = 0;
						// Zero means the species has no once-only limit; otherwise, from that
						// level on, only a childless branch gets a single child.
						if( mFlora.mSpecies.BranchOnlyOnceFromLevel == 0 || mFlora.CurrentLevel < mFlora.mSpecies.BranchOnlyOnceFromLevel - 1 ) {
							branchCount = App.sRandom.Range( (int)mFlora.mSpecies.BranchNumberRange.x, (int)mFlora.mSpecies.BranchNumberRange.y + 1 );
						}
						else if( mChildren.Count == 0 ) {
							branchCount = 1;
						}
						
						if( branchCount > 0 ) {
							changedBranch = true;
							
							// Apply angles
							float branchAngle = 0f;
							
							if( !mFlora.mSpecies.BranchTowardsTarget ) {
								if( mFlora.mSpecies.BranchOppositeDirections ) {
									// What is the base that it fits into, with a zone around 0 empty
									Vector2 split = mFlora.mSpecies.BranchAngleRange / (branchCount * 2);			// Get midpoint, but protect from inverting
									
									// Branch forwards, to clear 0
									if( ( branchCount & 1 ) == 1 ) {
										// With an odd count, one child sits near the centre,
										// randomly left or right; the rest come in pairs fanning
										// out from it.
										branchAngle = App.sRandom.Range( split / 2f );
										branchAngle *= App.sRandom.Rand(2) == 1 ? 1 : -1;
										AddBranch( branchAngle, nextDuration, mBranchType );
										branchCount--;
									}
									
									float branchLeft = branchAngle;
									float branchRight = branchAngle;
									// Later iterations of a stunted branch start further out, so
									// new pairs do not overlap earlier ones.
									if( IsStunted ) {
										branchLeft += (mCreatedChildBranches - 1) * split.x;
										branchRight -= (mCreatedChildBranches - 1) * split.x;
									}
	
									// Branch the others in pairs
									while( branchCount > 0 ) {
										branchLeft += App.sRandom.Range( split );
										AddBranch( branchLeft, nextDuration, mBranchType );

										branchRight -= App.sRandom.Range( split );
										AddBranch( branchRight, nextDuration, mBranchType );
										
										// Pairs always add two branches, so an even count is
										// assumed; an odd count would have been reduced to even
										// above.
										branchCount -= 2;
									}
								}
								else if( mFlora.mSpecies.BranchRandomRange ) {
									Vector2 range = mFlora.mSpecies.BranchAngleRange;
									while( branchCount-- > 0 ) {
										branchAngle = App.sRandom.Range( range );
										AddBranch( branchAngle, nextDuration, mBranchType );
									}
								}
								else {
									Vector2 split = mFlora.mSpecies.BranchAngleRange / (float)branchCount;
									// Starts half a step to the left so the children spread around
									// the parent's direction.
									branchAngle = -App.sRandom.Range( split.x, split.y ) / 2f;
									while( branchCount-- > 0 ) {
										branchAngle += App.sRandom.Range( split );
										AddBranch( branchAngle, nextDuration, mBranchType );
									}
								}
							}
							else {
								// This one has to inherit the parent angle contributions, but I don't know how deep it is...
								float cumulativeAngle = mAngleOffsetTarget;
								FloraElement tp = mParent;
								if( tp == null ) {
									cumulativeAngle += mCurrentAngle;
								}
								while( tp != null ) {
									cumulativeAngle += tp.mAngleOffsetTarget;
									if( tp.mParent == null ) {
										cumulativeAngle += tp.mCurrentAngle;
									}
									tp = tp.mParent;
								}
								
								float maxAngleDiff = TTMathf.AngularDifference( mFlora.mSpecies.BranchAngleTarget, cumulativeAngle );
								Vector2 range;
								if( maxAngleDiff > 0f ) {
									range = mFlora.mSpecies.BranchAngleRange;		// Create a new one tilted right
								}
								else {
									range = -mFlora.mSpecies.BranchAngleRange;		// Create a new one tilted left
								}
								
								while( branchCount-- > 0 ) {
									branchAngle = App.sRandom.Range( range );
									AddBranch( branchAngle, nextDuration, mBranchType );
								}
							}
						}
					}
				}
				
				break;
				}
				
			case TreeBranchTypes.Vertical: {
				// Only ever create the one
				if( ++mCreatedChildBranches == 1 ) {
					changedBranch = true;
					
					Vector2 split = mFlora.mSpecies.BranchAngleRange / 4f;
					AddBranch( App.sRandom.Range( split ), nextDuration, TreeBranchTypes.Classic );
					AddBranch( -App.sRandom.Range( split ), nextDuration, TreeBranchTypes.Classic );
					AddBranch( 0f, nextDuration, TreeBranchTypes.Vertical );
				}
				
				break;
				}
		}
		
		// Effects of branching so next new child differs
		if( changedBranch && mHinge != null ) {
			// Each split changes the hinge, with stiffness floored at 0 and friction at 0.001, so
			// older branches sway differently.
			mHinge.Stiffness = TTMathf.Max( 0f, mHinge.Stiffness + mFlora.mSpecies.BranchedHingeStiffnessMod );
			mHinge.JointFriction = TTMathf.Max( 0.001f, mHinge.JointFriction + App.sRandom.Range( mFlora.mSpecies.BranchedHingeJointFrictionModRange ) );
		}
		
		// Adjust the target of the current element's length when splitting, so it's not wider than it is long
		if( !IsStunted ) {
			// Applied after children are created, so AddBranch still compares against the old
			// length.
			mTargetLength *= mFlora.mSpecies.BranchedLengthMultiplier;
		}
		
		// Restarts growth from the current size towards the updated targets.
		SetGrowthTime( nextDuration );
	}
	
	
	/// <summary>
	/// Creates a child of random length. Its thickness starts from this branch's thickness, and it
	/// takes over this branch's leaf only when the branch type matches.
	/// </summary>
	private FloraBranch AddBranch(float branchAngle, float growthTime, TreeBranchTypes branchType)
	{
		float lenLeft = mFlora.mSpecies.BranchLengthRange.x;
		float lenRight = mFlora.mSpecies.BranchLengthRange.y;
		
		if( mFlora.mSpecies.BranchMustBeShorterThanParent ) {
			// Caps both ends of the range at the current length; when the current length is below
			// both, the result is exactly the current length.
			lenLeft = TTMathf.Min( mCurrentLength, lenLeft );
			lenRight = TTMathf.Min( mCurrentLength, lenRight );
		}
		
		float length = App.sRandom.Range( lenLeft, lenRight );		
		
		FloraBranch branch = new FloraBranch( branchType );
		branch.Initialise( this, branchAngle, length, mCurrentThickness, growthTime );
		
		mChildren.Add( branch );

		if( mLeaf != null && branchType == mBranchType ) {		// This breaks if you allow different branch types to support leaves
			// Inherit the parent's leaf, or discard the leaf and create a new one.
			branch.mLeaf = mLeaf;
			// The leaf moves to the newest child, so only the tip of each branch type carries the
			// leaf.
			mLeaf.mParent = branch;
			mLeaf = null;			// Best to remove reference from parent, to avoid duplicate visits
		}
		else {
			// Add a leaf, there isn't one to inherit
			branch.AddLeaf( growthTime );
		}
		
		return branch;
	}
	
	
	public void AddLeaf(float growthTime)
	{
		// A negative LeafGrowTime is a multiplier on the branch's growth time; for example, -0.5
		// with 4 s gives 2 s.
		growthTime = mFlora.mSpecies.LeafGrowTime >= 0f ? mFlora.mSpecies.LeafGrowTime : growthTime * -mFlora.mSpecies.LeafGrowTime;
		
		float angle = App.sRandom.Range( mFlora.mSpecies.LeafAngleRange );
		// If constructing or initialising the leaf throws, the error is logged. mLeaf may be left
		// null or partly initialised.
		try {
			mLeaf = new FloraLeaf( mFlora.mLeafType );
			mLeaf.Initialise( this, angle, mFlora.mSpecies.LeafSize, mCurrentThickness, growthTime );
		}
		catch( Exception ) {
			TTDebug.Error("Leaf type unknown: " + mFlora.mLeafType );
		}
	}
}
