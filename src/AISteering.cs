/*
 * Base for steering behaviours, each with its own AITick schedule; the base CalculateForce,
 * CalculateForceFrequent and RenderDebug do nothing. CalculateDistanceFieldAvoidance reads the
 * distance field at the vehicle and, once the sample reaches a margin, scans outward along the
 * four axes for a neighbour whose value is no higher, turning it into a push toward that side.
 * FallOffFunction maps a normalized value through a chosen curve and is shared with
 * AISteerCalcVehicle, which feeds it distances, field-of-view angles and pitch differences. The
 * static sCollisionDirection picks how ties between equal samples are broken.
 */
using Tuna;
using ZalsaLix;

public class AISteering
{
    public AITick Tick { get; set; }
    /// <summary>
    /// Range from which the vehicle's scenery collision timer is set after each avoidance push.
    /// </summary>
    readonly Vector2 SceneryCollisionTimeRange = new Vector2(0.35f, 0.65f);

    public AISteering()
    {
        Tick = new AITick();
    }

    public virtual void RenderDebug(Vehicle vehicle) { }

    public virtual Vector2 CalculateForce(Vehicle Vehicle)
    {
        return Vector2.zero;
    }

    public virtual Vector2 CalculateForceFrequent(Vehicle Vehicle)
    {
        return Vector2.zero;
    }

