/*
 * Sums the steering forces a vehicle feels from non-group targets: the player ship (attraction and
 * avoidance), artifacts of another team that attract or repel the vehicle's type, and the
 * vehicle's own Target. Each term selects its target with the static NewTarget, computes into a
 * fresh vector with its AISteerCalcVehicle, and is added times that calculator's weight, with no
 * averaging. Every contribution also updates the caller's targetsCounted through the shared ref.
 * RenderDebug shows only the player calculator's range.
 */
using ZalsaLix;
using Tuna;

/// <summary>
/// AISteering behaviour class that steers a vehicle to or from its targets within its fields of view
/// </summary>
public class AISteerTarget : AISteering
{
    public AISteerTarget()
    {
        SteerPlayer = new AISteerCalcVehicle(1.0f, 000.0f, 50.0f, AIFallOffs.InLinear, AIFallOffs.Zero, true, 000.0f, AIFallOffs.One, AIFallOffs.One);
        // Avoidance is built with AIFallOffs.InInverse and 12 as its third argument, where the
        // player, attract and repel calculators use InLinear and 50.
        SteerPlayerAvoid = new AISteerCalcVehicle(1.0f, 000.0f, 12.0f, AIFallOffs.InInverse, AIFallOffs.Zero, true, 000.0f, AIFallOffs.One, AIFallOffs.One);
        SteerAttract = new AISteerCalcVehicle(1.0f, 000.0f, 50.0f, AIFallOffs.InLinear, AIFallOffs.Zero, true, 000.0f, AIFallOffs.One, AIFallOffs.One);
        SteerRepel = new AISteerCalcVehicle(1.0f, 000.0f, 50.0f, AIFallOffs.InLinear, AIFallOffs.Zero, true, 000.0f, AIFallOffs.One, AIFallOffs.One);
        SteerEntity = new AISteerCalcVehicle(1.0f, 000.0f, 9999.0f, AIFallOffs.One, AIFallOffs.Zero, false, 000.0f, AIFallOffs.One, AIFallOffs.One);
    }

    public AISteerCalcVehicle SteerPlayer
    {
        get;
        set;
    }

    public AISteerCalcVehicle SteerPlayerAvoid
    {
        get;
        set;
    }

    public AISteerCalcVehicle SteerAttract
    {
        get;
        set;
    }

    public AISteerCalcVehicle SteerRepel
    {
        get;
        set;
    }

    public AISteerCalcVehicle SteerEntity
    {
        get;
        set;
    }

    /// <summary>
    /// Renders the AI's debug vitals for a frame
    /// </summary>
    /// <param name="vehicle">Parent Vehicle (e.g. front-end player during load)</param>
    public override void RenderDebug(Vehicle vehicle)
    {
        // Load the debug layer to which to draw them
        App.sDrawing.SetLayer(Drawing.Layers.ForegroundDebugFg);

        // Initialise Colours
        ZalsaLix.Color colourP = ZalsaLix.Color.yellow;
        colourP.a = 0.30f;

        // Debug print motzo lines through their boundaries
        if (SteerPlayer.Enabled && !SteerPlayer.UsesFOV)
        {
            // Without a field of view, one line is drawn straight ahead along the visible pitch,
            // from the near to the far boundary.
            App.sDrawing.DebugLine(vehicle.mPosition + new Vector2(TTMathf.Sin(vehicle.VisiblePitch), -TTMathf.Cos(vehicle.VisiblePitch)) * SteerPlayer.NearBoundary, vehicle.mPosition + new Vector2(TTMathf.Sin(vehicle.VisiblePitch), -TTMathf.Cos(vehicle.VisiblePitch)) * SteerPlayer.FarBoundary, colourP, Drawing.CoordSystems.Game);
        }

        // Debug draw FOV cone edges
        if (SteerPlayer.Enabled && SteerPlayer.UsesFOV)
        {
            // Cone edges sit half the field of view either side of the visible pitch.
            float pitch = vehicle.VisiblePitch - SteerPlayer.mFieldOfView / 2.0f;
            App.sDrawing.DebugLine(vehicle.mPosition + new Vector2(TTMathf.Sin(pitch), -TTMathf.Cos(pitch)) * SteerPlayer.NearBoundary, vehicle.mPosition + new Vector2(TTMathf.Sin(pitch), -TTMathf.Cos(pitch)) * SteerPlayer.FarBoundary, colourP, Drawing.CoordSystems.Game);
            pitch += SteerPlayer.mFieldOfView;
            App.sDrawing.DebugLine(vehicle.mPosition + new Vector2(TTMathf.Sin(pitch), -TTMathf.Cos(pitch)) * SteerPlayer.NearBoundary, vehicle.mPosition + new Vector2(TTMathf.Sin(pitch), -TTMathf.Cos(pitch)) * SteerPlayer.FarBoundary, colourP, Drawing.CoordSystems.Game);
        }
    }

