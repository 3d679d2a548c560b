/*
 * Turns a layered sprite definition into per-instance geometry. For each layer it sizes, colours
 * and angles the matching raw elements of a SpriteInstance from the energy, strength and speed
 * values of an attribute set, then builds a bounding box centred on the origin.
 * ProcessSpriteInstance walks mLayers and instance.mRawLayers in step by index. It hands sizing to
 * the CalculateElement helpers, growth counting to CalculateGrowthElements and bounds to
 * CalculateExtents, which widens the instance's four clip fields one element at a time. Growth
 * layers rescale a shared processing attribute set through ref parameters, and that set is reset
 * to the caller's after each such layer. The attachment point and hotspot are resolved only after
 * every layer, because their relative modes scale by the finished bounds.
 */
using System;
using System.Collections.Generic;
using ZalsaLix;
using Tuna;

/// <summary>
/// Holds sprite configuration: sprite-wide scale, hotspot and attachment settings plus an ordered
/// list of layers. Layer order must match the raw layer order of any SpriteInstance processed
/// against it, because both are indexed by the same j.
/// </summary>
public class SpriteDef
{
	/// <summary>
	/// None leaves the point at zero, Relative multiplies the stored point by the bounding box
	/// width and height, and Absolute uses the stored point unchanged.
	/// </summary>
	public enum HotspotModes
	{
		None = 0,
		Relative = 1,
		Absolute = 2,
	}
	
	/// <summary>
	/// Growth layers show a variable number of elements driven by one attribute; see
	/// CalculateGrowthElements.
	/// </summary>
	public enum LayerModes
	{
		Disabled = 0,
		Normal = 1,
		Growth = 2,
		
		/// <summary>
		/// Enabled shares the value 1 with Normal, so any comparison against one is also a
		/// comparison against the other.
		/// </summary>
		Enabled = 1,
	}
	
	/// <summary>
	/// Chooses which branch of ProcessSpriteInstance handles a layer, and each branch casts the
	/// layer's elements to one matching subclass. Texture types share TextureElement, and a
	/// mismatch throws InvalidCastException during processing.
	/// </summary>
	public enum ElementTypes
	{
		Wings,
		Body,
		Nose,
		ExtendedLine,
		TextureSquareFixed,
		TextureCenter,
		TextureBase,
		Marker,
	}
	
	public enum ElementAnimations
	{
		None,
		AngleWithSpeed,
	}
	
	/// <summary>
	/// One drawable layer: its element type, mode, texture (whose clip values feed
	/// CalculateExtents) and, for Growth mode, which attribute and threshold control how many
	/// elements appear.
	/// </summary>
	public class Layer
	{
		/// <summary>
		/// New layers default to Normal mode with the standard sprite texture, so they are
		/// processed with every element active.
		/// </summary>
		public Layer()
		{
			Mode = LayerModes.Normal;
			Texture = ResourceManager.Textures.SpriteStandard;
		}
		
		public string				mName;
		public ElementTypes			Type { get; set; }
		public LayerModes			Mode { get; set; }
		public ResourceManager.Textures	Texture { get; set; }
		public ElementAnimations	Animation { get; set; }
		public Attributes.Types		GrowthAttribute { get; set; }
		/// <summary>
		/// Attribute level below which a Growth layer shows only its first element. It also sets
		/// the spacing of the extra elements: with 5 elements and 0.5 here, each extra element
		/// covers 0.125 of the attribute.
		/// </summary>
		public float				GrowthThreshold { get; set; }
		
		/// <summary>
		/// Element order matters. Growth layers activate elements from index 0 upward, and Nose and
		/// Body layers treat the first and last active elements specially.
		/// </summary>
		public List<Element>	mElements = new List<Element>();
		
		/// <summary>
		/// MemberwiseClone copies every field, including the list reference, so the list is
		/// replaced with a new one holding element copies. Adding, removing or reordering the
		/// copy's elements then leaves the original layer's list untouched.
		/// </summary>
		public Layer ShallowCopy()
		{
			Layer copy = (Layer)MemberwiseClone();
			copy.mElements = new List<Element>();
			foreach (Element element in mElements)
			{
				copy.mElements.Add(element.ShallowCopy());
			}
			return copy;
		}
	}
	
	/// <summary>
	/// Per-element size rules. Each width and length is a base plus, per attribute, range.x +
	/// attribute * range.y, plus pairwise products scaled by the cross multipliers. Offset is a
	/// fraction of the final length for most types, but ExtendedLine uses it directly.
	/// </summary>
	public class Element
	{
		/// <summary>
		/// Both colours start from ColourDef(0) so GetColour always has an object to work on.
		/// </summary>
		public Element()
		{
			Colour1 = new ColourDef(0);
			Colour2 = new ColourDef(0);
		}
		
		public string mName;
		public HotspotModes HotspotMode { get; set; }
		public Vector2 Hotspot { get; set; }
		public float WidthBase { get; set; }
		public Vector2 WidthEnergyRange { get; set; }
		public Vector2 WidthStrengthRange { get; set; }
		public Vector2 WidthSpeedRange { get; set; }
		public float WidthEnergyStrengthMultiplier { get; set; }
		public float WidthEnergySpeedMultiplier { get; set; }
		public float WidthStrengthSpeedMultiplier { get; set; }
		public float LengthBase { get; set; }
		public Vector2 LengthEnergyRange { get; set; }
		public Vector2 LengthStrengthRange { get; set; }
		public Vector2 LengthSpeedRange { get; set; }
		public float LengthEnergyStrengthMultiplier { get; set; }
		public float LengthEnergySpeedMultiplier { get; set; }
		public float LengthStrengthSpeedMultiplier { get; set; }
		public float Offset { get; set; }
		public ColourDef Colour1 { get; set; }
		public ColourDef Colour2 { get; set; }
		
		/// <summary>
		/// MemberwiseClone copies field by field; object references held by the element are carried
		/// over as they are.
		/// </summary>
		public Element ShallowCopy()
		{
			return (Element)MemberwiseClone();
		}
	}
	
