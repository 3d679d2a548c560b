/*
 * Models one grass tuft. The tuft waits while dormant, then grows to full size over its def's
 * growth time, and draws as one to four blades fanned around a grow angle, either as two-colour
 * sprites or through a sprite instance. Placement chains three searches. AreaFindGrowPositionAngle
 * picks random spaced points. FindGrowPositionAngle traces rays through the distance field and
 * moves the tuft to the nearest point where values cross 132. FindGrowAngle sweeps directions for
 * the arc not blocked by values above 128 and aims at its middle. GrassManager owns the tufts and
 * drives Update and Render.
 */
using System;
using Tuna;

public class Grass
{
    public GrassDef mGrassDef;

    /// <summary>
    /// Size multiplier picked from the def's scale range; it scales width, length, sprite size and
    /// spacing.
    /// </summary>
    public float mScale;
    /// <summary>
    /// Current drawn width and length, recomputed from the def, mScale and mGrowth while growing.
    /// </summary>
    public float mWidth;
    public float mLength;

    public ZalsaLix.Vector2 mPosition;
    /// <summary>
    /// Base blade angle in radians, set by FindGrowAngle; the variations below are added to it and
    /// subtracted from it per blade.
    /// </summary>
    public float mGrowAngle;
    public float mAngleVariation;
    /// <summary>
    /// Second, wider fan angle, set and drawn only in Quad mode.
    /// </summary>
    public float mAngleVariation2;

    /// <summary>
    /// Seconds spent growing; mGrowth is this over the def's GrowthTime, clamped to 1.
    /// </summary>
    public float mGrowthTimer;
    public float mGrowth;
    /// <summary>
    /// Positive counts down in seconds, 0 means growing, and -1 waits for the player ship to come
    /// within the activation range.
    /// </summary>
    public float mDormantTimer;

    /// <summary>
    /// Colony under the tuft's position, if any; ChangeOwner uses it to find tufts to recolour.
    /// </summary>
    public Colony mColony;

    /// <summary>
    /// When null, Render draws plain sprites coloured top to base; otherwise this instance is
    /// drawn.
    /// </summary>
    public SpriteInstance mSpriteInstance;
    public Team mTeam;
    public Attributes mAttributes;

    //Colours
    public ZalsaLix.Color mColourTop;
    /// <summary>
    /// Base colour, used only by the plain sprite path.
    /// </summary>
    public ZalsaLix.Color mColourBase;

    public Grass(GrassDef grassDef)
    {
        mGrassDef = grassDef;
    }

    public void Update(float time)
    {
        // Dormancy is handled only before growth starts; once growing, mDormantTimer stays 0.
        if (mGrowth == 0.0f)
        {
            //Timed delay
            if (mDormantTimer > 0.0f)
            {
                // A countdown that overshoots is clamped to exactly 0, so the growth branch below
                // starts in this same call.
                mDormantTimer -= time;

                if (mDormantTimer <= 0.0f)
                {
                    mDormantTimer = 0.0f;
                }
            }
            //Check activation
            else if (mDormantTimer == -1.0f)
            {
                ZalsaLix.Vector2 res = mPosition - App.sGame.mPlayerShip.mPosition;
                float sqrMagnitude = res.sqrMagnitude;

                if (sqrMagnitude <= mGrassDef.mActivationRangeSq)
                {
                    // Player proximity wakes the tuft; it starts growing at once.
                    mDormantTimer = 0.0f;
                }
            }
        }

        // Runs in the same frame that dormancy ends. Example: GrowthTime 2 after 0.5 s gives
        // mGrowth 0.25, so mWidth is 0.25 × scale × half the def width.
        if (mDormantTimer == 0.0f)
        {
            mGrowthTimer += time;
            // Once mGrowth reaches 1, GrassManager stops calling Update, so these sizes stay
            // fixed.
            mGrowth = TTMathf.Min(1.0f, mGrowthTimer / mGrassDef.GrowthTime);

            mWidth = mGrassDef.Width * 0.5f * mScale * mGrowth;
            mLength = mGrassDef.Length * mScale * mGrowth;
        }
    }