    /// <summary>
    /// AISteerGroup.CalculateForce calls this method. targetsCounted is never reset here, so counts
    /// add to whatever value the caller passed in.
    /// </summary>
    public virtual Vector2 CalculateTargetForce(Vehicle vehicle, ref int targetsCounted)
    {
        Vector2 returnValue = ZalsaLix.Vector2.zero;

        // Attraction needs the player to be targetable, while avoidance needs only that it is
        // alive, so a living but untargetable player is still avoided.
        if (SteerPlayer.Enabled && App.sGame.mPlayerShip.IsTargetable)
        {
            AISteerCalcVehicle.NewTarget(App.sGame.mPlayerShip);
            Vector2 force = ZalsaLix.Vector2.zero;
            SteerPlayer.CalculateContribution(ref force, ref targetsCounted, false, vehicle.LineOfSight);
            returnValue += force * SteerPlayer.Weight;
        }

        if (SteerPlayerAvoid.Enabled && App.sGame.mPlayerShip.IsAlive)
        {
            AISteerCalcVehicle.NewTarget(App.sGame.mPlayerShip);
            Vector2 force = ZalsaLix.Vector2.zero;
            SteerPlayerAvoid.CalculateContribution(ref force, ref targetsCounted, false, vehicle.LineOfSight);
            returnValue += force * SteerPlayerAvoid.Weight;
        }

        // Only artifacts that affect this vehicle's type and belong to another team are used. Any
        // affect other than Attract or Repel skips to the next artifact, because continue inside
        // the switch applies to the foreach.
        foreach (Artifact artifact in App.sArtifactManager.mAffectBehaviour)
        {
            if (artifact.Affects(vehicle.mTypeID) && artifact.mMob.Team != vehicle.Team)
            {
                AISteerCalcVehicle steerArtifact;
                switch (artifact.BehaviourAffect)
                {
                    case Artifact.BehaviourAffects.Attract:
                        steerArtifact = SteerAttract;
                        break;
                    case Artifact.BehaviourAffects.Repel:
                        steerArtifact = SteerRepel;
                        break;
                    default:
                        continue;
                }

                AISteerCalcVehicle.NewTarget(artifact.mMob);
                Vector2 force = ZalsaLix.Vector2.zero;
                steerArtifact.CalculateContribution(ref force, ref targetsCounted, false, vehicle.LineOfSight);
                returnValue += force * steerArtifact.Weight;
            }
        }

        if (SteerEntity.Enabled && vehicle.Target != null)
        {
            AISteerCalcVehicle.NewTarget(vehicle.Target);
            Vector2 force = ZalsaLix.Vector2.zero;
            // Passes false where the player and artifact terms pass vehicle.LineOfSight.
            SteerEntity.CalculateContribution(ref force, ref targetsCounted, false, false);
            returnValue += force * SteerEntity.Weight;
        }

        return returnValue;
    }
}