	/// <summary>
	/// Only AngleRange.x is used as the wing angle; its negation is also folded into the bounds to
	/// cover the mirrored side.
	/// </summary>
	public class WingElement : Element
	{
		public Vector2 AngleRange { get; set; }
	}
	
	/// <summary>
	/// The angle is AngleRange.x + AngleRange.y * ratio, where ratio drops below 1 near the end of
	/// a growing Body layer.
	/// </summary>
	public class BodyElement : Element
	{
		public Vector2 AngleRange { get; set; }
	}
	
	/// <summary>
	/// Nose elements after the first span two angles, AngleRange.x and AngleRange.x + AngleRange.y,
	/// and both are included in the bounds.
	/// </summary>
	public class NoseElement : Element
	{
		public Vector2 AngleRange { get; set; }
	}
	
	/// <summary>
	/// The extension fields feed the LineStartEnd height in CalculateExtents; unlike width and
	/// length, the extension gets no cross-attribute terms.
	/// </summary>
	public class ExtendedLineElement : Element
	{
		public float ExtensionBase { get; set; }
		public Vector2 ExtensionEnergyRange { get; set; }
		public Vector2 ExtensionStrengthRange { get; set; }
		public Vector2 ExtensionSpeedRange { get; set; }
		public float Angle { get; set; }
	}
	
	public class TextureElement : Element
	{
		public float Angle { get; set; }
	}
	
	public class MarkerElement : Element
	{
		public float Angle { get; set; }
	}
	
	/// <summary>
	/// Stored by Initialise and copied unchanged by CloneConfiguration.
	/// </summary>
	public string		mTypeName;
	public SpriteDef	mParent;
	
	/// <summary>
	/// Sprite-level hotspot; when set, the whole bounding box is shifted by it before being made
	/// symmetric.
	/// </summary>
	public HotspotModes	HotspotMode { get; set; }
	public Vector2		Hotspot { get; set; }
	/// <summary>
	/// Resolved into instance.mAttachmentPoint after all layers; Relative scales it by the final
	/// bounding box size.
	/// </summary>
	public HotspotModes	AttachmentMode { get; set; }
	public Vector2		AttachmentPoint { get; set; }
	public float		AttachmentAngle { get; set; }
	public float		RotationModifier { get; set; }
	/// <summary>
	/// The sprite scale is ScaleBase plus one range.x + attribute * range.y term for each of
	/// energy, strength and speed, all times ScaleMultiplier.
	/// </summary>
	public float		ScaleBase { get; set; }
	public Vector2		ScaleEnergyRange { get; set; }
	public Vector2		ScaleStrengthRange { get; set; }
	public Vector2		ScaleSpeedRange { get; set; }
	/// <summary>
	/// Also applied alone to ExtendedLine radii, which skip the full sprite scale.
	/// </summary>
	public float		ScaleMultiplier { get; set; }
	public ColourDef	DamageColour { get; set; }
	public float		HealthRecolourProportion { get; set; }
	
	/// <summary>
	/// Index j here must match instance.mRawLayers[j]; the processing loop does not check the raw
	/// list length.
	/// </summary>
	public List<Layer>	mLayers = new List<Layer>();
	
	public void Initialise(string typeName, SpriteDef parent)
	{
		mTypeName = typeName;
		mParent = parent;
	}
	
	/// <summary>
	/// A copy whose layers and their element lists are new lists of shallow copies, so the
	/// structure can be edited without touching the source definition. Other fields, including
	/// mParent, are copied as they stand.
	/// </summary>
	public SpriteDef CloneConfiguration()
	{
		SpriteDef copy = (SpriteDef)MemberwiseClone();
		copy.mLayers = new List<Layer>();
		foreach (Layer layer in mLayers)
		{
			copy.mLayers.Add(layer.ShallowCopy());
		}
		return copy;
	}
	
	/// <summary>
	/// The instance is built from this definition; call ProcessSpriteInstance on it to fill in
	/// sizes and bounds.
	/// </summary>
	public SpriteInstance CreateSpriteInstance()
	{
		return new SpriteInstance(this);
	}
	
	/// <summary>
	/// Uses an attribute set built from three 1.0 values and the default team's colours.
	/// </summary>
	public void ProcessSpriteInstance(SpriteInstance instance)
	{
		ProcessSpriteInstance(instance, new Attributes(1.0f, 1.0f, 1.0f), Team.Default.mColours);
	}
	
