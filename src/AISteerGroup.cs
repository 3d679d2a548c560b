/*
 * Computes a vehicle's steering force from its group: separation, cohesion and alignment against
 * nearby group members, plus the vehicle's own target steering, an optional noise-driven flow
 * field and an optional pull back toward its parent colony. CalculateForce adds these into one
 * vector, except that when distance-field avoidance reports true, it returns only the avoidance
 * result. CalculateForceFrequent returns avoidance alone. The static NewSource and NewTarget calls
 * set up the vehicle pair that each following CalculateContribution works on, so NewSource runs
 * first and NewTarget precedes each member's contributions. EntitiesProcessMax is static, shared
 * by every instance and loaded from script by InitialiseLevel.
 */
using System.Collections.Generic;
using ZalsaLix;
using SimplexNoise;
using Tuna;

/// <summary>
/// AISteering behaviour class that steers a vehicle amongst its AIGroup
/// </summary>
public class AISteerGroup : AISteering
{
    public enum FlowFieldRules
    { 
        Disabled, // Flow Field is never active
        Always, // Flow Field dominates
        NoTargets, // Flow field is activated in the absence of interesting targets
        Lonely, // Flow Field is activated in the absence of any targets
        IfSolo, // Flow Field is activated when steering influences are zero
    }

    /// <summary>
    /// Sets defaults: the flow field starts disabled and colony return off, so neither adds to
    /// CalculateForce until configured. It also writes the static EntitiesProcessMax back to 10,
    /// replacing any value InitialiseLevel loaded if an instance is built afterwards.
    /// </summary>
    public AISteerGroup()
    {
        SteerSeparation = new AISteerCalcVehicle(1.0f, 00.0f, 06.0f, AIFallOffs.InInverse, AIFallOffs.Zero, true, 000.0f, AIFallOffs.One, AIFallOffs.One);
        SteerCohesion = new AISteerCalcVehicle(1.0f, 00.0f, 30.0f, AIFallOffs.One, AIFallOffs.Zero, true, 000.0f, AIFallOffs.One, AIFallOffs.One);
        SteerAlignment = new AISteerCalcVehicle(1.0f, 30.0f, 60.0f, AIFallOffs.One, AIFallOffs.Zero, true, 000.0f, AIFallOffs.One, AIFallOffs.One);
        FlowFieldRule = FlowFieldRules.Disabled;
        FlowFieldWeight = 0.1f;
        FlowFieldPositionInputScale = 0.04f;
        FlowFieldTimeInputScale = 0.1f;
        // Given in degrees; the setter stores 60 as about 1.047 radians.
        FlowFieldDirectionChange = 60.0f;
        ColonyEnabled = false;
        ColonyWeight = 1.0f;
        ColonyRange = 16.0f;
        ColonyFallOff = AIFallOffs.OutQuad;
        EntitiesProcessMax = 10;
    }

    public static void InitialiseLevel()
    {
        // Reads the shared per-entity processing cap from the script setting; because the property
        // is static, this one value limits every AISteerGroup instance.
        TTSetting setting = TTScript.Get("AISteering.AISteerGroup");

        EntitiesProcessMax = setting.Get("EntitiesProcessMax").Integer;
    }

    public static int EntitiesProcessMax { get; set; }

    public AISteerCalcVehicle SteerSeparation { get; set; }

    public AISteerCalcVehicle SteerCohesion { get; set; }

    public AISteerCalcVehicle SteerAlignment { get; set; }

    /// <summary>
    /// Margin passed to CalculateDistanceFieldAvoidance by both force methods; being public static,
    /// changing it affects every instance.
    /// </summary>
    public static int DistanceFieldAvoidanceMargin = 109;

    public FlowFieldRules FlowFieldRule
    {
        get;
        set;
    }

    /// <summary>    
    /// 0 <= weight <= 1
    /// </summary>
    public float FlowFieldWeight
    {
        get;
        set;
    }

