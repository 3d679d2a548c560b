/*
 * Keeps the per-instance drawing state for a sprite defined by a SpriteDef, draws it, and maps
 * points on its drawn parts to positions. The constructor builds a RawLayer for each definition
 * layer and a RawElement for each element, in the same order, so array indices match the
 * definition's lists. Render walks the layers in order and issues drawing calls for the first
 * mActiveElementsCount elements of each one. Each layer type places its elements in its own way.
 * GetTransformedPoint repeats the same placement for a single element and maps a quad-relative
 * coordinate onto it. The radius, length, angles, colours, offset and extension of each RawElement
 * must be filled in by callers before Render shows anything.
 */
using System;
using System.Collections.Generic;

using Tuna;
using ZalsaLix;

public class SpriteInstance
{
	public bool mDynamic = false;
	
	public SpriteDef mSpriteDef = null;
	public float mScale = 0;
	/// <summary>
	/// Sprite-level hotspot, applied before any element offset in both Render and
	/// GetTransformedPoint. Its x is negated and its y kept, so a hotspot of (2,1) at scale 0.5
	/// moves the origin by +1 along baseX and -0.5 along baseY.
	/// </summary>
	public Vector2 mHotspot = new Vector2();
	public Vector2 mAttachmentPoint = new Vector2();

	/// <summary>
	/// Parallel to mSpriteDef.mLayers: index i here is layer i there. The lookup methods rely on
	/// this.
	/// </summary>
	public RawLayer[] mRawLayers = null;

	/// <summary>
	/// Per-instance copy of one layer's type, mode and texture, plus the element slots that Render
	/// reads.
	/// </summary>
	public class RawLayer
	{
		public SpriteDef.ElementTypes mType;
		public SpriteDef.LayerModes mMode;
		public ResourceManager.Textures mTexture;
		
		public bool mGrowExtraElements = false;
		/// <summary>
		/// Render only reads elements 0 to mActiveElementsCount-1. It starts at 0, so a new
		/// instance draws nothing until this is raised. It must not exceed mRawElements.Length, or
		/// Render indexes past the array.
		/// </summary>
		public int mActiveElementsCount = 0;
		
		public bool mDynamicRebuildAll = false;

		/// <summary>
		/// One slot per definition element, in definition order.
		/// </summary>
		public RawElement[] mRawElements = null;
	}

	/// <summary>
	/// Live values for one element. The constructor sets only the link, definition, index and
	/// hotspot; radius, length, angles, colours, offset and extension stay at their defaults until
	/// set elsewhere.
	/// </summary>
	public class RawElement
	{
		/// <summary>
		/// Back-link to the owning layer, so GetTransformedPoint can find the layer type from the
		/// element alone.
		/// </summary>
		public RawLayer mRawLayer;
		
		public SpriteDef.Element mElement;
		/// <summary>
		/// Position within the layer. The Nose case treats index 0 differently from the others.
		/// </summary>
		public int mIndex;
		/// <summary>
		/// Seeded from the definition element's Hotspot. How it is read depends on HotspotMode:
		/// Absolute scales it by spriteScale, and any other mode scales it by the element's width
		/// (radius*2) and length.
		/// </summary>
		public Vector2 mHotspot = new Vector2();
		public float mRadius;
		public float mLength;
		public float mAngle;
		public float mAngle2;
		public Color mColour1;
		public Color mColour2;
		public float mOffset;
		public float mExtension;
	};

	public float mClipRadius;
	public float mClipWidth;
	public float mClipHeight;
	public float mClipLeft;
	public float mClipRight;
	public float mClipTop;
	public float mClipBottom;

	/// <summary>
	/// Builds the layer and element arrays from the definition's lists. The lists are read only
	/// here, so elements added to the definition later get no slots.
	/// </summary>
	public SpriteInstance(SpriteDef spriteDef) 
	{
		mSpriteDef = spriteDef;

		List<SpriteDef.Layer> layerDefs = spriteDef.mLayers;
		
		mRawLayers = new RawLayer[layerDefs.Count];
		
		for (int i = 0; i<mRawLayers.Length; i++)
		{
			mRawLayers[i] = new RawLayer();
			
			mRawLayers[i].mType = layerDefs[i].Type;
			mRawLayers[i].mMode = layerDefs[i].Mode;
			mRawLayers[i].mTexture = layerDefs[i].Texture;
			
			mRawLayers[i].mRawElements = new RawElement[layerDefs[i].mElements.Count];
			
			for (int j = 0; j<mRawLayers[i].mRawElements.Length; j++)
			{
				mRawLayers[i].mRawElements[j] = new RawElement();
				mRawLayers[i].mRawElements[j].mRawLayer = mRawLayers[i];
				
				mRawLayers[i].mRawElements[j].mElement = layerDefs[i].mElements[j];
				mRawLayers[i].mRawElements[j].mIndex = j;
				mRawLayers[i].mRawElements[j].mHotspot = layerDefs[i].mElements[j].Hotspot;
			}
		}
	}
	