	/// <summary>
	/// Fills every raw element of the instance and recomputes the instance's scale, clip bounds,
	/// clip radius, hotspot and attachment point. The raw layer's mode, not the definition layer's
	/// Mode, decides whether a layer is skipped or grows. Preconditions: instance.mRawLayers has an
	/// entry for every layer, and each raw layer has at least as many raw elements as become
	/// active.
	/// </summary>
	public void ProcessSpriteInstance(SpriteInstance instance, 
									  Attributes s_attributes,
									  Color[] s_teamColours)
	{
		// This is used for the optimisation that only recalculates the
		// natural magnitude of certain attributes once, and uses a retained
		// value for subsequent layers.
		Attributes processingAttributes = s_attributes;
		// Receives, from CalculateGrowthElements, the attribute set for the last element of a
		// growing layer, with the growth attribute set to the fractional remainder.
		Attributes naturalAttributes = s_attributes;
		// Only Body layers read this. It is the partial-growth fraction, non-zero only when a
		// growth layer ends with an even count of active elements.
		float      growthRatio = 1.0f;
		
		// Initialise the sprite's bounding box values.
		instance.mClipLeft = 999999.0f;
		// Start values sit far outside any expected extent so the first CalculateExtents call
		// replaces them through Min and Max. If no element reaches CalculateExtents, for example
		// when all layers are disabled or are Marker layers, they stay at ±999999.
		instance.mClipRight = -999999.0f;
		instance.mClipTop = 999999.0f;
		instance.mClipBottom = -999999.0f;
		
		// Calculate the sprite scale.
		instance.mScale  = ScaleBase;
		// Example: ScaleBase 1, ScaleEnergyRange (0.1, 0.5), energy 0.6 and zero other ranges give
		// 1 + 0.1 + 0.3 = 1.4, then times ScaleMultiplier.
		instance.mScale += ScaleEnergyRange.x   + s_attributes.energy   * ScaleEnergyRange.y;
		instance.mScale += ScaleStrengthRange.x + s_attributes.strength * ScaleStrengthRange.y;
		instance.mScale += ScaleSpeedRange.x    + s_attributes.speed    * ScaleSpeedRange.y;
		instance.mScale *= ScaleMultiplier;
		
		// Cycle through the sprite layers.
		for (int j = 0; j < mLayers.Count; j++)
		{
			// Definition and raw layers are paired by position, so they must stay in the same
			// order.
			Layer			spriteLayer		  = mLayers[j];
			SpriteInstance.RawLayer rawLayer  = instance.mRawLayers[j];
			
			if (rawLayer.mMode != LayerModes.Disabled)
			{
				if (spriteLayer.Type == ElementTypes.Wings)
				{
					// Calculate the number of active elements.
					if (rawLayer.mMode == SpriteDef.LayerModes.Growth)
					{
						// Returns whether extra elements appear, sets the active count and the
						// growth ratio, and may rescale processingAttributes in place. With the
						// attribute at or below the threshold, only the first element is active.
						rawLayer.mGrowExtraElements = CalculateGrowthElements(spriteLayer, 
																			  ref processingAttributes, 
																			  ref naturalAttributes, 
																			  out rawLayer.mActiveElementsCount,
																			  out growthRatio);
					}
					else
					{
						rawLayer.mGrowExtraElements = false;
						rawLayer.mActiveElementsCount = spriteLayer.mElements.Count;
					}
					
					// Process all active elements.
					for (int k = 0; k < rawLayer.mActiveElementsCount; k++)
					{
						// Active elements are always the first mActiveElementsCount, so growth
						// adds elements from the front of the list.
						WingElement    element 	   = (WingElement)spriteLayer.mElements[k];
						SpriteInstance.RawElement rawElement = rawLayer.mRawElements[k];
				
						// Determine who's attribute set to use for this element.
						if (rawLayer.mGrowExtraElements && k == rawLayer.mActiveElementsCount - 1)
							processingAttributes = naturalAttributes;
					
						// Calculate element properties.
						CalculateElementSizeColours(element, processingAttributes, instance.mScale, s_teamColours, rawElement);
						
						// Calculate the animation-only properties.  This is only done once for 
						// dynamic sprites.
						if (!instance.mDynamic || rawLayer.mDynamicRebuildAll)
						{
							// Offset is a fraction of the length just computed. Example: length 20
							// and Offset 0.25 give a raw offset of 5.
							rawElement.mOffset = rawElement.mLength * element.Offset;
							rawElement.mAngle  = element.AngleRange.x;
							rawElement.mAngle2 = rawElement.mAngle;
						}
						
						// Calculate the element's bounding box.
						CalculateExtents(instance, spriteLayer, rawElement, Drawing.DrawTypes.RotateBaseHotspot);
						// Wings are drawn at the angle and its mirror, so the bounds include the
						// element at -angle too. The second negation restores the stored angle.
						rawElement.mAngle = -rawElement.mAngle;
						CalculateExtents(instance, spriteLayer, rawElement, Drawing.DrawTypes.RotateBaseHotspot);
						rawElement.mAngle = -rawElement.mAngle;
					}
				}
				else if (spriteLayer.Type == ElementTypes.Body)
				{
					// Starts at 1 so early elements use the full AngleRange.y. It is not reset
					// inside the loop, so once lowered it applies to every later element of this
					// layer.
					float ratio						   = 1.0f;
					
					// Calculate the number of active elements.
					if (rawLayer.mMode == SpriteDef.LayerModes.Growth)
					{
						rawLayer.mGrowExtraElements = CalculateGrowthElements(spriteLayer, 
																			  ref processingAttributes, 
																			  ref naturalAttributes, 
																			  out rawLayer.mActiveElementsCount,
																			  out growthRatio);
					}
					else
					{
						rawLayer.mGrowExtraElements = false;
						rawLayer.mActiveElementsCount = spriteLayer.mElements.Count;
					}
					
					// Process all active elements.
					for (int k = 0; k < rawLayer.mActiveElementsCount; k++)
					{
						BodyElement    element 	   = (BodyElement)spriteLayer.mElements[k];
						SpriteInstance.RawElement rawElement = rawLayer.mRawElements[k];
				
						// Example with 4 active elements: k = 0 and 1 use ratio 1, and k = 2 and 3
						// use growthRatio. With 3 active elements, k = 0 and 1 use 1 and k = 2
						// uses 0, so the last one sits at AngleRange.x.
						if (rawLayer.mMode == SpriteDef.LayerModes.Growth)
						{
							if ((rawLayer.mActiveElementsCount & 1) == 0)
							{
								if (k == rawLayer.mActiveElementsCount - 2)
									ratio = growthRatio;
							}
							else
							{
								if (k == rawLayer.mActiveElementsCount - 1)
									ratio = 0.0f;
							}
						}
				
						// Calculate element properties.
						CalculateElementSizeColours(element, processingAttributes, instance.mScale, s_teamColours, rawElement);
						
						// Calculate the animation-only properties.  This is only done once for 
						// dynamic sprites.
						if (!instance.mDynamic || rawLayer.mDynamicRebuildAll)
						{
							// In a growing Body layer every element is sized with
							// processingAttributes; only the angle reflects partial growth.
							rawElement.mOffset = rawElement.mLength * element.Offset;
							rawElement.mAngle  = element.AngleRange.x + element.AngleRange.y * ratio;
						}
						
						// Calculate the element's bounding box.
						CalculateExtents(instance, spriteLayer, rawElement, Drawing.DrawTypes.RotateCenterHotspot);
					}
				}
				else if (spriteLayer.Type == ElementTypes.Nose)
				{
					// Calculate the number of active elements.
					if (rawLayer.mMode == SpriteDef.LayerModes.Growth)
					{
						rawLayer.mGrowExtraElements = CalculateGrowthElements(spriteLayer, 
																			  ref processingAttributes, 
																			  ref naturalAttributes, 
																			  out rawLayer.mActiveElementsCount,
																			  out growthRatio);
					}
					else
					{
						rawLayer.mGrowExtraElements = false;
						rawLayer.mActiveElementsCount = spriteLayer.mElements.Count;
					}
					
					// Process all active elements.
					for (int k = 0; k < rawLayer.mActiveElementsCount; k++)
					{
						NoseElement    element 	   = (NoseElement)spriteLayer.mElements[k];
						SpriteInstance.RawElement rawElement = rawLayer.mRawElements[k];
				
						// Determine who's attribute set to use for this element.
						if (rawLayer.mGrowExtraElements && k == rawLayer.mActiveElementsCount - 1)
							processingAttributes = naturalAttributes;

						// Calculate element properties.
						CalculateElementSizeColours(element, processingAttributes, instance.mScale, s_teamColours, rawElement);
						
						// Calculate the animation-only properties.  This is only done once for 
						// dynamic sprites.
						if (!instance.mDynamic || rawLayer.mDynamicRebuildAll)
						{
							rawElement.mOffset = rawElement.mLength * element.Offset;
							rawElement.mAngle  = element.AngleRange.x;
							rawElement.mAngle2 = element.AngleRange.x + element.AngleRange.y;
						}
						
						// Calculate the element's bounding box.
						if (k == 0)
						{
							// The first nose element adds only its primary angle to the bounds.
							CalculateExtents(instance, spriteLayer, rawElement, Drawing.DrawTypes.RotateCenterHotspot);
						}
						else
						{
							// Later elements add bounds at both mAngle and mAngle2. mAngle is
							// swapped out temporarily and restored so the stored angle is
							// unchanged.
							CalculateExtents(instance, spriteLayer, rawElement, Drawing.DrawTypes.RotateCenterHotspot);
							float angle       = rawElement.mAngle;
							rawElement.mAngle = rawElement.mAngle2;
							CalculateExtents(instance, spriteLayer, rawElement, Drawing.DrawTypes.RotateCenterHotspot);
							rawElement.mAngle = angle;
						}
					}
				}
				else if (spriteLayer.Type == ElementTypes.ExtendedLine)
				{
					// Set the number of active raw elements to the number of 
					// defined elements.
					rawLayer.mActiveElementsCount = spriteLayer.mElements.Count;
				
					// Process all active elements.
					for (int k = 0; k < rawLayer.mActiveElementsCount; k++)
					{
						// ExtendedLine layers ignore Growth mode: every element is active, and
						// mGrowExtraElements is not written here, so it keeps its earlier value.
						ExtendedLineElement    element = (ExtendedLineElement)spriteLayer.mElements[k];
						SpriteInstance.RawElement rawElement = rawLayer.mRawElements[k];
				
						// Calculate element properties.
						CalculateElementSizeExtensionColours(element, processingAttributes, s_teamColours, rawElement);
						
						// Apply the sprite scale factor.
						rawElement.mRadius *= ScaleMultiplier;
						// The radius takes only ScaleMultiplier while the length takes the full
						// sprite scale. The extension stays unscaled, because it multiplies the
						// length inside CalculateExtents.
						rawElement.mLength *= instance.mScale;
						
						// Calculate the animation-only properties.  This is only done once for 
						// dynamic sprites.
						if (!instance.mDynamic || rawLayer.mDynamicRebuildAll)
						{
							// Here Offset is stored as is, not times length; CalculateExtents then
							// treats it as a fraction of the length for lines.
							rawElement.mOffset = element.Offset;
							rawElement.mAngle  = element.Angle;
						}
						
						// Calculate the element's bounding box.
						CalculateExtents(instance, spriteLayer, rawElement, Drawing.DrawTypes.LineStartEnd);
					}
				}
				else if (spriteLayer.Type == ElementTypes.TextureSquareFixed ||
						 spriteLayer.Type == ElementTypes.TextureCenter ||
						 spriteLayer.Type == ElementTypes.TextureBase)
				{
					// Calculate the number of active elements.
					if (rawLayer.mMode == SpriteDef.LayerModes.Growth)
					{
						rawLayer.mGrowExtraElements = CalculateGrowthElements(spriteLayer, 
																			  ref processingAttributes, 
																			  ref naturalAttributes, 
																			  out rawLayer.mActiveElementsCount,
																			  out growthRatio);
					}
					else
					{
						rawLayer.mGrowExtraElements = false;
						rawLayer.mActiveElementsCount = spriteLayer.mElements.Count;
					}
					
					// Process all active elements.
					for (int k = 0; k < rawLayer.mActiveElementsCount; k++)
					{
						// The three texture types share this branch and differ only in how length
						// is computed and which draw type bounds them.
						TextureElement element = (TextureElement)spriteLayer.mElements[k];
						SpriteInstance.RawElement rawElement = rawLayer.mRawElements[k];
				
						// Determine who's attribute set to use for this element.
						if (rawLayer.mGrowExtraElements && k == rawLayer.mActiveElementsCount - 1)
							processingAttributes = naturalAttributes;

						// Calculate element properties.
						if (spriteLayer.Type != ElementTypes.TextureSquareFixed)
						{
							CalculateElementSizeColours(element, processingAttributes, instance.mScale, s_teamColours, rawElement);
						}
						else
						{
							// Square textures take their length from the width rules only,
							// ignoring the element's length settings.
							CalculateElementWidthColours(element, processingAttributes, instance.mScale, s_teamColours, rawElement);
							// mRadius is half the width, so doubling it makes the length equal the
							// full width. Example: radius 3 gives length 6, a square.
							rawElement.mLength = rawElement.mRadius * 2.0f;
						}

						// Calculate the animation-only properties.  This is only done once for 
						// dynamic sprites.
						if (!instance.mDynamic || rawLayer.mDynamicRebuildAll)
						{
							rawElement.mOffset = rawElement.mLength * element.Offset;
							rawElement.mAngle  = element.Angle;
						}
						
						// Calculate the element's bounding box.
						if (spriteLayer.Type == ElementTypes.TextureCenter)
						{
							// Centre and base textures both use rotated-quad bounds; fixed squares
							// use SimpleQuad, which centres the height on the hotspot.
							CalculateExtents(instance, spriteLayer, rawElement, Drawing.DrawTypes.RotateCenterHotspot);
						}
						else if (spriteLayer.Type == ElementTypes.TextureBase)
						{
							CalculateExtents(instance, spriteLayer, rawElement, Drawing.DrawTypes.RotateBaseHotspot);
						}
						else
						{
							CalculateExtents(instance, spriteLayer, rawElement, Drawing.DrawTypes.SimpleQuad);
						}
					}
				}
				else if (spriteLayer.Type == ElementTypes.Marker)
				{
					// Calculate the number of active elements.
					if (rawLayer.mMode == SpriteDef.LayerModes.Growth)
					{
						rawLayer.mGrowExtraElements = CalculateGrowthElements(spriteLayer, 
																			  ref processingAttributes, 
																			  ref naturalAttributes, 
																			  out rawLayer.mActiveElementsCount,
																			  out growthRatio);
					}
					else
					{
						rawLayer.mGrowExtraElements = false;
						rawLayer.mActiveElementsCount = spriteLayer.mElements.Count;
					}
					
					// Process all active elements.
					for (int k = 0; k < rawLayer.mActiveElementsCount; k++)
					{
						// Marker elements get size, offset and angle but no colours and no
						// CalculateExtents call, so they never widen the sprite's bounds.
						MarkerElement  element	  = (MarkerElement)spriteLayer.mElements[k];
						SpriteInstance.RawElement rawElement = rawLayer.mRawElements[k];
					
						// Determine who's attribute set to use for this element.
						if (rawLayer.mGrowExtraElements && k == rawLayer.mActiveElementsCount - 1)
							processingAttributes = naturalAttributes;
						
						// Calculate element properties.
						CalculateElementSize(element, processingAttributes, instance.mScale, rawElement);
						
						// Calculate the animation-only properties.  This is only done once for 
						// dynamic sprites.
						if (!instance.mDynamic || rawLayer.mDynamicRebuildAll)
						{
							// Offset is scaled by the freshly computed length, as for wings.
							rawElement.mOffset = rawElement.mLength * element.Offset;
							rawElement.mAngle  = element.Angle;
						}
					}
				}
				
				// In case this layer has grown or scaled... put the attributes back to normal.
				if (rawLayer.mGrowExtraElements || rawLayer.mMode == SpriteDef.LayerModes.Growth)
					processingAttributes = s_attributes;
			}
		}
		
		// Setup the attachment point.
		if (AttachmentMode != HotspotModes.None)
		{
			// Relative mode scales the point by the bounds built from every layer. Example: (0.5,
			// 0.25) on a 10 by 4 box gives (5, 1).
			Vector2 attachment = AttachmentPoint;
			
			if (AttachmentMode == HotspotModes.Relative)
			{
				float width  = instance.mClipRight - instance.mClipLeft;
				float height = instance.mClipBottom - instance.mClipTop;
				attachment = new Vector2(attachment.x * width, attachment.y * height);
			}
			
			// Attachment is set before the hotspot shift below, but that shift moves the box
			// without changing its width or height.
			instance.mAttachmentPoint = attachment;
		}
		else
		{
			// Falls back to the origin so a previous value is never left behind.
			instance.mAttachmentPoint = Vector2.zero;
		}

		// Setup the sprite hotspot.
		if (HotspotMode != HotspotModes.None)
		{
			Vector2 hotspot = Hotspot;
			
			// Relative mode works like the attachment point above, scaling by the unshifted
			// bounding box width and height.
			if (HotspotMode == HotspotModes.Relative)
			{
				float width  = instance.mClipRight - instance.mClipLeft;
				float height = instance.mClipBottom - instance.mClipTop;
				hotspot = new Vector2(hotspot.x * width, hotspot.y * height);
			}
			
			instance.mHotspot = hotspot;
			
			// Offset the bounding box by the hotspot.
			instance.mClipRight  += hotspot.x;
			// Every edge moves by the same amount, so width and height are unchanged.
			instance.mClipLeft   += hotspot.x;
			instance.mClipBottom += hotspot.y;
			instance.mClipTop    += hotspot.y;
		}
		else
		{
			instance.mHotspot = Vector2.zero;
		}
						
		// Tweak the bounding box ensuring that it's symetrically bound about the y-axis
		// and that its clip values are half the extent of its width.
		if (TTMathf.Abs(instance.mClipLeft) >= TTMathf.Abs(instance.mClipRight))
		{
			// Takes the larger horizontal distance from the origin on both sides. Example: left -3
			// and right 5 give left -5, for a width of 10.
			instance.mClipRight = TTMathf.Abs(instance.mClipLeft);
		}
		else
		{
			instance.mClipLeft = -TTMathf.Abs(instance.mClipRight);
		}
							
		// Tweak the clips ensuring that its clip values are half the extent of its height.
		if (TTMathf.Abs(instance.mClipTop) >= TTMathf.Abs(instance.mClipBottom))
		{
			// The same rule vertically. Example: top -2 and bottom 1 give bottom 2, for a height
			// of 4.
			instance.mClipBottom = TTMathf.Abs(instance.mClipTop);
		}
		else
		{
			instance.mClipTop = -TTMathf.Abs(instance.mClipBottom);
		}
							
		// Calculate the width and height of the bounds.
		instance.mClipWidth  = instance.mClipRight - instance.mClipLeft;
		// The later clip radius is derived from these two sizes.
		instance.mClipHeight = instance.mClipBottom - instance.mClipTop;
							
		// Calculate the radius of the bounding box.
		instance.mClipRadius = TTMathf.Max(instance.mClipWidth, instance.mClipHeight) / 2.0f / 0.707107f; // anti-root-two
	}
	
