/*
 * Scores one steering behaviour against one target. NewSource caches the steering vehicle's
 * position, pitch and facing vector in static fields. NewTarget or NewTargetOffset then caches the
 * vector to a target and marks distance, forwardness and angle as not yet computed. Each
 * configured instance's CalculateContribution reads that shared state and adds a fall-off-scaled
 * direction to the caller's steering sum. Calls must follow that order because the statics are
 * shared by every instance, which lets several behaviours reuse one square root and one dot
 * product per target.
 */
using Tuna;
using ZalsaLix;

public class AISteerCalcVehicle
{
    /// <summary>
    /// Sentinel for sForwardness meaning not yet computed; -2 lies outside the clamped dot-product
    /// range -1..1, so no real forwardness can equal it.
    /// </summary>
    const float DoForwardnessCalculation = -2.0f; // OutOfRange

    float mNearBoundary;
    float mNearBoundarySquared; // squared
    float mFarBoundary;
    float mFarBoundarySquared;
    /// <summary>
    /// Span between the boundaries, used to normalise distances beyond the near boundary to 0..1.
    /// </summary>
    float mBoundarySize;

    /// <summary>
    /// A zero field of view means no cone test at all; the FieldOfView setter stores a full circle
    /// as zero.
    /// </summary>
    public bool				UsesFOV { get { return (mFieldOfView != 0); } }
    public bool				Enabled { get; set; }
    public float			Weight { get; set; }
    public AIFallOffs		FallOff { get; set; }
    public AIFallOffs		NearFallOff { get; set; }
    public bool				FarBoundaryClip { get; set; }
    public float            mFieldOfView;
    /// <summary>
    /// Cached cosine of half the field of view, compared directly with the dot product so the cone
    /// test itself needs no Acos.
    /// </summary>
    float                   mCosHalfFieldOfView;
    float mHalfFieldOfView;
    public AIFallOffs		FOVFallOff { get; set; }
    public bool				FOVIgnoreIfNear { get; set; }
    public AIFallOffs		AlignmentFallOff { get; set; }
    public float NearBoundary
    {
        get { return mNearBoundary; }
        set
        {
            // Both boundaries are capped at 128, and the square is cached so CalculateContribution
            // can compare squared distances without a square root.
            value = TTMathf.Min(128, value);
            mNearBoundary = value;
            mNearBoundarySquared = value * value;
            // Each setter recomputes the span from both current values, so it is correct once both
            // boundaries are set, in either order.
            mBoundarySize = mFarBoundary - mNearBoundary;
        }
    }
    public float FarBoundary
    {
        get { return mFarBoundary; }
        set
        {
            value = TTMathf.Min(128, value);
            mFarBoundary = value;
            mFarBoundarySquared = value * value;
            mBoundarySize = mFarBoundary - mNearBoundary;
        }
    }

    public float FieldOfView { 
        get { return mFieldOfView / TTMathf.Deg2Rad; }
        set { 
            // Takes degrees and stores radians; a value that converts exactly to Pi2 is stored as
            // 0, which turns UsesFOV off, while the getter converts back to degrees.
            value *= TTMathf.Deg2Rad;
            mFieldOfView = (value == TTMathf.Pi2) ? 0 : value;
            mHalfFieldOfView = mFieldOfView * 0.5f;
            mCosHalfFieldOfView = TTMathf.Cos(mHalfFieldOfView);
        }
    }

    public AISteerCalcVehicle(float weight, 
                                float near, 
                                float far, 
                                AIFallOffs fallOff, 
                                AIFallOffs nearFallOff,
                                bool farBoundaryClip,
                                float fov = 0, 
                                AIFallOffs fovFallOff = AIFallOffs.One, 
                                AIFallOffs alignmentFallOff = AIFallOffs.One)
    {
        Weight              = weight;
        NearBoundary        = near;
        FarBoundary         = far;
        FieldOfView         = fov;
        FallOff             = fallOff;
        NearFallOff         = nearFallOff;
        FarBoundaryClip     = farBoundaryClip;
        FOVFallOff          = fovFallOff;
        AlignmentFallOff    = alignmentFallOff;
    }

//=============================================================================
// Calculation
//=============================================================================
    static Entity   sOtherEntity;
    /// <summary>
    /// Per-source and per-target state shared by all instances; sDistance and sForwardnessAngle use
    /// -1, and sForwardness uses DoForwardnessCalculation, to mean not yet computed.
    /// </summary>
    static Vector2  sPosition;
    static Vector2  sDeltaVector;
    static Vector2  sDeltaUnitVector;
    static float    sDistanceSquared;
    static float    sPitch;
    static Vector2  sVisualPitchVector;
    static float    sForwardness;
    static float    sForwardnessAngle;
    static float    sDistance;

    public static void Reset()
    {
        // Only the target is cleared; cached source and delta values stay until the next NewSource
        // or NewTarget.
        sOtherEntity    = null;
    }

    public static void NewSource(Vehicle vehicle)
    {
        sPosition = vehicle.mPosition;
        sPitch = vehicle.Pitch;
        // Facing vector (sin p, -cos p) from the visible pitch, so pitch 0 faces (0, -1); the cone
        // test uses this, while alignment uses Pitch.
        sVisualPitchVector = new Vector2(TTMathf.Sin(vehicle.VisiblePitch), -TTMathf.Cos(vehicle.VisiblePitch));
    }