    /// <summary>
    /// Returns true only when the sample is at least 124; steering is overwritten whenever the
    /// sample reaches margin and is left untouched below it.
    /// </summary>
    protected bool CalculateDistanceFieldAvoidance(Vehicle vehicle, ref Vector2 steering, int margin)
    {
        Vector2 pos = vehicle.mPosition;
        int resolution = 512;
        // With resolution 512 the scale is 512/512, so the cell is the truncated position, e.g. x
        // 37.8 gives 37; the cast applies before the multiply.
        int fx = (int)pos.x * resolution / 512;
        int fy = (int)pos.y * resolution / 512;
        int dist = DistanceField.GetDFCoordsClamped(fx, fy);
        // Larger samples are treated as closer to or inside scenery, so pushing starts at margin
        // and collision is declared at 124.
        if (dist >= margin)
        {
            int newDist;

            // k is the search radius; it grows by one after each ring of four samples, through the
            // post-increment in the yTop read, and reaches at most 511.
            int k = 1;
            const float unitVectorNotFound = -1f;
            float angle = unitVectorNotFound;
            do
            {
                int xLeft   = DistanceField.GetDFCoordsClamped(fx - k, fy);
                int xRight  = DistanceField.GetDFCoordsClamped(fx + k, fy);
                int yBottom = DistanceField.GetDFCoordsClamped(fx, fy - k);
                int yTop    = DistanceField.GetDFCoordsClamped(fx, fy + k++);

                // Reset each pass so only this ring's pick is compared with dist.
                newDist = 255;

                // Every case picks the smallest of the four samples and differs only on ties: case
                // 0 prefers right over left, top over bottom and the horizontal winner over the
                // vertical; case 1 prefers right, bottom and vertical; case 2 prefers left, bottom
                // and vertical; case 3 prefers left, top and horizontal.
                switch (AISteering.sCollisionDirection)
                {
                    case 0:
                    {
                        if (xLeft < xRight)
                        {
                            if (yBottom < yTop)
                            {
                                if (yBottom < xLeft)
                                {
                                    angle = 0f;
                                    newDist = yBottom;
                                }
                                else
                                {
                                    angle = Tuna.TTMathf.Pi * 1.5f;
                                    newDist = xLeft;
                                }
                            }
                            else
                            {
                                if (yTop < xLeft)
                                {
                                    angle = Tuna.TTMathf.Pi;
                                    newDist = yTop;
                                }
                                else
                                {
                                    angle = Tuna.TTMathf.Pi * 1.5f;
                                    newDist = xLeft;
                                }
                            }
                        }
                        else
                        {
                            if (yBottom < yTop)
                            {
                                if (yBottom < xRight)
                                {
                                    angle = 0f;
                                    newDist = yBottom;
                                }
                                else
                                {
                                    angle = Tuna.TTMathf.HalfPi;
                                    newDist = xRight;
                                }
                            }
                            else
                            {
                                if (yTop < xRight)
                                {
                                    angle = Tuna.TTMathf.Pi;
                                    newDist = yTop;
                                }
                                else
                                {
                                    angle = Tuna.TTMathf.HalfPi;
                                    newDist = xRight;
                                }
                            }
                        }

                        break;
                    }

                    case 1:
                    {
                        if (xLeft < xRight)
                        {
                            if (yBottom <= yTop)
                            {
                                if (yBottom <= xLeft)
                                {
                                    angle = 0f;
                                    newDist = yBottom;
                                }
                                else
                                {
                                    angle = Tuna.TTMathf.Pi * 1.5f;
                                    newDist = xLeft;
                                }
                            }
                            else
                            {
                                if (yTop <= xLeft)
                                {
                                    angle = Tuna.TTMathf.Pi;
                                    newDist = yTop;
                                }
                                else
                                {
                                    angle = Tuna.TTMathf.Pi * 1.5f;
                                    newDist = xLeft;
                                }
                            }
                        }
                        else
                        {
                            if (yBottom <= yTop)
                            {
                                if (yBottom <= xRight)
                                {
                                    angle = 0f;
                                    newDist = yBottom;
                                }
                                else
                                {
                                    angle = Tuna.TTMathf.HalfPi;
                                    newDist = xRight;
                                }
                            }
                            else
                            {
                                if (yTop <= xRight)
                                {
                                    angle = Tuna.TTMathf.Pi;
                                    newDist = yTop;
                                }
                                else
                                {
                                    angle = Tuna.TTMathf.HalfPi;
                                    newDist = xRight;
                                }
                            }
                        }

                        break;
                    }

                    case 2:
                    {
                        if (xLeft <= xRight)
                        {
                            if (yBottom <= yTop)
                            {
                                if (yBottom <= xLeft)
                                {
                                    angle = 0f;
                                    newDist = yBottom;
                                }
                                else
                                {
                                    angle = Tuna.TTMathf.Pi * 1.5f;
                                    newDist = xLeft;
                                }
                            }
                            else
                            {
                                if (yTop <= xLeft)
                                {
                                    angle = Tuna.TTMathf.Pi;
                                    newDist = yTop;
                                }
                                else
                                {
                                    angle = Tuna.TTMathf.Pi * 1.5f;
                                    newDist = xLeft;
                                }
                            }
                        }
                        else
                        {
                            if (yBottom <= yTop)
                            {
                                if (yBottom <= xRight)
                                {
                                    angle = 0f;
                                    newDist = yBottom;
                                }
                                else
                                {
                                    angle = Tuna.TTMathf.HalfPi;
                                    newDist = xRight;
                                }
                            }
                            else
                            {
                                if (yTop <= xRight)
                                {
                                    angle = Tuna.TTMathf.Pi;
                                    newDist = yTop;
                                }
                                else
                                {
                                    angle = Tuna.TTMathf.HalfPi;
                                    newDist = xRight;
                                }
                            }
                        }

                        break;
                    }

                    case 3:
                    {
                        if (xLeft <= xRight)
                        {
                            if (yBottom < yTop)
                            {
                                if (yBottom < xLeft)
                                {
                                    angle = 0f;
                                    newDist = yBottom;
                                }
                                else
                                {
                                    angle = Tuna.TTMathf.Pi * 1.5f;
                                    newDist = xLeft;
                                }
                            }
                            else
                            {
                                if (yTop < xLeft)
                                {
                                    angle = Tuna.TTMathf.Pi;
                                    newDist = yTop;
                                }
                                else
                                {
                                    angle = Tuna.TTMathf.Pi * 1.5f;
                                    newDist = xLeft;
                                }
                            }
                        }
                        else
                        {
                            if (yBottom < yTop)
                            {
                                if (yBottom < xRight)
                                {
                                    angle = 0f;
                                    newDist = yBottom;
                                }
                                else
                                {
                                    angle = Tuna.TTMathf.HalfPi;
                                    newDist = xRight;
                                }
                            }
                            else
                            {
                                if (yTop < xRight)
                                {
                                    angle = Tuna.TTMathf.Pi;
                                    newDist = yTop;
                                }
                                else
                                {
                                    angle = Tuna.TTMathf.HalfPi;
                                    newDist = xRight;
                                }
                            }
                        }

                        break;
                    }
                }

                // Stops at the first radius whose smallest sample is no higher than the vehicle's
                // own and which has a direction; otherwise the search widens, and the last ring's
                // pick is used if k runs out.
                if ((newDist <= dist) && (angle >= 0f))
                    break;
            } while (k < resolution);

            // Angles name the chosen side for (sin a, -cos a): 0 for bottom gives (0, -1), Pi for
            // top gives (0, 1), HalfPi for right gives (1, 0) and 1.5 Pi for left gives (-1, 0).
            steering = new Vector2(Tuna.TTMathf.Sin(angle), -Tuna.TTMathf.Cos(angle));
            vehicle.mSceneryCollisionTimer = App.sRandom.Range(SceneryCollisionTimeRange);

            // From 124 upward the vehicle is flagged as collided and gets a push of 31, the same
            // maximum the InInverse clamp produces.
            if (dist >= 128 - 4)
            {
                steering = steering * 31f;
                vehicle.mCollidedWithScenery = true;
                return true;
            }

            // Maps dist from margin to 124 onto 1 to 0; for example with margin 64 and dist 94,
            // value is 30/60 = 0.5. InInverse then gives 1/0.5 - 1 = 1, and near dist = 124
            // the value is clamped to 1/32 and gives 31.
            float value = (128f - 4 - dist) / (128f - 4 - margin);
            AISteering.FallOffFunction(AIFallOffs.InInverse, ref value);
            steering = steering * value;
        }
        return false;
    }