	/// <summary>
	/// Shared by all growth layers. For the attribute named by GrowthAttribute it returns false
	/// when the value is at or under the threshold, after dividing the value by the threshold so it
	/// spans 0 to 1 across the single element. Above the threshold it returns true and sets
	/// elementCount to 2 plus one per full step of (1 - threshold) / (elements - 1). The processing
	/// value becomes 1, and attributesNatural takes the leftover fraction of a step.
	/// </summary>
	private bool CalculateGrowthElements(SpriteDef.Layer spriteLayer,
										 ref Attributes   attributes,
										 ref Attributes	  attributesNatural,
										 out int elementCount,
										 out float ratio)
	{
		bool ret = false;
		// Stays 0 whenever the element count is odd or growth did not trigger.
		ratio = 0.0f;
		
		if (spriteLayer.GrowthAttribute == Attributes.Types.Energy)
		{
			// Worked example, threshold 0.5, 5 elements, energy 0.8: offsetMax = 0.5 / 4 = 0.125,
			// remainder 0.3, offsetCount 2.4, remainder 0.3 - 0.25 = 0.05, elementCount 4. The
			// natural energy is 0.05 / 0.125 = 0.4, and since the count is even, ratio is 0.4.
			if (attributes.energy > spriteLayer.GrowthThreshold)
			{
				ret = true;
				// Assigned before the processing set's attribute is overwritten below, so it
				// starts from the incoming values.
				attributesNatural = attributes;
				
				float energyRemainder = attributes.energy - spriteLayer.GrowthThreshold;
				float offsetMax       = (1.0f - spriteLayer.GrowthThreshold) / (spriteLayer.mElements.Count - 1);
				float offsetCount     = energyRemainder / offsetMax;
				
				// Efficiency isn't crucial here, this is called once per sprite.
				energyRemainder -= TTMathf.Floor(offsetCount) * offsetMax;
				
				// Store the new number of rendered elements.
				elementCount = 2 + (int)offsetCount;
				
				// Cap to the maximum element count.
				if (elementCount > spriteLayer.mElements.Count)
				{
					// When the count exceeds the list, for example energy 1.0 giving offsetCount 4
					// and a count of 6 out of 5, the remainder is set to a full step so the
					// natural value becomes exactly 1.
					energyRemainder = offsetMax;
					elementCount = spriteLayer.mElements.Count;
				}
				
				attributesNatural.energy = energyRemainder / offsetMax;
				// Elements before the last active one are sized as fully grown.
				attributes.energy = 1.0f;
				
				if ((elementCount & 1) == 0)
					ratio = attributesNatural.energy;
			}
			else
			{
				// Example: energy 0.3 with threshold 0.5 becomes 0.6 for the single visible
				// element.
				attributes.energy = attributes.energy / (spriteLayer.GrowthThreshold);
				elementCount = 1;
			}
		}
		else if (spriteLayer.GrowthAttribute == Attributes.Types.Strength)
		{
			// The same procedure as the energy branch, applied to strength.
			if (attributes.strength > spriteLayer.GrowthThreshold)
			{
				ret = true;
				attributesNatural = attributes;
				
				float strengthRemainder = attributes.strength - spriteLayer.GrowthThreshold;
				float offsetMax         = (1.0f - spriteLayer.GrowthThreshold) / (spriteLayer.mElements.Count - 1);
				float offsetCount       = strengthRemainder / offsetMax;
				
				strengthRemainder -= TTMathf.Floor(offsetCount) * offsetMax;
				
				// Store the new number of rendered elements.
				elementCount = 2 + (int)offsetCount;
				
				// Cap to the maximum element count.
				if (elementCount > spriteLayer.mElements.Count)
				{
					strengthRemainder = offsetMax;
					elementCount = spriteLayer.mElements.Count;
				}
				
				attributesNatural.strength = strengthRemainder / offsetMax;
				attributes.strength = 1.0f;
				
				if ((elementCount & 1) == 0)
					ratio = attributesNatural.strength;
			}
			else
			{
				attributes.strength = attributes.strength / (spriteLayer.GrowthThreshold);
				elementCount = 1;
			}
		}
		else
		{
			// Reached for any GrowthAttribute other than Energy and Strength, and treated as
			// speed.
			if (attributes.speed > spriteLayer.GrowthThreshold)
			{
				ret = true;
				attributesNatural = attributes;
				
				float speedRemainder = attributes.speed - spriteLayer.GrowthThreshold;
				float offsetMax      = (1.0f - spriteLayer.GrowthThreshold) / (spriteLayer.mElements.Count - 1);
				float offsetCount    = speedRemainder / offsetMax;
				
				speedRemainder -= TTMathf.Floor(offsetCount) * offsetMax;
				
				// Store the new number of rendered elements.
				elementCount = 2 + (int)offsetCount;
				
				// Cap to the maximum element count.
				if (elementCount > spriteLayer.mElements.Count)
				{
					speedRemainder = offsetMax;
					elementCount = spriteLayer.mElements.Count;
				}
				
				attributesNatural.speed = speedRemainder / offsetMax;
				attributes.speed = 1.0f;
				
				if ((elementCount & 1) == 0)
					ratio = attributesNatural.speed;
			}
			else
			{
				attributes.speed = attributes.speed / (spriteLayer.GrowthThreshold);
				elementCount = 1;
			}
		}
		
		// The caller stores this as mGrowExtraElements, which switches the last active element to
		// the natural attribute set.
		return ret;
	}
	
