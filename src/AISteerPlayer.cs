using ZalsaLix;
using Tuna;

/// <summary>
/// AISteering behaviour class that steers a vehicle towards its player within its control radius
/// </summary>
public class AISteerPlayer : AISteering
{
    /// <summary>
    /// Vector2 pitch for control target when in targeting mode
    /// </summary>
    public Vector2 mControlTarget;

    /// <summary>
    /// Flagging whether or not the control target is enabled
    /// </summary>
    public bool mControlTargetEnabled;

    /// <summary>
    /// Distance near which the control radius begins
    /// </summary>
    public float NearControlDistance
    {
        get;
        set;
    }

    /// <summary>
    /// Distance far from which the control radius ends and weight is 1.0f
    /// </summary>
    public float FarControlDistance
    {
        get;
        set;
    }

    public AISteerPlayer()
    {
        NearControlDistance = 0.5f;
        FarControlDistance = 10.0f;
    }

    /// <summary>
    /// Margin passed to distance field avoidance when steering by player control.
    /// </summary>
    public static int DistanceFieldAvoidanceMargin = 120;

    /// <summary>
    /// Calculate steering influences due to the player or mouse target
    /// </summary>
    /// <param name="vehicle"></param>
    /// <returns>Direction code</returns>
    public override Vector2 CalculateForce(Vehicle vehicle)
    {
        Vector2 returnValue = ZalsaLix.Vector2.zero;
        Vector2 pos = vehicle.mPosition;
        if (CalculateDistanceFieldAvoidance(vehicle, ref returnValue, DistanceFieldAvoidanceMargin))
        {
            // Avoiding a wall cancels the player's chosen target, so it must be set again.
            mControlTargetEnabled = false;
            return returnValue;
        }

        // Control
        if (mControlTargetEnabled)
        {
            Vector2 offsetToTarget = mControlTarget - pos;
            float distanceSqr = offsetToTarget.sqrMagnitude;
            // Inside NearControlDistance there is no pull, which stops the vehicle jittering
            // around the point it has reached.
            if (distanceSqr > NearControlDistance * NearControlDistance)
            {
                returnValue += offsetToTarget.normalized;
                float distance = TTUtils.FastSqr128P4Capped(distanceSqr);
                // The pull ramps from 0 at the near distance to 1 at the far distance. With the
                // defaults, at distance 5.25 the input is 4.75 / 9.5 = 0.5. Equal near and far
                // distances would divide by zero.
                float multiplier = TTMathf.Min((distance - NearControlDistance) / (FarControlDistance - NearControlDistance), 1.0f);
                AISteering.FallOffFunction(AIFallOffs.OutQuad, ref multiplier);
                returnValue *= multiplier;
            }
        }

        return returnValue;
    }
}