    public void Render()
    {
        float rotation = mGrowAngle;

        // Sway is added by sampling simplex noise at the scaled position and level time, then
        // multiplying by the angle delta; a delta of 0 disables it.
        if (mGrassDef.mFlowFieldAngleDelta > 0.0f)
        {
            rotation += mGrassDef.mFlowFieldAngleDelta * SimplexNoise.Noise.Generate(mPosition.x * mGrassDef.FlowFieldPositionInputScale, mPosition.y * mGrassDef.FlowFieldPositionInputScale, App.sGame.LevelTime * mGrassDef.FlowFieldTimeInputScale);
        }

        // Blades per mode: Single draws +variation, Double ±variation, Triple adds the centre
        // blade, and Quad draws ±variation and ±variation2. FindGrowAngle checks the same set.
        if (mSpriteInstance == null)
        {
            int renderID = (int)mGrassDef.Texture;
            GrassDef.Modes mode = mGrassDef.Mode;
            switch (mode)
            {
                case GrassDef.Modes.Single:
                    {
                        App.sDrawing.Sprite(renderID, Drawing.DrawTypes.RotateBaseHotspot, mPosition, rotation + mAngleVariation, mWidth, mLength, mColourTop, mColourBase);
                        break;
                    }
                case GrassDef.Modes.Double:
                    {
                        App.sDrawing.Sprite(renderID, Drawing.DrawTypes.RotateBaseHotspot, mPosition, rotation + mAngleVariation, mWidth, mLength, mColourTop, mColourBase);
                        App.sDrawing.Sprite(renderID, Drawing.DrawTypes.RotateBaseHotspot, mPosition, rotation - mAngleVariation, mWidth, mLength, mColourTop, mColourBase);
                        break;
                    }
                case GrassDef.Modes.Triple:
                    {
                        App.sDrawing.Sprite(renderID, Drawing.DrawTypes.RotateBaseHotspot, mPosition, rotation, mWidth, mLength, mColourTop, mColourBase);
                        App.sDrawing.Sprite(renderID, Drawing.DrawTypes.RotateBaseHotspot, mPosition, rotation + mAngleVariation, mWidth, mLength, mColourTop, mColourBase);
                        App.sDrawing.Sprite(renderID, Drawing.DrawTypes.RotateBaseHotspot, mPosition, rotation - mAngleVariation, mWidth, mLength, mColourTop, mColourBase);
                        break;
                    }
                case GrassDef.Modes.Quad:
                    {
                        App.sDrawing.Sprite(renderID, Drawing.DrawTypes.RotateBaseHotspot, mPosition, rotation + mAngleVariation, mWidth, mLength, mColourTop, mColourBase);
                        App.sDrawing.Sprite(renderID, Drawing.DrawTypes.RotateBaseHotspot, mPosition, rotation - mAngleVariation, mWidth, mLength, mColourTop, mColourBase);
                        App.sDrawing.Sprite(renderID, Drawing.DrawTypes.RotateBaseHotspot, mPosition, rotation + mAngleVariation2, mWidth, mLength, mColourTop, mColourBase);
                        App.sDrawing.Sprite(renderID, Drawing.DrawTypes.RotateBaseHotspot, mPosition, rotation - mAngleVariation2, mWidth, mLength, mColourTop, mColourBase);
                        break;
                    }
            }
        }
        else
        {
            // The sprite path scales by growth times scale and offsets each blade through
            // RotateAttachmentPoint, so its attachment point sits at the root; only the top
            // colour's alpha is passed.
            float growthSize = mGrowth * mScale;
            GrassDef.Modes mode = mGrassDef.Mode;
            switch (mode)
            {
                case GrassDef.Modes.Single:
                    {
                        mSpriteInstance.Render(RotateAttachmentPoint(rotation + mAngleVariation, growthSize), growthSize, rotation + mAngleVariation, mColourTop.a, 1.0f);

                        break;
                    }
                case GrassDef.Modes.Double:
                    {
                        mSpriteInstance.Render(RotateAttachmentPoint(rotation + mAngleVariation, growthSize), growthSize, rotation + mAngleVariation, mColourTop.a, 1.0f);
                        mSpriteInstance.Render(RotateAttachmentPoint(rotation - mAngleVariation, growthSize), growthSize, rotation - mAngleVariation, mColourTop.a, 1.0f);
                        break;
                    }
                case GrassDef.Modes.Triple:
                    {
                        mSpriteInstance.Render(RotateAttachmentPoint(rotation, growthSize), growthSize, rotation, mColourTop.a, 1.0f);
                        mSpriteInstance.Render(RotateAttachmentPoint(rotation + mAngleVariation, growthSize), growthSize, rotation + mAngleVariation, mColourTop.a, 1.0f);
                        mSpriteInstance.Render(RotateAttachmentPoint(rotation - mAngleVariation, growthSize), growthSize, rotation - mAngleVariation, mColourTop.a, 1.0f);
                        break;
                    }
                case GrassDef.Modes.Quad:
                    {
                        mSpriteInstance.Render(RotateAttachmentPoint(rotation + mAngleVariation, growthSize), growthSize, rotation + mAngleVariation, mColourTop.a, 1.0f);
                        mSpriteInstance.Render(RotateAttachmentPoint(rotation - mAngleVariation, growthSize), growthSize, rotation - mAngleVariation, mColourTop.a, 1.0f);
                        mSpriteInstance.Render(RotateAttachmentPoint(rotation + mAngleVariation2, growthSize), growthSize, rotation + mAngleVariation2, mColourTop.a, 1.0f);
                        mSpriteInstance.Render(RotateAttachmentPoint(rotation - mAngleVariation2, growthSize), growthSize, rotation - mAngleVariation2, mColourTop.a, 1.0f);
                        break;
                    }
            }
        }
    }