	/// <summary>
	/// Width and length follow the formula on Element. Radius is half the scaled width, so later
	/// code doubles it to get the full width. Example: width terms summing to 4 at scale 1.5 give
	/// radius 3. The colours resolve against the team colour array.
	/// </summary>
	private void CalculateElementSizeColours(SpriteDef.Element element,
											 Attributes attributes,
											 float scale,
											 Color[] teamColours,
											 SpriteInstance.RawElement rawElement)
	{
		rawElement.mRadius  = element.WidthBase;
		rawElement.mRadius += element.WidthEnergyRange.x + attributes.energy * element.WidthEnergyRange.y;
		rawElement.mRadius += element.WidthStrengthRange.x + attributes.strength * element.WidthStrengthRange.y;
		rawElement.mRadius += element.WidthSpeedRange.x + attributes.speed * element.WidthSpeedRange.y;
		rawElement.mRadius += element.WidthEnergyStrengthMultiplier * attributes.energy * attributes.strength;
		rawElement.mRadius += element.WidthEnergySpeedMultiplier * attributes.energy * attributes.speed;
		rawElement.mRadius += element.WidthStrengthSpeedMultiplier * attributes.strength * attributes.speed;
		rawElement.mRadius *= scale * 0.5f;
		
		rawElement.mLength  = element.LengthBase;
		rawElement.mLength += element.LengthEnergyRange.x + attributes.energy * element.LengthEnergyRange.y;
		rawElement.mLength += element.LengthStrengthRange.x + attributes.strength * element.LengthStrengthRange.y;
		rawElement.mLength += element.LengthSpeedRange.x + attributes.speed * element.LengthSpeedRange.y;
		rawElement.mLength += element.LengthEnergyStrengthMultiplier * attributes.energy * attributes.strength;
		rawElement.mLength += element.LengthEnergySpeedMultiplier * attributes.energy * attributes.speed;
		rawElement.mLength += element.LengthStrengthSpeedMultiplier * attributes.strength * attributes.speed;
		rawElement.mLength *= scale;
		
		rawElement.mColour1 = element.Colour1.GetColour(teamColours);
		rawElement.mColour2 = element.Colour2.GetColour(teamColours);
	}
	