    public float FlowFieldPositionInputScale
    {
        get;
        set;
    }

    public float FlowFieldTimeInputScale
    {
        get;
        set;
    }

    private float mFlowFieldDirectionChange;
    public float FlowFieldDirectionChange
    {
        get
        {
            return mFlowFieldDirectionChange;
        }
        set //Degrees
        {
            // Multiplying by pi/180 stores radians, so the getter returns radians rather than the
            // degrees that were set: 60 reads back as about 1.047. CalculateForce scales this by a
            // noise value to get the flow-field pitch change.
            mFlowFieldDirectionChange = value * 0.017453292f;
        }
    }

    /// <summary>
    /// Colony Follow
    /// </summary>
    public bool ColonyEnabled
    {
        get;
        set;
    }

    /// <summary>    
    /// 0 <= weight <= 1
    /// </summary>
    public float ColonyWeight
    {
        get;
        set;
    }

    public float ColonyRange
    {
        get;
        set;
    }

    public AIFallOffs ColonyFallOff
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
        ZalsaLix.Color colourC = ZalsaLix.Color.green;
        ZalsaLix.Color colourA = ZalsaLix.Color.blue;
        ZalsaLix.Color colourS = ZalsaLix.Color.red;
        colourC.a = 0.30f;
        colourA.a = 0.30f;
        colourS.a = 0.30f;

        // Debug print motzo lines through their boundaries
        for (float leftRight = 1.0f; leftRight < 4.0f; leftRight += 2.0f)
        {
            // leftRight takes 1 and then 3, adding pi/2 and 3pi/2 to the visible pitch. Each
            // non-FOV calculator therefore gets one line out to each side of the vehicle, from its
            // near to its far boundary along (sin, -cos) of that angle.
            float pitch = vehicle.VisiblePitch + leftRight * 3.1415927f / 2.0f;
            if (SteerCohesion.Enabled && !SteerCohesion.UsesFOV)
            {
                App.sDrawing.DebugLine(vehicle.mPosition + new Vector2(TTMathf.Sin(pitch), -TTMathf.Cos(pitch)) * SteerCohesion.NearBoundary, vehicle.mPosition + new Vector2(TTMathf.Sin(pitch), -TTMathf.Cos(pitch)) * SteerCohesion.FarBoundary, colourC, Drawing.CoordSystems.Game);
            }
            if (SteerAlignment.Enabled && !SteerAlignment.UsesFOV)
            {
                App.sDrawing.DebugLine(vehicle.mPosition + new Vector2(TTMathf.Sin(pitch), -TTMathf.Cos(pitch)) * SteerAlignment.NearBoundary, vehicle.mPosition + new Vector2(TTMathf.Sin(pitch), -TTMathf.Cos(pitch)) * SteerAlignment.FarBoundary, colourA, Drawing.CoordSystems.Game);
            }
            if (SteerSeparation.Enabled && !SteerSeparation.UsesFOV)
            {
                App.sDrawing.DebugLine(vehicle.mPosition + new Vector2(TTMathf.Sin(pitch), -TTMathf.Cos(pitch)) * SteerSeparation.NearBoundary, vehicle.mPosition + new Vector2(TTMathf.Sin(pitch), -TTMathf.Cos(pitch)) * SteerSeparation.FarBoundary, colourS, Drawing.CoordSystems.Game);
            }
        }