    /// <summary>
    /// Needs a sprite instance. Builds the blade direction and its perpendicular, then shifts
    /// mPosition by the attachment point in that frame, scaled by size. Example: rotation 0,
    /// attachment (0.5, 0.2) and size 2 give mPosition + (1, -0.4).
    /// </summary>
    public ZalsaLix.Vector2 RotateAttachmentPoint(float rotation, float size)
    {
        ZalsaLix.Vector2 rotationVec = new ZalsaLix.Vector2(TTMathf.Cos(rotation), TTMathf.Sin(rotation));
        ZalsaLix.Vector2 rotationVecPerp = new ZalsaLix.Vector2(-rotationVec.y, rotationVec.x);

        ZalsaLix.Vector2 position = mPosition;
        // Subtracting a negated product adds the attachment x along the blade direction.
        position -= rotationVec * -mSpriteInstance.mAttachmentPoint.x * size;
        position -= rotationVecPerp * mSpriteInstance.mAttachmentPoint.y * size;

        return position;
    }

    /// <summary>
    /// Must be rerun after mTeam or mSpriteInstance changes. The sprite path sets only the top
    /// colour, which Render uses for alpha, and lets the sprite def apply attributes and team
    /// colours to the instance.
    /// </summary>
    public void RefreshVisuals()
    {
        if (mSpriteInstance == null)
        {
            mColourTop = mGrassDef.ColourTop.GetColour(mTeam.mColours);
            mColourBase = mGrassDef.ColourBase.GetColour(mTeam.mColours);
        }
        else
        {
            mColourTop = mGrassDef.ColourTop.GetColour(mTeam.mColours);
            mGrassDef.mSpriteDef.ProcessSpriteInstance(mSpriteInstance, mAttributes, mTeam.mColours);
        }
    }