	/// <summary>
	/// The same size rules as CalculateElementSizeColours without colours, used by Marker elements.
	/// </summary>
	private void CalculateElementSize(SpriteDef.Element element,
									  Attributes attributes,
									  float scale,
									  SpriteInstance.RawElement rawElement)
	{
		rawElement.mRadius  = element.WidthBase;
		rawElement.mRadius += element.WidthEnergyRange.x + attributes.energy * element.WidthEnergyRange.y;
		rawElement.mRadius += element.WidthStrengthRange.x + attributes.strength * element.WidthStrengthRange.y;
		rawElement.mRadius += element.WidthSpeedRange.x + attributes.speed * element.WidthSpeedRange.y;
		rawElement.mRadius += element.WidthEnergyStrengthMultiplier * attributes.energy * attributes.strength;
		rawElement.mRadius += element.WidthEnergySpeedMultiplier * attributes.energy * attributes.speed;
		rawElement.mRadius += element.WidthStrengthSpeedMultiplier * attributes.strength * attributes.speed;
		rawElement.mRadius *= scale * 0.5f;
		
		rawElement.mLength  = element.LengthBase;
		rawElement.mLength += element.LengthEnergyRange.x + attributes.energy * element.LengthEnergyRange.y;
		rawElement.mLength += element.LengthStrengthRange.x + attributes.strength * element.LengthStrengthRange.y;
		rawElement.mLength += element.LengthSpeedRange.x + attributes.speed * element.LengthSpeedRange.y;
		rawElement.mLength += element.LengthEnergyStrengthMultiplier * attributes.energy * attributes.strength;
		rawElement.mLength += element.LengthEnergySpeedMultiplier * attributes.energy * attributes.speed;
		rawElement.mLength += element.LengthStrengthSpeedMultiplier * attributes.strength * attributes.speed;
		rawElement.mLength *= scale;
	}
	