        // Debug draw FOV cone edges
        if (SteerCohesion.Enabled && SteerCohesion.UsesFOV)
        {
            // The two cone edges sit half the field of view either side of the visible pitch; the
            // second edge adds the full field of view to the first.
            float pitch = vehicle.VisiblePitch - SteerCohesion.mFieldOfView / 2.0f;
            App.sDrawing.DebugLine(vehicle.mPosition + new Vector2(TTMathf.Sin(pitch), -TTMathf.Cos(pitch)) * SteerCohesion.NearBoundary, vehicle.mPosition + new Vector2(TTMathf.Sin(pitch), -TTMathf.Cos(pitch)) * SteerCohesion.FarBoundary, colourC, Drawing.CoordSystems.Game);
            pitch += SteerCohesion.mFieldOfView;
            App.sDrawing.DebugLine(vehicle.mPosition + new Vector2(TTMathf.Sin(pitch), -TTMathf.Cos(pitch)) * SteerCohesion.NearBoundary, vehicle.mPosition + new Vector2(TTMathf.Sin(pitch), -TTMathf.Cos(pitch)) * SteerCohesion.FarBoundary, colourC, Drawing.CoordSystems.Game);
        }
        if (SteerAlignment.Enabled && SteerAlignment.UsesFOV)
        {
            float pitch = vehicle.VisiblePitch - SteerAlignment.mFieldOfView / 2.0f;
            App.sDrawing.DebugLine(vehicle.mPosition + new Vector2(TTMathf.Sin(pitch), -TTMathf.Cos(pitch)) * SteerAlignment.NearBoundary, vehicle.mPosition + new Vector2(TTMathf.Sin(pitch), -TTMathf.Cos(pitch)) * SteerAlignment.FarBoundary, colourA, Drawing.CoordSystems.Game);
            pitch += SteerAlignment.mFieldOfView;
            App.sDrawing.DebugLine(vehicle.mPosition + new Vector2(TTMathf.Sin(pitch), -TTMathf.Cos(pitch)) * SteerAlignment.NearBoundary, vehicle.mPosition + new Vector2(TTMathf.Sin(pitch), -TTMathf.Cos(pitch)) * SteerAlignment.FarBoundary, colourA, Drawing.CoordSystems.Game);
        }
        if (SteerSeparation.Enabled && SteerSeparation.UsesFOV)
        {
            float pitch = vehicle.VisiblePitch - SteerSeparation.mFieldOfView / 2.0f;
            App.sDrawing.DebugLine(vehicle.mPosition + new Vector2(TTMathf.Sin(pitch), -TTMathf.Cos(pitch)) * SteerSeparation.NearBoundary, vehicle.mPosition + new Vector2(TTMathf.Sin(pitch), -TTMathf.Cos(pitch)) * SteerSeparation.FarBoundary, colourS, Drawing.CoordSystems.Game);
            pitch += SteerSeparation.mFieldOfView;
            App.sDrawing.DebugLine(vehicle.mPosition + new Vector2(TTMathf.Sin(pitch), -TTMathf.Cos(pitch)) * SteerSeparation.NearBoundary, vehicle.mPosition + new Vector2(TTMathf.Sin(pitch), -TTMathf.Cos(pitch)) * SteerSeparation.FarBoundary, colourS, Drawing.CoordSystems.Game);
        }