    /// <summary>
    /// Casts 16 rays around the tuft, keeps the nearest boundary crossing where FindGrowAngle also
    /// succeeds, and commits that position and angle. If no ray succeeds it retries with a longer
    /// reach, up to five passes in all.
    /// </summary>
    public bool FindGrowPositionAngle(int iterations = 0)
    {
        // Distance-field threshold for this search: the start cell's value at or above it, or
        // below it, decides which crossing the rays look for.
        int V = 132;

        //Find the growth source
        float distance = 32.0f * (iterations + 1);

        //Tried each dir and found the 'middle' of the lowest sections
        float maxDistance = 999999.0f;
        // Ray length is 32 × (iterations + 1), so 32 to 160 over the passes. maxDistance holds the
        // best squared distance so far, starting from the 999999 sentinel, and newSourcePosition
        // and newAngle hold the matching result.
        ZalsaLix.Vector2 newSourcePosition = mPosition;
        float newAngle = 0.0f;

        float theta = 0.0f;
        // π/8 steps sweep the full circle from θ = 0.
        float thetaInc = TTMathf.PI / 2.0f / 4.0f;

        float scalef = 1.0f;

        // The int cast happens before the multiply, so × 512 / 512 leaves the truncated coordinate
        // unchanged; startDF is the value of the tuft's own cell.
        int startX = ((int)mPosition.x * 512) / 512;
        int startY = ((int)mPosition.y * 512) / 512;
        int startDF = DistanceField.GetDFCoordsClamped(startX, startY);

        //Iterate to find the best position
        do
        {
            // Direction (sin θ, -cos θ): θ = 0 points toward negative y and turns toward positive
            // x as θ grows.
            ZalsaLix.Vector2 endPosition = mPosition + new ZalsaLix.Vector2(TTMathf.Sin(theta), -TTMathf.Cos(theta)) * distance;

            /////

            //Line drawing setup

            //Get our world coords
            float x0 = mPosition.x;
            float y0 = mPosition.y;
            float x1 = endPosition.x;
            float y1 = endPosition.y;

            //Im a programmer and I hate words that aren't 3 characters!!	
            int gridX = (int)(x0 / scalef);
            int gridY = (int)(y0 / scalef);

            int endGridX = (int)(x1 / scalef);
            int endGridY = (int)(y1 / scalef);

            // Grid-traversal setup with 1-unit cells: inc is the step sign on each axis, tMax is
            // the ray fraction at which the next cell border on that axis is reached, and xInc and
            // yInc are the fraction per cell.
            int incx = x0 < x1 ? 1 : (x0 > x1 ? -1 : 0);
            int incy = y0 < y1 ? 1 : (y0 > y1 ? -1 : 0);

            float out_dx = scalef * incx;
            float out_dy = scalef * incy;

            float Xv = scalef * gridX;
            float Yh = Xv + scalef;

            // Example: x0 = 3.25 heading to x1 = 7.25 gives Yh = 4, tMaxX = 0.75 / 4 = 0.1875 and
            // xInc = 0.25. An axis with no movement (x at θ = 0) divides by zero, giving an
            // infinite tMax, so the trace never steps along it.
            float tMaxX = (x0 > x1 ? x0 - Xv : Yh - x0) / TTMathf.Abs(x1 - x0);
            float Xh = scalef * gridY;
            float Yv = Xh + scalef;
            float tMaxY = (y0 > y1 ? y0 - Xh : Yv - y0) / TTMathf.Abs(y1 - y0);

            float xInc = scalef / TTMathf.Abs(x1 - x0);
            float yInc = scalef / TTMathf.Abs(y1 - y0);

            bool gotIt = false;
            float traceDistance = 0.0f;
            int traceDF = 0;
            // The traced position starts at mPosition and moves one unit per cell step, kept
            // alongside the integer cell coordinates.
            ZalsaLix.Vector2 traceGrowPosition = mPosition;
            ZalsaLix.Vector2 tgtSourcePosition = traceGrowPosition;

            while (gotIt == false)
            {
                traceDF = DistanceField.GetDFCoordsClamped(gridX, gridY);

                // From a start cell at or above V, the trace stops on the first cell below V and
                // keeps the last cell before it. From a start below V, it records each step and
                // stops on the first cell at or above V. Either way the kept point is on the
                // at-or-above side of the crossing.
                if (startDF >= V)
                {
                    //We are in the 'empty' gap

                    if (traceDF < V)
                    {
                        //We have hit something solid
                        gotIt = true;
                        break;
                    }
                    else
                    {
                        ZalsaLix.Vector2 res = mPosition - traceGrowPosition;
                        traceDistance = res.sqrMagnitude;
                        tgtSourcePosition = traceGrowPosition;
                    }
                }
                else
                {
                    traceDistance = (mPosition - traceGrowPosition).sqrMagnitude;
                    tgtSourcePosition = traceGrowPosition;

                    //We are in the 'solid' zone
                    if (traceDF >= V)
                    {
                        //We have hit the 'empty' zone
                        gotIt = true;
                        break;
                    }
                }

                // Cross whichever cell border comes first; reaching the end cell on that axis ends
                // the ray without a hit.
                if (tMaxX <= tMaxY)
                {
                    if (gridX == endGridX)
                    {
                        break;
                    }

                    tMaxX += xInc;
                    traceGrowPosition.x = traceGrowPosition.x + out_dx;
                    gridX += incx;
                }
                else
                {
                    if (gridY == endGridY)
                    {
                        break;
                    }

                    tMaxY += yInc;
                    traceGrowPosition.y = traceGrowPosition.y + out_dy;
                    gridY += incy;
                }

                //Short cut if we are already long then give up now
                if (traceDistance >= maxDistance)
                {
                    // A ray already as far out as the best hit cannot improve on it.
                    break;
                }
            }

            // A hit counts only if it is nearer than the best so far and FindGrowAngle finds a
            // valid angle there; newAngle is written through the ref only on that success, so it
            // always matches newSourcePosition.
            if (gotIt == true && traceDistance < maxDistance)
            {
                //Get the angle
                if (FindGrowAngle(tgtSourcePosition, ref newAngle) == true)
                {
                    maxDistance = traceDistance;
                    newSourcePosition = tgtSourcePosition;
                }
            }

            theta += thetaInc;
        } while (theta < TTMathf.PI * 2 && maxDistance > 0);

        // No ray succeeded: recurse with a longer reach. On the fifth failed pass, return false
        // and leave mPosition and mGrowAngle unchanged.
        if (maxDistance == 999999.0f)
        {
            if (iterations >= 4)
            {
                return false;
            }
            else
            {
                iterations++;
                return FindGrowPositionAngle(iterations);
            }
        }

        // Commit the nearest successful point and its angle.
        mPosition = newSourcePosition;
        mGrowAngle = newAngle;

        return true;
    }

