/*
 * Holds a grass type's scripted configuration, with ActivationRange and FlowFieldAngleDelta
 * storing converted values in their public fields.
 */
using System;
using ZalsaLix;
using Tuna;

public class GrassDef
{
    public string mType;
    public string mParentName;

    public SpriteDef mSpriteDef;

    public float mFlowFieldAngleDelta;
    public float mActivationRangeSq;

    public GrassDef(string type, string parentName)
    {
        mType       = type;
        mParentName = parentName;
    }

    public enum Modes
    {
        Single,
        Double,
        Triple,
        Quad
    }

    public Modes Mode { get; set; }
    public Vector2 AngleRange { get; set; }
    public bool GrowsInScenery { get; set; }
    public bool GrowsNearFlora { get; set; }
    public float PlantedArea { get; set; }
    public float Dormant { get; set; }

    public float GrowthTime { get; set; }
    /// <summary>
    /// Write-only: only the square is kept, for comparison against squared distances.
    /// </summary>
    public float ActivationRange { set { mActivationRangeSq = value * value; } }

    public Vector2 ScaleRange { get; set; }

    public float Width { get; set; }
    public float Length { get; set; }

    public ResourceManager.Textures Texture { get; set; }
    public string Sprite { get; set; }

    public ColourDef ColourTop { get; set; }
    public ColourDef ColourBase { get; set; }

    /// <summary>
    /// Exposed in degrees but stored in radians: setting 90 stores about 1.5708, and reading
    /// converts back.
    /// </summary>
    public float FlowFieldAngleDelta
    {
        get { return mFlowFieldAngleDelta * 57.29578f; }
        set { mFlowFieldAngleDelta = value * 0.017453292f; }
    }
    public float FlowFieldPositionInputScale { get; set; }
    public float FlowFieldTimeInputScale { get; set; }

    public GrassDef CloneConfiguration()
    {
        // Shallow copy: strings, mSpriteDef and the ColourDef properties refer to the same objects
        // in both copies.
        GrassDef copy = (GrassDef)MemberwiseClone();
        
        return (copy);
    }
}