    public static void NewTarget(Entity other)
    {
        sOtherEntity    = other;
        sDeltaVector = other.mPosition - sPosition;
        sDistanceSquared = sDeltaVector.sqrMagnitude;
        sDistance = -1;
        sForwardness = DoForwardnessCalculation;
        sForwardnessAngle = -1;
    }

    public static void NewTargetOffset(Entity other, Vector2 offset)
    {
        sOtherEntity = other;
        // Aims at a point offset from the target, but the line-of-sight test still uses the
        // target's own position.
        sDeltaVector = (other.mPosition + offset) - sPosition;
        sDistanceSquared = sDeltaVector.sqrMagnitude;
        sDistance = -1;
        sForwardness = DoForwardnessCalculation;
        sForwardnessAngle = -1;
    }

    public void CalculateContribution(ref Vector2 steering, ref int counter, bool doAlignment = false, bool lineOfSight = false)
    {
        // Distance here was computed from position difference
        float value;
        AIFallOffs curFallOff = FallOff;
        bool ignoreInNearRange = false;

        // outside far boundary?
        if (sDistanceSquared < mFarBoundarySquared)
        {
            // The square root and unit vector are computed once per target, by whichever instance
            // gets here first.
            if (sDistance < 0)
            {
                sDistance = sDistanceSquared.FastSqr128P4Capped();
				sDeltaUnitVector = sDeltaVector / sDistance;
            }

            // inside, or at, outside near boundary?
            if (sDistanceSquared > mNearBoundarySquared)
            {
                // Maps near..far onto 0..1; with near 10, far 30 and distance 20 the value is 0.5.
                value = (sDistance - mNearBoundary) / mBoundarySize;
            }
            else
            {
                // Inside the near boundary a Zero near fall-off drops the target without counting
                // it.
                if (NearFallOff == AIFallOffs.Zero)
                    return;

                ignoreInNearRange = FOVIgnoreIfNear;
                // This reduces to distance / near, so distance 5 with near 10 gives 0.5.
                value = 1.0f - ((mNearBoundary - sDistance) / mNearBoundary);
                curFallOff = NearFallOff;
            }
        }
        else
        {
            // Beyond the far boundary the target is either dropped or given full value 1 before
            // the normal fall-off.
            if (FarBoundaryClip == true)
                return;

            if (sDistance < 0)
            {
                sDistance = sDistanceSquared.FastSqr128P4Capped();
                sDeltaUnitVector = sDeltaVector / sDistance;
            }

            value = 1.0f;
        }

        // apply fall off function to distance
        AISteering.FallOffFunction(curFallOff, ref value);
        // A zero result drops the target before the cone and sight tests.
        if (value == 0)
            return;

        // use forwardness to check Field Of View
        if (UsesFOV == true && ignoreInNearRange == false)
        {
            if (sForwardness == DoForwardnessCalculation)
            {
                // Cosine between facing and target direction; a target at the same spot counts as
                // straight ahead (1).
                sForwardness = sDistance > 0.00001f ? TTMathf.Clamp(Vector2.Dot(sVisualPitchVector, sDeltaUnitVector), -1.0f, 1.0f) : 1.0f;
            }

            // With a 120 degree field the limit is cos 60° = 0.5; anything lower is outside the
            // cone.
            if (sForwardness < mCosHalfFieldOfView)
                return;

            // apply FOV fall off function
            float fovValue;
            // With the One fall-off the factor is 1 whatever the angle, so the Acos is skipped.
            if (FOVFallOff != AIFallOffs.One)
            {
                if (sForwardnessAngle < 0)
                {
                    sForwardnessAngle = TTMathf.Acos(sForwardness);
                }

                // Reduces to angle / half field: 30° off-axis in a 120° field gives 0.5, reaching
                // 1 at the cone edge.
                fovValue = 1.0f - ((mHalfFieldOfView - sForwardnessAngle) / mHalfFieldOfView);
            }
            else
            {
                fovValue = 1.0f;
            }
            AISteering.FallOffFunction(FOVFallOff, ref fovValue);
            value *= fovValue;
            if (value == 0)
                return;
        }

        // line of sight check
        if (lineOfSight == true && DistanceField.LineOfSight(sPosition, sOtherEntity.mPosition) == false)
        {
            return;
        }

        // The target's direction is scaled by value, so a negative fall-off steers away from it.
        if (doAlignment == false)
        {
            // make force prop. proportional to falloff value
            // BY UNIT VECTOR:
            //   scale long delta vector (thus force) by falloff 
            // 		to get needed effect when using unit delta vector
            if (sDistance > 0.00001f)
            {
                steering += sDeltaUnitVector * value;
            }
            else // steer up
            {
                steering += Vector2.up * value;    // can't steer here; pick 'up'
            }
        }
        else
        {
            // Align with the angle using falloff
            float value2;
            // Steers along the target's own heading, scaled by the pitch difference divided by Pi
            // after AlignmentFallOff.
            float diffPitch = TTMathf.AngularDifference(sPitch, sOtherEntity.Pitch);
            value2 = TTMathf.Abs(diffPitch) / TTMathf.Pi;
            AISteering.FallOffFunction(AlignmentFallOff, ref value2);

            value *= value2;

            Vector2 unitVec = new Vector2(TTMathf.Sin(sOtherEntity.Pitch), -TTMathf.Cos(sOtherEntity.Pitch));
            steering += unitVec * value;
        }

        // Reached only when a contribution was added; every early return leaves counter unchanged.
        counter++;
    }
} // end of class AISteerCalcVehicle