	/// <summary>
	/// Width only. The caller derives the length from the radius for square textures.
	/// </summary>
	private void CalculateElementWidthColours(SpriteDef.Element element,
											  Attributes attributes,
											  float scale,
											  Color[] teamColours,
											  SpriteInstance.RawElement rawElement)
	{
		rawElement.mRadius  = element.WidthBase;
		rawElement.mRadius += element.WidthEnergyRange.x + attributes.energy * element.WidthEnergyRange.y;
		rawElement.mRadius += element.WidthStrengthRange.x + attributes.strength * element.WidthStrengthRange.y;
		rawElement.mRadius += element.WidthSpeedRange.x + attributes.speed * element.WidthSpeedRange.y;
		rawElement.mRadius += element.WidthEnergyStrengthMultiplier * attributes.energy * attributes.strength;
		rawElement.mRadius += element.WidthEnergySpeedMultiplier * attributes.energy * attributes.speed;
		rawElement.mRadius += element.WidthStrengthSpeedMultiplier * attributes.strength * attributes.speed;
		rawElement.mRadius *= scale * 0.5f;
		
		rawElement.mColour1 = element.Colour1.GetColour(teamColours);
		rawElement.mColour2 = element.Colour2.GetColour(teamColours);
	}
	
	/// <summary>
	/// No scale is applied here; the caller applies ScaleMultiplier to the radius and the sprite
	/// scale to the length afterwards. The extension sums only its base and per-attribute ranges.
	/// </summary>
	private void CalculateElementSizeExtensionColours(SpriteDef.ExtendedLineElement element,
													  Attributes attributes,
													  Color[] teamColours,
													  SpriteInstance.RawElement rawElement)
	{
		rawElement.mRadius  = element.WidthBase;
		rawElement.mRadius += element.WidthEnergyRange.x + attributes.energy * element.WidthEnergyRange.y;
		rawElement.mRadius += element.WidthStrengthRange.x + attributes.strength * element.WidthStrengthRange.y;
		rawElement.mRadius += element.WidthSpeedRange.x + attributes.speed * element.WidthSpeedRange.y;
		rawElement.mRadius += element.WidthEnergyStrengthMultiplier * attributes.energy * attributes.strength;
		rawElement.mRadius += element.WidthEnergySpeedMultiplier * attributes.energy * attributes.speed;
		rawElement.mRadius += element.WidthStrengthSpeedMultiplier * attributes.strength * attributes.speed;
		rawElement.mRadius *= 0.5f;
		
		rawElement.mLength  = element.LengthBase;
		rawElement.mLength += element.LengthEnergyRange.x + attributes.energy * element.LengthEnergyRange.y;
		rawElement.mLength += element.LengthStrengthRange.x + attributes.strength * element.LengthStrengthRange.y;
		rawElement.mLength += element.LengthSpeedRange.x + attributes.speed * element.LengthSpeedRange.y;
		rawElement.mLength += element.LengthEnergyStrengthMultiplier * attributes.energy * attributes.strength;
		rawElement.mLength += element.LengthEnergySpeedMultiplier * attributes.energy * attributes.speed;
		rawElement.mLength += element.LengthStrengthSpeedMultiplier * attributes.strength * attributes.speed;
		
		rawElement.mExtension  = element.ExtensionBase;
		rawElement.mExtension += element.ExtensionEnergyRange.x + attributes.energy * element.ExtensionEnergyRange.y;
		rawElement.mExtension += element.ExtensionStrengthRange.x + attributes.strength * element.ExtensionStrengthRange.y;
		rawElement.mExtension += element.ExtensionSpeedRange.x + attributes.speed * element.ExtensionSpeedRange.y;
		
		rawElement.mColour1 = element.Colour1.GetColour(teamColours);
		rawElement.mColour2 = element.Colour2.GetColour(teamColours);
	}
	