    /// <summary>
    /// Smallest divisor allowed in the inverse curves, 1/32, so they top out at 1/(1/32) - 1 = 31.
    /// </summary>
    const float InverseFallOffDivisorLimit = 32.0f;
    /// <summary>
    /// Static and shared by every steering instance; selects the tie-breaking case in
    /// CalculateDistanceFieldAvoidance.
    /// </summary>
    public static int sCollisionDirection = 0;

    /// <summary>
    /// Replaces value in place. In curves are largest at 0 and reach 0 at 1; Out curves are the
    /// reverse; Negative variants flip the sign. Zero, One, Two, Four and FixedInverse ignore the
    /// input, and any fall-off not listed, like OutLinear, leaves value unchanged.
    /// </summary>
    public static void FallOffFunction(AIFallOffs fall_off, ref float value)
    {
        switch (fall_off)
        {
            case AIFallOffs.Zero:                   value = 0.0f; break;
            case AIFallOffs.One:                    value = 1.0f; break;
            case AIFallOffs.Two:                    value = 2.0f; break;
            case AIFallOffs.Four:                   value = 4.0f; break;
            case AIFallOffs.InLinear:               value = 1.0f- value; break;
            case AIFallOffs.NegativeInLinear:       value = (1.0f - value); value = -value; break;
            case AIFallOffs.NegativeOutLinear:      value = -value; break;
            // Inverse curves clamp before the reciprocal: value 0.5 gives 1, 0.25 gives 3, and
            // anything up to 1/32 gives 31.
            case AIFallOffs.InInverse:              value = TTMathf.Max(value, 1.0f / InverseFallOffDivisorLimit); value = (1.0f / value) - 1.0f; break;
            case AIFallOffs.OutInverse:             value = (1.0f - value); value = TTMathf.Max(value, 1.0f / InverseFallOffDivisorLimit); value = (1.0f / value) - 1.0f; break;
            case AIFallOffs.NegativeInInverse:      value = TTMathf.Max(value, 1.0f / InverseFallOffDivisorLimit); value = (1.0f / value) - 1.0f; value = -value; break;
            case AIFallOffs.NegativeOutInverse:     value = (1.0f - value); value = TTMathf.Max(value, 1.0f / InverseFallOffDivisorLimit); value = (1.0f / value) - 1.0f; value = -value; break;
            case AIFallOffs.FixedInverse:           value = (1.0f / (1.0f / InverseFallOffDivisorLimit)) - 1.0f; break;
            // InQuad with value 0.25 gives 0.75 squared = 0.5625; higher powers fall off faster.
            case AIFallOffs.InQuad:                 value = (1.0f- value); value = value * value; break;
            case AIFallOffs.OutQuad:                value = value * value; break;
            case AIFallOffs.NegativeInQuad:         value = (1.0f - value); value = value * value; value = -value; break;
            case AIFallOffs.NegativeOutQuad:        value = value * value; value = -value; break;
            case AIFallOffs.InCubic:                value = (1.0f- value); value = value * value * value; break;
            case AIFallOffs.OutCubic:               value = value * value * value; break;
            case AIFallOffs.InQuart:                value = (1.0f- value); value = value * value * value * value; break;
            case AIFallOffs.OutQuart:               value = value * value * value * value; break;
            case AIFallOffs.InQuint:                value = (1.0f- value); value = value * value * value * value * value; break;
            case AIFallOffs.OutQuint:               value = value * value * value * value * value; break;
            case AIFallOffs.InSine180:              value = ((TTMathf.Cos(value * TTMathf.Pi)) + 1.0f) * 0.5f; break;
            case AIFallOffs.OutSine180:             value = (1.0f - value); value = ((TTMathf.Cos(value * TTMathf.Pi)) + 1.0f) * 0.5f; break;
            // MidSine is 0 at both ends and 1 at value 0.5, where cos(Pi) = -1.
            case AIFallOffs.MidSine:                value = (1.0f - value); value = -(((TTMathf.Cos(value * TTMathf.Pi2)) - 1.0f) * 0.5f); break;
            case AIFallOffs.InSine90:               value = TTMathf.Cos(value * TTMathf.HalfPi); break;
            case AIFallOffs.OutSine90:              value = (1.0f - value); value = TTMathf.Cos(value * TTMathf.HalfPi); break;
            // Squares before the clamp, so value 0.5 gives 1/0.25 - 1 = 3.
            case AIFallOffs.InInverseSquared:       value = TTMathf.Max(value * value, 1.0f / InverseFallOffDivisorLimit); value = (1.0f / value) - 1.0f; break;
            case AIFallOffs.OutInverseSquared:      value = (1.0f - value); value = TTMathf.Max(value * value, 1.0f / InverseFallOffDivisorLimit); value = (1.0f / value) - 1.0f; break;
            case AIFallOffs.OutLinear:              break;
        }
    }
}