	/// <summary>
	/// Draws every enabled layer at spritePosition. aspect_ratio stretches x before offsets are
	/// added and shrinks it after, so offsets along x end up divided by it. With aspect 2, a
	/// position x of 3 and an x offset of +1: 3*2+1 = 7, then 7/2 = 3.5. alpha multiplies the
	/// colours' alpha channel.
	/// </summary>
	public void Render(Vector2 spritePosition, float spriteScale, float spriteRotation, float alpha = 1, float aspect_ratio = 1)
	{
		// RotationModifier is added only to the angles passed to drawing. The offset axes below
		// use spriteRotation alone.
		float finalRotation = spriteRotation + mSpriteDef.RotationModifier;

		float length;
		float radius;
		float offset;
		float extension;
		
		// baseX and baseY are the sprite's rotated unit axes, with baseY 90 degrees
		// counter-clockwise from baseX. All hotspot offsets are laid out along them.
		Vector2 baseX = new Vector2(TTMathf.Cos(spriteRotation), TTMathf.Sin(spriteRotation));
		Vector2 baseY = new Vector2(-baseX.y, baseX.x);

        spritePosition.x *= aspect_ratio;
		spritePosition -= baseX * -mHotspot.x * spriteScale;
		spritePosition -= baseY * mHotspot.y * spriteScale;

        spritePosition.x /= aspect_ratio;

		// Layers are drawn in array order, so later layers are issued after earlier ones.
		for (int i = 0; i < mRawLayers.Length; i++)
		{
			RawLayer rawLayer = mRawLayers[i];

			// Disabled layers are skipped completely. Marker layers have no case in this switch,
			// so they draw nothing here.
			if (rawLayer.mMode == SpriteDef.LayerModes.Disabled)
				continue;

			RawElement rawElement;
			Vector2 finalSpritePosition;

			switch (rawLayer.mType)
			{
				// Each wing element is drawn twice, mirrored across the baseY axis. The second
				// call negates the x part of the hotspot offset and the angle.
				case SpriteDef.ElementTypes.Wings:
				{
					for (int j = 0; j < rawLayer.mActiveElementsCount; j++)
					{
						rawElement = rawLayer.mRawElements[j];
						
						radius = rawElement.mRadius * spriteScale;
						length = rawElement.mLength * spriteScale;
						offset = rawElement.mOffset * spriteScale;
						
						Color col1 = rawElement.mColour1;
						Color col2 = rawElement.mColour2;

						// The alpha scaling is skipped when alpha is exactly 1.
						if (alpha != 1)
						{
							col1.a *= alpha;
							col2.a *= alpha;
						}

						finalSpritePosition = spritePosition;

						// With HotspotMode None the element is drawn at the sprite position
						// itself. The x stretch and shrink happen only when an offset is added.
						if (rawElement.mElement.HotspotMode != SpriteDef.HotspotModes.None)
						{
							finalSpritePosition.x *= aspect_ratio;
						
							if (rawElement.mElement.HotspotMode == SpriteDef.HotspotModes.Absolute)
							{
								finalSpritePosition += baseX * rawElement.mHotspot.x * spriteScale;
								finalSpritePosition += baseY * rawElement.mHotspot.y * spriteScale;
							}
							else
							{
								// Relative hotspot, for example with mHotspot (0.25,0.5), radius 4
								// and length 10: (4*2*0.25, 10*0.5) = (2,5).
								Vector2 hotspot = new Vector2(radius * 2 * rawElement.mHotspot.x, length * rawElement.mHotspot.y);
								finalSpritePosition += baseX * hotspot.x;
								finalSpritePosition += baseY * hotspot.y;
							}
							
							finalSpritePosition.x /= aspect_ratio;
						}

						App.sDrawing.Sprite((int)rawLayer.mTexture, Drawing.DrawTypes.RotateBaseHotspot, finalSpritePosition, finalRotation + rawElement.mAngle, radius, length, col1, col2, offset);
						
						if (rawElement.mElement.HotspotMode != SpriteDef.HotspotModes.None)
						{
							// The position restarts from spritePosition, so the mirrored offset is
							// not added on top of the first one.
							finalSpritePosition = spritePosition;
							finalSpritePosition.x *= aspect_ratio;
						
							if (rawElement.mElement.HotspotMode == SpriteDef.HotspotModes.Absolute)
							{
								finalSpritePosition += baseX * -rawElement.mHotspot.x * spriteScale;
								finalSpritePosition += baseY * rawElement.mHotspot.y * spriteScale;
							}
							else
							{
								Vector2 hotspot = new Vector2(radius * 2 * rawElement.mHotspot.x, length * rawElement.mHotspot.y);
								finalSpritePosition += baseX * -hotspot.x;
								finalSpritePosition += baseY * hotspot.y;
							}
							
							finalSpritePosition.x /= aspect_ratio;
						}
						
						App.sDrawing.Sprite((int)rawLayer.mTexture, Drawing.DrawTypes.RotateBaseHotspot, finalSpritePosition, finalRotation - rawElement.mAngle, radius, length, col1, col2, offset);
					}
					break;
				}
				// One draw per element, using the center-hotspot draw type, with no mirroring.
				case SpriteDef.ElementTypes.Body:
				{
					for (int j = 0; j < rawLayer.mActiveElementsCount; j++)
					{
						rawElement = rawLayer.mRawElements[j];
						
						radius = rawElement.mRadius * spriteScale;
						length = rawElement.mLength * spriteScale;
						offset = rawElement.mOffset * spriteScale;
						
						Color col1 = rawElement.mColour1;
						Color col2 = rawElement.mColour2;
						
						if (alpha != 1)
						{
							col1.a *= alpha;
							col2.a *= alpha;
						}

						finalSpritePosition = spritePosition;

						if (rawElement.mElement.HotspotMode != SpriteDef.HotspotModes.None)
						{
							finalSpritePosition.x *= aspect_ratio;
						
							if (rawElement.mElement.HotspotMode == SpriteDef.HotspotModes.Absolute)
							{
								finalSpritePosition += baseX * rawElement.mHotspot.x * spriteScale;
								finalSpritePosition += baseY * rawElement.mHotspot.y * spriteScale;
							}
							else
							{
								Vector2 hotspot = new Vector2(radius * 2 * rawElement.mHotspot.x, length * rawElement.mHotspot.y);
								finalSpritePosition += baseX * hotspot.x;
								finalSpritePosition += baseY * hotspot.y;
							}

							finalSpritePosition.x /= aspect_ratio;
						}
						
						App.sDrawing.Sprite((int)rawLayer.mTexture, Drawing.DrawTypes.RotateCenterHotspot, finalSpritePosition, finalRotation + rawElement.mAngle, radius, length, col1, col2, offset);
					}
					break;
				}
				// Element 0 is drawn once with mAngle. Every later element is drawn as a pair: one
				// at the normal hotspot with mAngle2, and one at the x-mirrored hotspot with
				// mAngle.
				case SpriteDef.ElementTypes.Nose:
				{
					for (int j = 0; j < rawLayer.mActiveElementsCount; j++)
					{
						rawElement = rawLayer.mRawElements[j];
						
						radius = rawElement.mRadius * spriteScale;
						length = rawElement.mLength * spriteScale;
						offset = rawElement.mOffset * spriteScale;
						
						Color col1 = rawElement.mColour1;
						Color col2 = rawElement.mColour2;
						
						if (alpha != 1)
						{
							col1.a *= alpha;
							col2.a *= alpha;
						}

						finalSpritePosition = spritePosition;

						if (rawElement.mElement.HotspotMode != SpriteDef.HotspotModes.None)
						{
							finalSpritePosition.x *= aspect_ratio;
						
							if (rawElement.mElement.HotspotMode == SpriteDef.HotspotModes.Absolute)
							{
								finalSpritePosition += baseX * rawElement.mHotspot.x * spriteScale;
								finalSpritePosition += baseY * rawElement.mHotspot.y * spriteScale;
							}
							else
							{
								Vector2 hotspot = new Vector2(radius * 2 * rawElement.mHotspot.x, length * rawElement.mHotspot.y);
								finalSpritePosition += baseX * hotspot.x;
								finalSpritePosition += baseY * hotspot.y;
							}

							finalSpritePosition.x /= aspect_ratio;
						}
						
						if (j == 0)
						{
							App.sDrawing.Sprite((int)rawLayer.mTexture, Drawing.DrawTypes.RotateCenterHotspot, finalSpritePosition, finalRotation + rawElement.mAngle, radius, length, col1, col2, offset);
						}
						else
						{
							App.sDrawing.Sprite((int)rawLayer.mTexture, Drawing.DrawTypes.RotateCenterHotspot, finalSpritePosition, finalRotation + rawElement.mAngle2, radius, length, col1, col2, offset);
							
							// Rebuilds the mirrored position from spritePosition for the second
							// draw of the pair.
							finalSpritePosition = spritePosition;
							
							if (rawElement.mElement.HotspotMode != SpriteDef.HotspotModes.None)
							{
								finalSpritePosition.x *= aspect_ratio;
							
								if (rawElement.mElement.HotspotMode == SpriteDef.HotspotModes.Absolute)
								{
									finalSpritePosition += baseX * -rawElement.mHotspot.x * spriteScale;
									finalSpritePosition += baseY * rawElement.mHotspot.y * spriteScale;
								}
								else
								{
									Vector2 hotspot = new Vector2(radius * 2 * rawElement.mHotspot.x, length * rawElement.mHotspot.y);
									finalSpritePosition += baseX * -hotspot.x;
									finalSpritePosition += baseY * hotspot.y;
								}

								finalSpritePosition.x /= aspect_ratio;
							}

							App.sDrawing.Sprite((int)rawLayer.mTexture, Drawing.DrawTypes.RotateCenterHotspot, finalSpritePosition, finalRotation + rawElement.mAngle, radius, length, col1, col2, offset);
						}
					}
					break;
				}
				// Line elements whose drawn length and start are moved by offset and extension.
				// Here offset is not multiplied by spriteScale.
				case SpriteDef.ElementTypes.ExtendedLine:
				{
					for (int j = 0; j < rawLayer.mActiveElementsCount; j++)
					{
						rawElement = rawLayer.mRawElements[j];
						
						radius = rawElement.mRadius * spriteScale;
						length = rawElement.mLength * spriteScale;
						offset = rawElement.mOffset;
						extension = rawElement.mExtension;
						
						Color col1 = rawElement.mColour1;
						Color col2 = rawElement.mColour2;
						
						if (alpha != 1)
						{
							col1.a *= alpha;
							col2.a *= alpha;
						}
						
						// Unit direction (sin, -cos) of the element's angle, scaled by the
						// element's length.
						Vector2 dir = new Vector2(TTMathf.Sin(finalRotation + rawElement.mAngle), -TTMathf.Cos(finalRotation + rawElement.mAngle)) * length;
						
						// Drawn length = length*|offset| + length*(1-|offset|)*extension. With
						// length 10, offset 0.5 and extension 0.2: 5 + 10*0.5*0.2 = 6.
						length = length * TTMathf.Abs(offset) + length * (1 - TTMathf.Abs(offset)) * extension;
						
						finalSpritePosition = spritePosition;

						if (rawElement.mElement.HotspotMode != SpriteDef.HotspotModes.None)
						{
							finalSpritePosition.x *= aspect_ratio;
						
							if (rawElement.mElement.HotspotMode == SpriteDef.HotspotModes.Absolute)
							{
								finalSpritePosition += baseX * rawElement.mHotspot.x * spriteScale;
								finalSpritePosition += baseY * rawElement.mHotspot.y * spriteScale;
							}
							else
							{
								// This relative hotspot uses the recomputed length, not the raw
								// one.
								Vector2 hotspot = new Vector2(radius * 2 * rawElement.mHotspot.x, length * rawElement.mHotspot.y);
								finalSpritePosition += baseX * hotspot.x;
								finalSpritePosition += baseY * hotspot.y;
							}

							finalSpritePosition.x /= aspect_ratio;
						}

						// The start is moved by dir*offset, which is 5 units for the example
						// above. The angle is turned by pi when offset >= 0. The last argument is
						// 0 rather than offset.
						App.sDrawing.Sprite((int)rawLayer.mTexture, Drawing.DrawTypes.RotateBaseHotspot, finalSpritePosition + dir * offset, finalRotation + rawElement.mAngle + (offset >= 0 ? 3.1415927f : 0), radius, length, col1, col2, 0);
					}
					break;
				}
				// Square textures drawn with the short Sprite overload, which takes no angle or
				// length and only the first colour.
				case SpriteDef.ElementTypes.TextureSquareFixed:
				{
					for (int j = 0; j < rawLayer.mActiveElementsCount; j++)
					{
						rawElement = rawLayer.mRawElements[j];
						
						radius = rawElement.mRadius * spriteScale;
						offset = rawElement.mOffset * spriteScale;
						
						Color col1 = rawElement.mColour1;
						
						if (alpha != 1)
						{
							col1.a *= alpha;
						}
						
						// The offset direction is (sin, cos) of rotation minus the angle. This
						// differs from ExtendedLine, which uses (sin, -cos) of rotation plus the
						// angle.
						Vector2 dir = new Vector2(TTMathf.Sin(finalRotation - rawElement.mAngle), TTMathf.Cos(finalRotation - rawElement.mAngle)) * offset;

						finalSpritePosition = spritePosition;

						if (rawElement.mElement.HotspotMode != SpriteDef.HotspotModes.None)
						{
							finalSpritePosition.x *= aspect_ratio;
						
							if (rawElement.mElement.HotspotMode == SpriteDef.HotspotModes.Absolute)
							{
								finalSpritePosition += baseX * rawElement.mHotspot.x * spriteScale;
								finalSpritePosition += baseY * rawElement.mHotspot.y * spriteScale;
							}
							else
							{
								// Both axes of the relative hotspot scale by the width (radius*2),
								// since the element has no length.
								Vector2 hotspot = new Vector2(radius * 2 * rawElement.mHotspot.x, radius * 2 * rawElement.mHotspot.y);
								finalSpritePosition += baseX * hotspot.x;
								finalSpritePosition += baseY * hotspot.y;
							}

							finalSpritePosition.x /= aspect_ratio;
						}

						App.sDrawing.Sprite((int)rawLayer.mTexture, finalSpritePosition + dir, radius, col1);
					}
					break;
				}
				// These two types share one path. Only the draw type differs, chosen on the
				// ternary in the Sprite call.
				case SpriteDef.ElementTypes.TextureCenter:
				case SpriteDef.ElementTypes.TextureBase:
				{
					for (int j = 0; j < rawLayer.mActiveElementsCount; j++)
					{
						rawElement = rawLayer.mRawElements[j];
						
						radius = rawElement.mRadius * spriteScale;
						length = rawElement.mLength * spriteScale;
						offset = rawElement.mOffset * spriteScale;
						
						Color col1 = rawElement.mColour1;
						Color col2 = rawElement.mColour2;
						
						if (alpha != 1)
						{
							col1.a *= alpha;
							col2.a *= alpha;
						}
						
						finalSpritePosition = spritePosition;

						if (rawElement.mElement.HotspotMode != SpriteDef.HotspotModes.None)
						{
							finalSpritePosition.x *= aspect_ratio;
						
							if (rawElement.mElement.HotspotMode == SpriteDef.HotspotModes.Absolute)
							{
								finalSpritePosition += baseX * rawElement.mHotspot.x * spriteScale;
								finalSpritePosition += baseY * rawElement.mHotspot.y * spriteScale;
							}
							else
							{
								Vector2 hotspot = new Vector2(radius * 2 * rawElement.mHotspot.x, length * rawElement.mHotspot.y);
								finalSpritePosition += baseX * hotspot.x;
								finalSpritePosition += baseY * hotspot.y;
							}
							
							finalSpritePosition.x /= aspect_ratio;
						}

						App.sDrawing.Sprite((int)rawLayer.mTexture, (Drawing.DrawTypes)(rawLayer.mType == SpriteDef.ElementTypes.TextureCenter ? Drawing.DrawTypes.RotateCenterHotspot : Drawing.DrawTypes.RotateBaseHotspot), finalSpritePosition, finalRotation + rawElement.mAngle, radius, length, col1, col2, offset);
					}
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Callers must pass an existing layer name. An unknown one makes GetRawLayer return null, and
	/// GetRawElement then fails on rawLayer.mRawElements.
	/// </summary>
	public RawElement GetRawLayerElement(string layerName, string elementName)
	{
		RawLayer layer = GetRawLayer(layerName);
		return GetRawElement(layer, elementName);
	}
	
	/// <summary>
	/// Returns the first layer whose definition name matches, relying on the index match with
	/// mSpriteDef.mLayers. Returns null if none matches.
	/// </summary>
	public RawLayer GetRawLayer(string layerName)
	{
		for (int i = 0; i<mSpriteDef.mLayers.Count; i++)
		{
			SpriteDef.Layer layer = mSpriteDef.mLayers[i];
			
			if (layer.mName == layerName)
			{
				return mRawLayers[i];
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Returns the first element whose definition name matches, or null if none does.
	/// </summary>
	public RawElement GetRawElement(RawLayer rawLayer, string elementName)
	{
		for (int i = 0; i<rawLayer.mRawElements.Length; i++)
		{
			RawElement element = rawLayer.mRawElements[i];
			
			if (element.mElement.mName == elementName)
			{
				return element;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Looks up the element by names, taking the first match, and returns Vector2.zero when no
	/// layer or element matches. Using j directly into mRawElements relies on the constructor's
	/// order matching the definition.
	/// </summary>
	public Vector2 GetTransformedPoint(string layerName, string elementName, Vector2 quadPosition, Vector2 position, float spriteScale, float spriteRotation, int partIndex = 0)
	{
		for (int i = 0; i<mSpriteDef.mLayers.Count; i++)
		{
			SpriteDef.Layer layer = mSpriteDef.mLayers[i];
			
			if (layer.mName == layerName)
			{
				for (int j = 0; j<layer.mElements.Count; j++)
				{
					SpriteDef.Element element = layer.mElements[j];
					
					if (element.mName == elementName)
					{
						return GetTransformedPoint(mRawLayers[i].mRawElements[j], quadPosition, position, spriteScale, spriteRotation, partIndex);
					}
				}
			}
		}
		
		return Vector2.zero;
	}

	/// <summary>
	/// Returns where a point on one element lands. quadPosition is a coordinate within the
	/// element's quad. partIndex picks the mirrored copy for Wings and Nose, matching Render's
	/// second draw. The position is used without any aspect-ratio adjustment.
	/// </summary>
	public Vector2 GetTransformedPoint(RawElement rawElement, Vector2 quadPosition, Vector2 position, float spriteScale, float spriteRotation, int partIndex = 0)
	{
		float finalRotation = spriteRotation + mSpriteDef.RotationModifier;

		float length;
		float radius;
		float offset;
		float extension;
		
		float rotation;
		
		Vector2 baseX = new Vector2(TTMathf.Cos(spriteRotation), TTMathf.Sin(spriteRotation));
		Vector2 baseY = new Vector2(-baseX.y, baseX.x);
		
		// Same sprite-hotspot shift as in Render.
		position -= baseX * -mHotspot.x * spriteScale;
		position -= baseY * mHotspot.y * spriteScale;
		
		RawLayer rawLayer = rawElement.mRawLayer;

		// Each case sets the element's position, its rotation, a half-width in radius, a length,
		// and an offset that is applied later along the rotated y axis.
		switch (rawLayer.mType)
		{
			case SpriteDef.ElementTypes.Wings:
			{					
				radius = rawElement.mRadius * spriteScale;
				length = rawElement.mLength * spriteScale;
				offset = rawElement.mOffset * spriteScale;
				
				if (rawElement.mElement.HotspotMode != SpriteDef.HotspotModes.None)
				{
					// partIndex 0 is the first draw in Render, and any other value is the mirrored
					// one.
					if (partIndex == 0)
					{
						if (rawElement.mElement.HotspotMode == SpriteDef.HotspotModes.Absolute)
						{
							position += baseX * rawElement.mHotspot.x * spriteScale;
							position += baseY * rawElement.mHotspot.y * spriteScale;
						}
						else
						{
							Vector2 hotspot = new Vector2(radius * 2 * rawElement.mHotspot.x, length * rawElement.mHotspot.y);
							position += baseX * hotspot.x;
							position += baseY * hotspot.y;
						}
					}
					else
					{
						if (rawElement.mElement.HotspotMode == SpriteDef.HotspotModes.Absolute)
						{
							position += baseX * -rawElement.mHotspot.x * spriteScale;
							position += baseY * rawElement.mHotspot.y * spriteScale;
						}
						else
						{
							Vector2 hotspot = new Vector2(radius * 2 * rawElement.mHotspot.x, length * rawElement.mHotspot.y);
							position += baseX * -hotspot.x;
							position += baseY * hotspot.y;
						}
					}
				}
				
				// The sign of the angle matches Render: plus mAngle for the first wing, minus
				// mAngle for the mirror.
				if (partIndex == 0)
				{
					rotation = finalRotation + rawElement.mAngle;
				}
				else
				{
					rotation = finalRotation - rawElement.mAngle;
				}
				break;
			}
			case SpriteDef.ElementTypes.Body:
			{
				radius = rawElement.mRadius * spriteScale;
				length = rawElement.mLength * spriteScale;
				offset = rawElement.mOffset * spriteScale;

				if (rawElement.mElement.HotspotMode != SpriteDef.HotspotModes.None)
				{
					if (rawElement.mElement.HotspotMode == SpriteDef.HotspotModes.Absolute)
					{
						position += baseX * rawElement.mHotspot.x * spriteScale;
						position += baseY * rawElement.mHotspot.y * spriteScale;
					}
					else
					{
						Vector2 hotspot = new Vector2(radius * 2 * rawElement.mHotspot.x, length * rawElement.mHotspot.y);
						position += baseX * hotspot.x;
						position += baseY * hotspot.y;
					}
				}
				
				rotation = finalRotation + rawElement.mAngle;
				break;
			}
			case SpriteDef.ElementTypes.Nose:
			{
				radius = rawElement.mRadius * spriteScale;
				length = rawElement.mLength * spriteScale;
				offset = rawElement.mOffset * spriteScale;

				if (rawElement.mElement.HotspotMode != SpriteDef.HotspotModes.None)
				{
					if (partIndex == 0)
					{
						if (rawElement.mElement.HotspotMode == SpriteDef.HotspotModes.Absolute)
						{
							position += baseX * rawElement.mHotspot.x * spriteScale;
							position += baseY * rawElement.mHotspot.y * spriteScale;
						}
						else
						{
							Vector2 hotspot = new Vector2(radius * 2 * rawElement.mHotspot.x, length * rawElement.mHotspot.y);
							position += baseX * hotspot.x;
							position += baseY * hotspot.y;
						}
					}
					else
					{
						if (rawElement.mElement.HotspotMode == SpriteDef.HotspotModes.Absolute)
						{
							position += baseX * -rawElement.mHotspot.x * spriteScale;
							position += baseY * rawElement.mHotspot.y * spriteScale;
						}
						else
						{
							Vector2 hotspot = new Vector2(radius * 2 * rawElement.mHotspot.x, length * rawElement.mHotspot.y);
							position += baseX * -hotspot.x;
							position += baseY * hotspot.y;
						}
					}
				}
				
				// Matches Render. Element 0 and the partIndex 1 copy use mAngle, while the
				// partIndex 0 copy of later elements uses mAngle2. For element 0, a nonzero
				// partIndex still takes the mirrored position even though Render draws only one
				// copy.
				if (rawElement.mIndex == 0 || partIndex == 1)
				{
					rotation = finalRotation + rawElement.mAngle;
				}
				else
				{
					rotation = finalRotation + rawElement.mAngle2;
				}
				break;
			}
			case SpriteDef.ElementTypes.ExtendedLine:
			{
				radius = rawElement.mRadius * spriteScale;
				length = rawElement.mLength * spriteScale;
				offset = rawElement.mOffset;
				extension = rawElement.mExtension;
				
				Vector2 dir = new Vector2(TTMathf.Sin(finalRotation + rawElement.mAngle), -TTMathf.Cos(finalRotation + rawElement.mAngle)) * length;
				
				// Same length formula as in Render. It also feeds the relative hotspot and the
				// quad mapping below.
				length = length * TTMathf.Abs(offset) + length * (1 - TTMathf.Abs(offset)) * extension;
				
				if (rawElement.mElement.HotspotMode != SpriteDef.HotspotModes.None)
				{
					if (rawElement.mElement.HotspotMode == SpriteDef.HotspotModes.Absolute)
					{
						position += baseX * rawElement.mHotspot.x * spriteScale;
						position += baseY * rawElement.mHotspot.y * spriteScale;
					}
					else
					{
						Vector2 hotspot = new Vector2(radius * 2 * rawElement.mHotspot.x, length * rawElement.mHotspot.y);
						position += baseX * hotspot.x;
						position += baseY * hotspot.y;
					}
				}

				// Applies the same start shift and pi turn as Render's draw call.
				position += dir * offset;
				rotation = finalRotation + rawElement.mAngle + (offset >= 0 ? 3.1415927f : 0);
				break;
			}
			case SpriteDef.ElementTypes.TextureSquareFixed:
			{
				radius = rawElement.mRadius * spriteScale;
				offset = rawElement.mOffset * spriteScale;
				
				// Same (sin, cos) offset direction as in Render's square case.
				Vector2 dir = new Vector2(TTMathf.Sin(finalRotation - rawElement.mAngle), TTMathf.Cos(finalRotation - rawElement.mAngle)) * offset;
				
				if (rawElement.mElement.HotspotMode != SpriteDef.HotspotModes.None)
				{
					if (rawElement.mElement.HotspotMode == SpriteDef.HotspotModes.Absolute)
					{
						position += baseX * rawElement.mHotspot.x * spriteScale;
						position += baseY * rawElement.mHotspot.y * spriteScale;
					}
					else
					{
						Vector2 hotspot = new Vector2(radius * 2 * rawElement.mHotspot.x, radius * 2 * rawElement.mHotspot.y);
						position += baseX * hotspot.x;
						position += baseY * hotspot.y;
					}
				}
				
				position += dir;
				// Squares are mapped unrotated, with length set to the full width, so the quad is
				// radius*2 on both sides.
				rotation = 0;
				length = radius * 2;
			
				break;
			}
			case SpriteDef.ElementTypes.TextureCenter:
			case SpriteDef.ElementTypes.TextureBase:
			// Marker has no draw case but is placed here like the textured types.
			case SpriteDef.ElementTypes.Marker:
			{		
				radius = rawElement.mRadius * spriteScale;
				length = rawElement.mLength * spriteScale;
				offset = rawElement.mOffset * spriteScale;
				
				if (rawElement.mElement.HotspotMode != SpriteDef.HotspotModes.None)
				{
					if (rawElement.mElement.HotspotMode == SpriteDef.HotspotModes.Absolute)
					{
						position += baseX * rawElement.mHotspot.x * spriteScale;
						position += baseY * rawElement.mHotspot.y * spriteScale;
					}
					else
					{
						Vector2 hotspot = new Vector2(radius * 2 * rawElement.mHotspot.x, length * rawElement.mHotspot.y);
						position += baseX * hotspot.x;
						position += baseY * hotspot.y;
					}
				}

				rotation = finalRotation + rawElement.mAngle;
				break;
			}
			// Any other type returns the position after only the sprite-hotspot shift.
			default:
				return position;
		}
		
		// Centers quad x, so 0 to 1 becomes -0.5 to 0.5 across the width.
		quadPosition.x -= 0.5f;

		// These types are centered on the hotspot along their length, so y is also centered. The
		// other types keep y measured from their base.
		if (rawLayer.mType == SpriteDef.ElementTypes.TextureCenter || 
		    rawLayer.mType == SpriteDef.ElementTypes.Body || 
		    rawLayer.mType == SpriteDef.ElementTypes.Nose || 
		    rawLayer.mType == SpriteDef.ElementTypes.TextureSquareFixed)
		{
			quadPosition.y -= 0.5f;
		}

		// radius now holds the full width used for the x mapping.
		radius *= 2;
		
		baseX  = new Vector2(TTMathf.Cos(rotation), TTMathf.Sin(rotation));
		baseY = new Vector2(-baseX.y, baseX.x);
		
		// For squares the offset is already in dir, so it is not applied again along baseY.
		if (rawLayer.mType != SpriteDef.ElementTypes.TextureSquareFixed)
		{
			position += baseY * offset;
		}

		// Example for Body with radius 3, length 8, rotation 0, offset 0 and quad (1,0): the
		// centered values are (0.5,-0.5), giving x + 6*0.5 = +3 and y - 8*(-0.5) = +4.
		position += baseX * radius * quadPosition.x;
		position -= baseY * length * quadPosition.y;
		
		return position;
	}
};