    /// <summary>
    /// Sweeps rays of blade length from position to find an unblocked arc, left to right, and aims
    /// at its middle. Unless the def grows in scenery, every blade the mode draws must then fit
    /// inside the arc and have a clear line of sight. growAngle is written only when true is
    /// returned.
    /// </summary>
    public bool FindGrowAngle(ZalsaLix.Vector2 position, ref float growAngle)
    {
        // Arc bounds in radians; the sweep runs until both are set.
        float? left = null, right = null;

        float theta = 0.0f;
        float thetaInc = TTMathf.PI / 8.0f;

        float scalef = 1.0f;

        int startX = ((int)position.x * 512) / 512;
        int startY = ((int)position.y * 512) / 512;
        int startDF = DistanceField.GetDFCoordsClamped(startX, startY);

        bool giveUp = false;

        // The sweep is a small state machine. The first ray, at θ = 0, picks a direction. If that
        // ray is blocked, Opening sweeps forward to the first clear ray (left), then Closing
        // continues to the next blocked ray (right). If it is clear, ReverseOpening sweeps
        // backward to the first blocked ray (left), then flips forward and continues in Closing.
        Flora.FindAngleStages findStage = Flora.FindAngleStages.AnyOpening;

        // Rays are as long as a fully grown blade at this tuft's scale.
        float length = mGrassDef.Length * mScale;

        do
        {
            ZalsaLix.Vector2 endPosition = position + new ZalsaLix.Vector2(TTMathf.Sin(theta), -TTMathf.Cos(theta)) * length;

            /////

            //Line drawing setup

            //Get our world coords
            float x0 = position.x;
            float y0 = position.y;
            float x1 = endPosition.x;
            float y1 = endPosition.y;

            int gridX = (int)(x0 / scalef);
            int gridY = (int)(y0 / scalef);

            int endGridX = (int)(x1 / scalef);
            int endGridY = (int)(y1 / scalef);

            int incx = x0 < x1 ? 1 : (x0 > x1 ? -1 : 0);
            int incy = y0 < y1 ? 1 : (y0 > y1 ? -1 : 0);

            float Xv = scalef * gridX;
            float Yh = Xv + scalef;
            float tMaxX = (x0 > x1 ? x0 - Xv : Yh - x0) / TTMathf.Abs(x1 - x0);

            float Xh = scalef * gridY;
            float Yv = Xh + scalef;
            float tMaxY = (y0 > y1 ? y0 - Xh : Yv - y0) / TTMathf.Abs(y1 - y0);

            float xInc = scalef / TTMathf.Abs(x1 - x0);
            float yInc = scalef / TTMathf.Abs(y1 - y0);

            bool solid = false;
            int traceDF = 0;

            int hitCount = 0;

            while (solid == false)
            {
                traceDF = DistanceField.GetDFCoordsClamped(gridX, gridY);

                // A cell blocks the ray when its value is above 128 and also above the start
                // cell's value.
                if (traceDF > 128)
                {
                    if (traceDF > startDF)
                    {
                        solid = true;
                        break;
                    }
                    hitCount++;
                }

                if (tMaxX <= tMaxY)
                {
                    if (gridX == endGridX)
                    {
                        break;
                    }

                    tMaxX += xInc;
                    gridX += incx;
                }
                else
                {
                    if (gridY == endGridY)
                    {
                        break;
                    }

                    tMaxY += yInc;
                    gridY += incy;
                }
            }

            // A ray also counts as blocked when its last sampled cell is above 128, even if that
            // value is not above startDF.
            if (traceDF > 128)
            {
                solid = true;
            }

            switch (findStage)
            {
                case Flora.FindAngleStages.AnyOpening:
                    {
                        if (solid == true)
                        {
                            findStage = Flora.FindAngleStages.Opening;
                        }
                        else
                        {
                            findStage = Flora.FindAngleStages.ReverseOpening;
                            // Reversing the step makes θ go negative, so the arc can straddle θ =
                            // 0.
                            thetaInc = -thetaInc;
                        }
                        break;
                    }
                case Flora.FindAngleStages.Opening:
                    {
                        if (solid == false)
                        {
                            left = theta;
                            findStage = Flora.FindAngleStages.Closing;
                        }
                        else if (theta + thetaInc >= MathUtil.cTwoPi)
                        {
                            left = 0.0f;
                            right = MathUtil.cTwoPi;
                            giveUp = true;
                        }
                        break;
                    }
                case Flora.FindAngleStages.Closing:
                    {
                        if (solid == true)
                        {
                            right = theta;
                        }
                        else if (theta + thetaInc >= MathUtil.cTwoPi)
                        {
                            right = MathUtil.cTwoPi;
                        }
                        break;
                    }

                case Flora.FindAngleStages.ReverseOpening:
                    {
                        if (solid == true)
                        {
                            left = theta;
                            findStage = Flora.FindAngleStages.Closing;
                            thetaInc = -thetaInc;
                            // Back to forward steps with a positive increment; the negative θ
                            // already found stays as left.
                            theta = thetaInc;
                        }
                        else if (theta + thetaInc <= -MathUtil.cTwoPi)
                        {
                            left = 0.0f;
                            right = MathUtil.cTwoPi;
                        }
                        break;
                    }
            }

            theta += thetaInc;
        } while (left.HasValue == false || right.HasValue == false);

        if (giveUp == true)
        {
            return false;
        }

        ZalsaLix.Vector2 availableRange = new ZalsaLix.Vector2(left.Value, right.Value);

        // Aim at the arc's middle. Example: left -π/8 and right 3π/8 give π/8; a fully open circle
        // gives π, which points toward positive y.
        float newGrowAngle = availableRange.x + (availableRange.y - availableRange.x) * 0.5f;

        // Each blade angle that Render draws for the mode must lie inside the arc and pass a
        // clipped line-of-sight test over the blade length; the first failure rejects the
        // position.
        if (mGrassDef.GrowsInScenery == false)
        {
            switch (mGrassDef.Mode)
            {
                case GrassDef.Modes.Single:
                    {
                        //Check thickness
                        theta = newGrowAngle + mAngleVariation;
                        if (CheckAngle(theta, availableRange) == false
                            || DistanceField.LineOfSightClipped(position, length, theta) == false)
                        {
                            return false;
                        }
                        break;
                    }
                case GrassDef.Modes.Double:
                    {
                        //Rotate a positive angle
                        theta = newGrowAngle + mAngleVariation;
                        if (CheckAngle(theta, availableRange) == false
                            || DistanceField.LineOfSightClipped(position, length, theta) == false)
                        {
                            return false;
                        }

                        //And then a negative angle
                        theta = newGrowAngle - mAngleVariation;
                        if (CheckAngle(theta, availableRange) == false
                            || DistanceField.LineOfSightClipped(position, length, theta) == false)
                        {
                            return false;
                        }
                        break;
                    }
                case GrassDef.Modes.Triple:
                    {
                        //Check the centre
                        theta = newGrowAngle;
                        if (CheckAngle(theta, availableRange) == false
                            || DistanceField.LineOfSightClipped(position, length, theta) == false)
                        {
                            return false;
                        }

                        //Check positive
                        theta = newGrowAngle + mAngleVariation;
                        if (CheckAngle(theta, availableRange) == false
                            || DistanceField.LineOfSightClipped(position, length, theta) == false)
                        {
                            return false;
                        }

                        //Check negative angle
                        theta = newGrowAngle - mAngleVariation;
                        if (CheckAngle(theta, availableRange) == false
                            || DistanceField.LineOfSightClipped(position, length, theta) == false)
                        {
                            return false;
                        }
                        break;
                    }
                case GrassDef.Modes.Quad:
                    {
                        //Rotate a positive angle
                        theta = newGrowAngle + mAngleVariation;
                        if (CheckAngle(theta, availableRange) == false
                            || DistanceField.LineOfSightClipped(position, length, theta) == false)
                        {
                            return false;
                        }

                        //And then a negative angle
                        theta = newGrowAngle - mAngleVariation;
                        if (CheckAngle(theta, availableRange) == false
                            || DistanceField.LineOfSightClipped(position, length, theta) == false)
                        {
                            return false;
                        }

                        //Rotate a positive angle
                        theta = newGrowAngle + mAngleVariation2;
                        if (CheckAngle(theta, availableRange) == false
                            || DistanceField.LineOfSightClipped(position, length, theta) == false)
                        {
                            return false;
                        }

                        //And then a negative angle
                        theta = newGrowAngle - mAngleVariation2;
                        if (CheckAngle(theta, availableRange) == false
                            || DistanceField.LineOfSightClipped(position, length, theta) == false)
                        {
                            return false;
                        }
                        break;
                    }
            }
        }

        growAngle = newGrowAngle;

        return true;
    }