	/// <summary>
	/// Builds the four corners of the element's rotated quad around its hotspot and offset, trimmed
	/// by the layer texture's clip values, and widens the instance clip box to the corners' min and
	/// max. It only grows the box, so callers reset it beforehand.
	/// </summary>
	private void CalculateExtents(SpriteInstance instance,
								  SpriteDef.Layer layer,
								  SpriteInstance.RawElement rawElement,
								  Drawing.DrawTypes drawType)
	{
		Vector2 topRight;
		Vector2 bottomRight;
		Vector2 topLeft;
		Vector2 bottomLeft;
		
		// The texture's clip fractions trim the quad, so texture changes change the bounds.
		ResourceManager.TextureInfo texInfo = App.sResourceManager.GetTextureInfo(layer.Texture);
		
		// Width and height are halved to indicate the half edge size.
		float width, height;
		
		// Middle of texture is 0.5, left is 0, right is 1, top is 0, bottom is 1.
		float textureYRepeat = 1.0f, textureCenterYOffset = 0.5f;
		
		if (drawType == Drawing.DrawTypes.LineStartEnd)
		{
			width = rawElement.mRadius;
			// The drawn height is the offset part of the length plus the rest stretched by the
			// extension. Example: length 10, offset 0.25, extension 2 give 2.5 + 7.5 × 2 = 17.5.
			height = rawElement.mLength * TTMathf.Abs(rawElement.mOffset) +
					 rawElement.mLength * (1.0f - TTMathf.Abs(rawElement.mOffset)) * rawElement.mExtension;
		}
		else
		{
			width = rawElement.mRadius;
			height = rawElement.mLength;
		}
		
		// Calculate LRTB edges.  Note that the height is only affected by top/bottom
		// if we are drawing a line or a quad.  The other cases when rotating base or
		// center use the texture LRTB variables in full.
		float left   = (texInfo.mLeftClip - 0.5f) * -2.0f * width;
		// With full clips (left 0, right 1), both sides equal width, which is the radius, so the
		// quad spans twice the radius across.
		float right  = (texInfo.mRightClip - 0.5f) * 2.0f * width;
		float top;
		float bottom;
		if (drawType == Drawing.DrawTypes.LineStartEnd ||
			drawType == Drawing.DrawTypes.SimpleQuad)
		{
			// Lines and simple quads centre the height on the hotspot: with clips 0 and 1, top and
			// bottom are each half the height.
			top    = (textureCenterYOffset - texInfo.mTopClip) * 2.0f * (height * 0.5f);
			bottom = (texInfo.mBottomClip - (textureCenterYOffset)) * 2.0f * (height * 0.5f);
		}
		else
		{
			// Other draw types extend from the hotspot one way only: with clips 0 and 1, top
			// equals the height and bottom is 0.
			top = (textureYRepeat - texInfo.mTopClip) * height;
			bottom = (texInfo.mBottomClip - textureYRepeat) * height;
		}
		
		// normalY points along the element angle and carries the width terms; normalX is
		// perpendicular and carries the height terms.
		Vector2 normalY = new Vector2(TTMathf.Cos(rawElement.mAngle), TTMathf.Sin(rawElement.mAngle)); 
		Vector2 normalX = new Vector2(-normalY.y, normalY.x);
		
		Vector2 hotspot = rawElement.mHotspot;
		// Relative element hotspots scale by the full width (twice the radius) and the height.
		if (rawElement.mElement.HotspotMode == HotspotModes.Relative)
			hotspot = new Vector2(hotspot.x * width * 2.0f, hotspot.y * height);
		
		if (drawType == Drawing.DrawTypes.LineStartEnd)
		{
			// Lines shift back along their axis by offset times length. A zero or positive offset
			// also flips both axes so the line extends the other way.
			hotspot += normalX * (-rawElement.mLength * rawElement.mOffset);
			
			if (rawElement.mOffset >= 0.0f)
			{
				normalY *= -1.0f;
				normalX *= -1.0f;
			}
		}
		else
		{
			// Other types shift by the raw offset, which the caller has already scaled to a
			// distance.
			hotspot += normalX * rawElement.mOffset;
		}
		
		// Each corner is the hotspot plus or minus the width term along normalY and the height
		// term along normalX.
		topRight = hotspot;
		topRight += normalY * right;
		topRight += normalX * bottom;
		
		bottomRight = hotspot;
		bottomRight += normalY * right;
		bottomRight -= normalX * top;
		
		bottomLeft = hotspot;
		bottomLeft -= normalY * left;
		bottomLeft += normalX * bottom;
		
		topLeft = hotspot;
		topLeft -= normalY * left;
		topLeft -= normalX * top;
		
		// Reusing the edge variables, these become the axis-aligned box of the four rotated
		// corners.
		left = TTMathf.Min(topLeft.x, TTMathf.Min(bottomLeft.x, TTMathf.Min(topRight.x, bottomRight.x)));
		right = TTMathf.Max(topLeft.x, TTMathf.Max(bottomLeft.x, TTMathf.Max(topRight.x, bottomRight.x)));
		top = TTMathf.Min(topLeft.y, TTMathf.Min(bottomLeft.y, TTMathf.Min(topRight.y, bottomRight.y)));
		bottom = TTMathf.Max(topLeft.y, TTMathf.Max(bottomLeft.y, TTMathf.Max(topRight.y, bottomRight.y)));
		
		// Merges into the instance box, so several elements and angles together give the sprite's
		// total extent.
		instance.mClipLeft   = TTMathf.Min(left, instance.mClipLeft);
		instance.mClipRight  = TTMathf.Max(right, instance.mClipRight);
		instance.mClipTop    = TTMathf.Min(top, instance.mClipTop);
		instance.mClipBottom = TTMathf.Max(bottom, instance.mClipBottom);		
	}
}
