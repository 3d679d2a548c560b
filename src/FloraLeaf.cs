/*
 * Provides the leaf element at the tips of a flora plant: it grows like any other flora element,
 * but it draws a sprite instead of a segment. Both Initialise overloads give the leaf either a
 * physics hinge or a fixed angle, using the species settings. A leaf whose parent is a vertical
 * branch gets its own sprite and becomes the flora's head leaf; any other leaf shares the flora's
 * sprite. Render and SetBoundingBox both work from the leaf's start position, and hidden leaves
 * skip drawing.
 */
using ZalsaLix;
using Tuna;

public class FloraLeaf : FloraElement
{
	/// <summary>
	/// Leaf-type entity that draws this leaf in place of the sprite path; it may be replaced by the
	/// species' stem leaf type in Initialise.
	/// </summary>
	public Entity mLeafType;
	public bool mHidden;
	
	public SpriteDef mSpriteDef;
	public SpriteInstance mSpriteInstance;
	
	public override bool IsLeaf { get { return true; } }
	/// <summary>
	/// A hidden leaf never reports finished growth, even at full length.
	/// </summary>
	public override bool HasFinishedGrowing { get { return (mCurrentLength == mTargetLength && !mHidden); } }
	
	
	public FloraLeaf(Entity leafType)
	{
		mLeafType = leafType;
		mElementType = FloraElementTypes.Leaf;
	}
	
	public override void Initialise(Flora pParent, float atAngle, float toLength, float toThickness, float overTime)
	{
		base.Initialise(pParent, atAngle, toLength, toThickness, overTime);
		
		if(mFlora.mSpecies.LeafHinge)
		{
			SetHinge(App.sRandom.Range(mFlora.mSpecies.LeafHingeFrictionRange), 
					 mFlora.mSpecies.LeafHingeAngleLimit, 
					 mFlora.mSpecies.LeafHingeStiffness);
		}
		else if(!mFlora.mSpecies.BranchAngleRelative)
		{
			// Without a hinge and with non-relative branch angles, the leaf snaps straight to its
			// target angle instead of swinging toward it.
			mCurrentAngle = mAngleOffsetTarget;
		}
	}
	
	
	public override void Initialise(FloraElement pParent, float atAngle, float toLength, float toThickness, float overTime)
	{
		base.Initialise(pParent, atAngle, toLength, toThickness, overTime);
		
		if(mFlora.mSpecies.LeafHinge)
		{
			SetHinge(App.sRandom.Range(mFlora.mSpecies.LeafHingeFrictionRange), 
					 mFlora.mSpecies.LeafHingeAngleLimit, 
					 mFlora.mSpecies.LeafHingeStiffness);
		}
		else if(!mFlora.mSpecies.BranchAngleRelative)
		{
			mCurrentAngle = mAngleOffsetTarget;
		}
		
		// The cast requires the parent to be a FloraBranch; any other FloraElement parent throws
		// InvalidCastException here.
		if(((FloraBranch)pParent).mBranchType == FloraBranch.TreeBranchTypes.Vertical)
		{
			// Create stem Leaf Type.
			if(mFlora.mSpecies.LeafTypeStem != null)
			{
				mLeafType = mFlora.mSpecies.LeafTypeStem;
				App.sSpriteManager.GetSpriteDef(mFlora.mSpecies.LeafTypeStem.Sprite, out mSpriteDef);
			}
			else
			{
				// No stem entity was found at config time, so the sprite name saved in its place
				// by FloraManager.ReadConfig is used.
				App.sSpriteManager.GetSpriteDef(mFlora.mSpecies.mLeafTypeStemSpriteName, out mSpriteDef);
			}
			
			mSpriteInstance = mSpriteDef.CreateSpriteInstance();
			mSpriteDef.ProcessSpriteInstance(mSpriteInstance, mFlora.mAttributes, mFlora.mTeamColours);
			
			// Registers this leaf as the head leaf whose position FloraManager's nearby-tree
			// lookups measure from.
			mFlora.mHeadLeaf = this;
		}
		else
		{
			// Create stem and branch Leafs Types.
			mSpriteDef = mFlora.mSpriteDef;
			mSpriteInstance = mFlora.mSpriteInstance;
		}
	}
	
	public override void Render()
	{
		if(mHidden)
		{
			return;
		}
		
		App.sDrawing.SetLayer(Drawing.Layers.ForegroundLeaves);
		
		// The leaf fades with its parent branch, taking that colour's alpha clamped to 0..1.
		float alpha = TTMathf.Clamp01(mParent.mRenderColour.a);
		
		if(mLeafType != null)
		{
			mLeafType.RenderLeaf(this, alpha);
			return;
		}
		
		// Growth fraction used as sprite scale, e.g. length 5 of target 10 gives 0.5; when both
		// are 0 the equality branch yields 1 rather than dividing by zero.
		float scale = (mCurrentLength == mTargetLength) ? 1.0f : mCurrentLength / mTargetLength;
		float angle = mSpriteDef.AttachmentAngle + mCurrentAngle;
		
		Vector2 direction = new Vector2(TTMathf.Cos(angle), TTMathf.Sin(angle));
		// Perpendicular to direction, so the attachment point's y offset can be applied sideways.
		Vector2 right = new Vector2(-direction.y, direction.x);	
		
		Vector2 position = mStartPosition;
		
		// Subtracting the negated x term moves along direction by attachment x, then the next line
		// moves against right by attachment y, so the scaled attachment point lands on
		// mStartPosition.
		position -= direction * -mSpriteInstance.mAttachmentPoint.x * scale;
		position -= right * mSpriteInstance.mAttachmentPoint.y * scale;
		
		mSpriteInstance.Render(position, scale, angle, alpha, 1.0f);
	}
	
	protected override void OnFinishedGrowing(float nextDuration)
	{
	}
	
	public void Hide()
	{
		mHidden = true;
	}
	
	public Vector2 GetTargettingPosition()
	{
		// Grab the middle of our parent.
		return mParent.mStartPosition + (mParent.mEndPosition - mParent.mStartPosition) / 2.0f;
	}
	
	public override void SetBoundingBox(ref float clipLeft, ref float clipRight, ref float clipTop, ref float clipBottom)
	{
		// Uses the flora's shared sprite clip radius, not this leaf's own sprite, scaled by the
		// leaf type when there is one.
		float clipRadius = mFlora.mSpriteInstance.mClipRadius;
		
		if(mLeafType != null)
		{
			clipRadius *= mLeafType.Scale;
		}
		
		float left = mStartPosition.x - clipRadius;
		float right = mStartPosition.x + clipRadius;
		float top = mStartPosition.y - clipRadius;
		float bottom = mStartPosition.y + clipRadius;
		
		// Only widens the caller's running box, so calling this on every element accumulates one
		// box around all of them.
		clipLeft = TTMathf.Min(left, clipLeft);
		clipRight = TTMathf.Max(right, clipRight);
		clipTop = TTMathf.Min(top, clipTop);
		clipBottom = TTMathf.Max(bottom, clipBottom);
	}
}