    /// <summary>
    /// Wraps theta by one turn before the range test. A negative angle is lifted by 2π only when
    /// the arc starts at or above zero, so arcs that straddle zero keep negative angles. Example:
    /// -0.2 with range (0.5, 6) becomes 6.08 and fails; with range (-0.4, 1) it stays -0.2 and
    /// passes.
    /// </summary>
    private bool CheckAngle(float theta, ZalsaLix.Vector2 availableRange)
    {
        if (theta < 0.0f && availableRange.x >= 0.0f)
        {
            theta += MathUtil.cTwoPi;
        }
        else if (theta >= MathUtil.cTwoPi)
        {
            theta -= MathUtil.cTwoPi;
        }

        return theta >= availableRange.x && theta <= availableRange.y;
    }

    /// <summary>
    /// Tries random spots in the area that are spaced apart from other grass and flora. After each
    /// round of 20 tries the spacing shrinks to 65%, over 8 rounds, before giving up.
    /// </summary>
    public bool AreaFindGrowPositionAngle(ZalsaLix.Vector2 position, ZalsaLix.Vector2 size, int grassCount)
    {
        // Multiplier on every spacing radius: 1, then 0.65, 0.4225 and so on, one step per round.
        float minNearnessCheck = 1;

        int iterations = 0;

        do
        {
            //Pick a min nearbyness based on area / flora count per metre
            float nearnessCheck = TTMathf.Max(size.x, size.y);
            // Example: a 64 by 32 area with 12 tufts gives 64 / 16 = 4, which is then raised to at
            // least this def's planted area times scale.
            nearnessCheck /= grassCount + 4;       //Slightly bigger than the target, just to be safe
            nearnessCheck = TTMathf.Max(nearnessCheck, mGrassDef.PlantedArea * mScale);

            int attemptCount = 20;
            while (attemptCount-- > 0)
            {
                //Get a random point with enough room for a single
                mPosition = new ZalsaLix.Vector2(position.x + App.sRandom.Range(-size.x / 2.0f, size.x / 2.0f),
                                                 position.y + App.sRandom.Range(-size.y / 2.0f, size.y / 2.0f));

                //The an acceptable spot to put soil
                if (DistanceField.GetPoint(mPosition) >= 140)
                {
                    // Random points whose distance-field value is 140 or more are skipped before
                    // any tracing.
                    continue;
                }

                //Find the growing angle and adjust if seams hit scenery
                if (FindGrowPositionAngle() == false)
                {
                    // FindGrowPositionAngle may move mPosition onto a boundary, so spacing is
                    // checked against the moved point.
                    continue;
                }

                //See if too close to other grass
                bool tooClose = false;
                // Squared-distance spacing against existing tufts; this tuft is not in the list
                // yet while spawning. The radius is the larger of nearnessCheck and the other
                // tuft's planted area times scale, shrunk by minNearnessCheck, then squared.
                // Example: radius 4 in round two gives (4 × 0.65)² = 6.76.
                float minDistanceSq;
                foreach (Grass grass in App.sGrassManager.mGrassInstanceList)
                {
                    float sqrtX = mPosition.x - grass.mPosition.x;
                    float sqrtZ = mPosition.y - grass.mPosition.y;

                    float checkDistanceSq = sqrtX * sqrtX + sqrtZ * sqrtZ;

                    minDistanceSq = TTMathf.Max(nearnessCheck, grass.mGrassDef.PlantedArea * grass.mScale);
                    minDistanceSq = minDistanceSq * minNearnessCheck * (minDistanceSq * minNearnessCheck);

                    if (checkDistanceSq < minDistanceSq)
                    {
                        tooClose = true;
                        break;
                    }
                }
                if (tooClose == false)
                {
                    //Try flora
                    foreach (Flora flora in App.sFloraManager.mFloraList)
                    {
                        float sqrtX = mPosition.x - flora.mPosition.x;
                        float sqrtZ = mPosition.y - flora.mPosition.y;

                        float checkDistanceSq = sqrtX * sqrtX + sqrtZ * sqrtZ;

                        // Defs that grow near flora ignore the flora's planted area and use only
                        // the area-based spacing.
                        float min = mGrassDef.GrowsNearFlora == true ? nearnessCheck : TTMathf.Max(nearnessCheck, flora.mSpecies.PlantedArea);
                        minDistanceSq = min * minNearnessCheck * (min * minNearnessCheck);

                        if (checkDistanceSq < minDistanceSq)
                        {
                            tooClose = true;
                            break;
                        }
                    }

                    if (tooClose == false)
                    {
                        return true;
                    }
                }
            }

            // Twenty attempts failed: shrink the spacing and try another round.
            iterations++;
            minNearnessCheck *= 0.65f;
        } while (iterations < 8);

        // After eight rounds, mPosition and mGrowAngle hold whatever the last attempt left.
        return false;
    }
}