        // Target steering draws its own debug lines, so a vehicle with target steering shows both
        // sets.
        if (vehicle.mTargetSteering != null)
        {
            vehicle.mTargetSteering.RenderDebug(vehicle);
        }
    }

    /// <summary>
    /// Calculate steering influences due to other agents in the AIGroup
    /// </summary>
    /// <param name="vehicle"></param>
    /// <returns>Direction code</returns>
    public override Vector2 CalculateForce(Vehicle vehicle)
    {
        Vector2 returnValue = ZalsaLix.Vector2.zero;

        // When avoidance reports true, its force is returned alone, skipping the group, target,
        // flow-field and colony terms.
        if (CalculateDistanceFieldAvoidance(vehicle, ref returnValue, DistanceFieldAvoidanceMargin))
        {
            return returnValue;
        }

        // Sets this vehicle as the source for every following NewTarget and CalculateContribution
        // call.
        AISteerCalcVehicle.NewSource(vehicle);
        AIGroup group = vehicle.mAIGroup;
        Vector2 pos = vehicle.mPosition;
        int friendsCounted = 0;

        // Group forces are skipped while the scenery collision timer is positive or the vehicle
        // has no group. friendsCounted then stays 0, which can switch on the Lonely flow-field
        // rule.
        if (vehicle.mSceneryCollisionTimer <= 0.0f && group != null)
        {
            // Index 0 holds separation, 1 cohesion and 2 alignment; each pairs a summed vector
            // with the number of contributions to it.
            Vector2[] steeringInfluence = new Vector2[3];
            int[] steeringCounter = new int[3];

            List<Entity> entities = group.mEntities;
            int e = 0;
            int entitiesCount = entities.Count;
            int entitiesToCheck = TTMathf.Min(entitiesCount, EntitiesProcessMax);

            // Choose which ones to check based on location
            bool dynamicCheck = false;
            // With more members than the cap, only a window of EntitiesProcessMax entries around
            // this vehicle is checked. The search below requires the vehicle to be in its group's
            // list. Example: with a cap of 10 and the vehicle at index 20, the start is 15 and
            // indices 15 to 25 are read, with self not counted.
            if (entitiesCount > EntitiesProcessMax)
            {
                dynamicCheck = true;

                // Find where we are on the list
                while (entities[e] != vehicle)
                {
                    ++e;
                }

                // Check the ones before and after us
                e -= EntitiesProcessMax / 2;
                // A negative start is moved forward by EntitiesProcessMax: with a cap of 10 and
                // the vehicle at index 2, the start becomes 7.
                if (e < 0)
                {
                    e += EntitiesProcessMax;
                }
            }

            for (int i = entitiesToCheck; i > 0;  --i)
            {
                Entity otherAI = entities[e++];

                // Wraps the read index to the front so the window can run past the end of the
                // list.
                if (e == entitiesCount)
                {
                    e = 0;
                }

                // In a windowed check self takes no slot, so i is given back and the window still
                // holds EntitiesProcessMax others; in a full check self is just skipped.
                if (otherAI == vehicle)
                {
                    // Allow for self to be inside the checking group on dynamic checks
                    if (dynamicCheck)
                    {
                        ++i;
                    }
                    continue;
                }

                // Check the line of sight
                if (!DistanceField.LineOfSight(pos, otherAI.mPosition))
                {
                    continue;
                }

                AISteerCalcVehicle.NewTarget(otherAI);
                if (SteerSeparation.Enabled)
                {
                    SteerSeparation.CalculateContribution(ref steeringInfluence[0], ref steeringCounter[0], false, false);
                }
                if (SteerCohesion.Enabled)
                {
                    SteerCohesion.CalculateContribution(ref steeringInfluence[1], ref steeringCounter[1], false, false);
                }
                if (SteerAlignment.Enabled)
                {
                    // Alignment is the only rule called with true as the third argument.
                    SteerAlignment.CalculateContribution(ref steeringInfluence[2], ref steeringCounter[2], true, false);
                }
            }

            // Each rule's sum is averaged over its contribution count and weighted, and
            // separation's weight is negated so it pushes away. Example: two separation
            // contributions summing to (2,0) with weight 1 add (-1,0).
            if (steeringCounter[0] > 0)
            {
                returnValue += steeringInfluence[0] / (float)(steeringCounter[0]) * -SteerSeparation.Weight;
            }
            if (steeringCounter[1] > 0)
            {
                returnValue += steeringInfluence[1] / (float)(steeringCounter[1]) * SteerCohesion.Weight;
            }
            if (steeringCounter[2] > 0)
            {
                returnValue += steeringInfluence[2] / (float)(steeringCounter[2]) * SteerAlignment.Weight;
            }

            // A member counted by all three rules adds 3 here.
            friendsCounted = steeringCounter[0] + steeringCounter[1] + steeringCounter[2];
        }
        int targetsCounted = 0;

        if (vehicle.mTargetSteering != null)
        {
            // targetsCounted is filled by the target steering and drives the NoTargets and Lonely
            // rules below.
            returnValue += vehicle.mTargetSteering.CalculateTargetForce(vehicle, ref targetsCounted);
        }

        // Flow Field
        bool flowFieldActive = false;
        switch (FlowFieldRule)
        {
            case FlowFieldRules.Always:
                flowFieldActive = true;
                break;
            case FlowFieldRules.NoTargets:
                if (targetsCounted == 0)
                {
                    flowFieldActive = true;
                }
                break;
            case FlowFieldRules.Lonely:
                if (friendsCounted == 0 && targetsCounted == 0)
                {
                    flowFieldActive = true;
                }
                break;
            // IfSolo tests the sum so far, target force included, so any non-zero group or target
            // force keeps the flow field off unless the group is missing or has one member.
            case FlowFieldRules.IfSolo:
                // A vehicle without a group counts as solo.
                if (group == null || group.Count == 1 || returnValue.IsZero())
                {
                    flowFieldActive = true;
                }
                break;
            default:
                break;
        }
        if (flowFieldActive)
        {
            // Noise is sampled at the vehicle's scaled position and the scaled level time, so
            // nearby vehicles at the same moment get similar turns. The noise value times the
            // stored radians gives the pitch change.
            float fieldPitchChange = mFlowFieldDirectionChange * Noise.Generate(pos.x * FlowFieldPositionInputScale * vehicle.mParamRescale, pos.y * FlowFieldPositionInputScale * vehicle.mParamRescale, App.sGame.LevelTime * FlowFieldTimeInputScale);
            // Adds a unit heading at the current pitch plus that change, scaled by
            // FlowFieldWeight, so a weight of 0.1 adds a vector of length 0.1.
            returnValue += new Vector2(TTMathf.Sin(vehicle.Pitch + fieldPitchChange), -TTMathf.Cos(vehicle.Pitch + fieldPitchChange)) * FlowFieldWeight;
        }

        // Colony return to home to recharge
        if (ColonyEnabled && vehicle.mParentColony != null && vehicle.mParentColony != Colony.GetColony(pos))
        {
            // Runs only while Colony.GetColony reports the vehicle outside its parent colony. The
            // squared distance to the colony's collision box is clamped to at least 1 before
            // conversion to a distance.
            float distanceSq = Collision.SqDistPointAABB(pos, vehicle.mParentColony.mCollisionRegion);
            distanceSq = TTMathf.Max(1.0f, distanceSq);
            float distance = TTUtils.FastSqr128P4Capped(distanceSq);
            Vector2 normal = vehicle.mParentColony.mPosition - pos;

            float multiplier = 1.0f;
            if (ColonyRange > 0.0f)
            {
                // The pull grows with distance up to ColonyRange: at distance 8 and range 16 the
                // multiplier is 0.5 before the falloff. A range of 0 or less leaves it at 1.
                multiplier = TTMathf.Min(1.0f, distance / ColonyRange);
            }
            AISteering.FallOffFunction(ColonyFallOff, ref multiplier);

            // The direction points at the colony's position, not at the nearest point of its box.
            returnValue += normal.normalized * multiplier * ColonyWeight;
        }

        return returnValue;
    }

    /// <summary>
    /// Calculate steering influences to be calculated multiple times per frame
    /// </summary>
    /// <param name="vehicle"></param>
    /// <returns>Direction code</returns>
    public override Vector2 CalculateForceFrequent(Vehicle vehicle)
    {
        // The boolean result of avoidance is ignored here, so a zero vector comes back when
        // avoidance adds nothing.
        Vector2 returnValue = ZalsaLix.Vector2.zero;

        // Distance Field
        CalculateDistanceFieldAvoidance(vehicle, ref returnValue, DistanceFieldAvoidanceMargin);

        return returnValue;
    }
}
