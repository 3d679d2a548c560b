/*
 * Simulates, draws and recycles energy particles drawn from a pool of 256 preallocated Energy
 * objects, allocating more when the pool runs dry. The Add methods move particles into the active
 * list, and Update moves each one every frame. Update gathers those that bank into a tree, reach
 * the player or time out, and returns them to the pool after its loop. Render draws the particles
 * that remain. Tuning values come from the "Energy" script settings read by InitialiseLevel, and
 * level scripts spawn energy through the SpawnEnergy keyword.
 */
using System;
using System.Collections.Generic;
using ZalsaLix;
using Tuna;

public class EnergyManager
{
    /// <summary>
    /// Initial capacity of both lists and the number of Energy objects created up front; it is not
    /// a hard limit on live particles.
    /// </summary>
    const int EnergyBufferSize = 256;
    /// <summary>
    /// Distance field threshold: values at or above it count as scenery to steer away from in
    /// Update, and spawn points above it are resampled in AddEnergySpread.
    /// </summary>
    const int DistanceFieldAvoidanceMargin = 116;

	List<Energy> mActiveEnergy;
	Stack<Energy> mInactiveEnergy;

    // From Scripts:

    public Color Colour  { get; set; }
    public Color CollectColour { get; set; }
	public float SizeMin { get; set; }
    public float SizeMax { get; set; }
    public float SpeedMin { get; set; }
    public float SpeedMax { get; set; }
	public float Acceleration { get; set; }
	public float AttractSpeed { get; set; }
	public float AttractAcceleration { get; set; }
	public float Braking { get; set; }
	public float LifeMin { get; set; }
	public float LifeMax { get; set; }
	public float BankSpeed { get; set; }
	public float BankDistance { get; set; }
    public float FlickerTime { get; set; }

    public EnergyManager()
    {
        TTScript.AddKeywordDelegate("SpawnEnergy", SpawnEnergyCB);

        mActiveEnergy   = new List<Energy>(EnergyBufferSize);
        mInactiveEnergy = new Stack<Energy>(EnergyBufferSize);

        for(int i=0; i<EnergyBufferSize; i++)
        {
            mInactiveEnergy.Push(new Energy());
        }
    }

    public void InitialiseLevel()
    {
        TTSetting setting = TTScript.Get("Energy");
        // Fills the scripted properties below from the "Energy" setting block; until this runs
        // they hold their type defaults.
        TTScript.ReadSettings(this, setting);
    }

    public void Update(float time)
    {
	    // Particles to remove are collected here and removed after the loop, because removing from
	    // mActiveEnergy inside the foreach would break its enumerator.
	    List<Energy> trash = new List<Energy>(64);
	    
	    PlayerShip player       = App.sGame.mPlayerShip;
	    float energyAttractDistSQ = player.EnergyAttractDistance*player.EnergyAttractDistance;

        foreach(Energy energy in mActiveEnergy)
        {
		    // A particle tied to a tree ignores the player and scenery and flies straight at the
		    // tree's head leaf at BankSpeed.
		    if (energy.mTerraformTree != null)
		        {
			        FloraLeaf leaf = energy.mTerraformTree.mHeadLeaf;
			        Vector2 leafPos = leaf.mStartPosition;
			        float angle = leaf.mSpriteDef.AttachmentAngle + leaf.mCurrentAngle;
			        Vector2 leafAngle = new Vector2(Tuna.TTMathf.Cos(angle), Tuna.TTMathf.Sin(angle));
			        Vector2 leafAngleRight = new Vector2(-leafAngle.y, leafAngle.x);
        			
			        // The attachment offset is scaled by how far the leaf has grown, so a leaf at
			        // length 5 of a target 10 shifts the target point by half the sprite's
			        // attachment offset.
			        float growthFactor = leaf.mCurrentLength / leaf.mTargetLength;
			        leafPos -= leafAngle * -leaf.mSpriteInstance.mAttachmentPoint.x * growthFactor;
			        leafPos -= leafAngleRight * leaf.mSpriteInstance.mAttachmentPoint.y * growthFactor;
			
			        Vector2 leafToEnergy    = leafPos - energy.mPosition;
        				
			        float distSQ = leafToEnergy.sqrMagnitude;
			        // Coming within BankDistance banks the amount and skips the integration and
			        // timer steps below.
			        if (distSQ < BankDistance*BankDistance)
			        {	// end of the line, bank energy and discard
				        App.sPlayerState.BankEnergy(energy.mAmount);
				       	trash.Add(energy);
				        continue;
			        }
	
			        float leafToEnergyDistance  = Tuna.TTUtils.FastSqr(distSQ);
			        // Normalised to a unit direction, so the velocity has magnitude BankSpeed
			        // whatever the distance.
			        leafToEnergy            = leafToEnergy / leafToEnergyDistance;
       			
			        // Update direction towards leaf
			        energy.mVelocity = leafToEnergy * BankSpeed;
		        }
		        else
		        {
			        // Energy is wandering, slow it down
			        float speedMax = energy.mSpeedMax;
			
			        // Update heading (and speed?) to avoid distance field
			        int radius = 512;
			        // Convert to distance field space, clamped inside
			        int dfXLeft = (int)energy.mPosition.x*radius/512;
			        // With radius 512 the scale is 512/512, so world coordinates map one to one
			        // onto distance field coordinates; the int cast applies to the coordinate
			        // before the multiply.
			        int dfYTop = (int)energy.mPosition.y*radius/512;
			        int value = DistanceField.GetDFCoordsClamped(dfXLeft, dfYTop);
			
			        // Only a particle on a value at or above the margin, in or near scenery,
			        // searches for a way out.
			        if (value >= DistanceFieldAvoidanceMargin)
			        {			
				        int i = 1;
				        float bestAngle = -1f;
				        do
				        {
					        // Sample corners pairwise circling around
					        int lowestSample = 255;
					        // Each pass checks the four diagonal corners at distance i, so the
					        // search spreads outward one ring per iteration until a low enough
					        // corner is found or i reaches radius.
					        int sampleLeftTop	= DistanceField.GetDFCoordsClamped(dfXLeft - i, dfYTop - i);
					        int sampleRightTop	= DistanceField.GetDFCoordsClamped(dfXLeft + i, dfYTop - i);
					        int sampleLeftBottom	= DistanceField.GetDFCoordsClamped(dfXLeft - i, dfYTop + i);
					        int sampleRightBottom	= DistanceField.GetDFCoordsClamped(dfXLeft + i, dfYTop + i);
					        i++;
					
					        // Picks the lowest of the four corners by pairwise comparison; ties
					        // between the two sides go to the right sample, and ties in the final
					        // pair go to the bottom one.
					        if (sampleLeftTop < sampleRightTop)
					        {
						        if (sampleLeftBottom < sampleRightBottom)
						        {
							        // we have sampleLeftTop and sampleLeftBottom
							        if (sampleLeftTop < sampleLeftBottom)
							        {
								        // Angles follow the (sin, -cos) direction used below: 7π/4
								        // gives about (-0.71, -0.71), toward the left-top corner
								        // that was chosen.
								        bestAngle = (float)(7*Math.PI/4);
								        lowestSample = sampleLeftTop;
							        }
							        else
							        {
								        bestAngle = (float)(5*Math.PI/4);
								        lowestSample = sampleLeftBottom;
							        }
						        }
						        else
						        {
							        // we have sampleLeftTop and sampleRightBottom
							        if (sampleLeftTop < sampleRightBottom)
							        {
								        bestAngle = (float)(7*Math.PI/4);
								        lowestSample = sampleLeftTop;
							        }
							        else
							        {
								        bestAngle = (float)(3*Math.PI/4);
								        lowestSample = sampleRightBottom;
							        }
						        }
					        }
					        else
					        {
						        if (sampleLeftBottom < sampleRightBottom)
						        {
							        // we have sampleRightTop and sampleLeftBottom
							        if (sampleRightTop < sampleLeftBottom)
							        {
								        // π/4 gives about (0.71, -0.71), toward the right-top
								        // corner; 3π/4 and 5π/4 likewise point right-bottom and
								        // left-bottom.
								        bestAngle = (float)(Math.PI/4);
								        lowestSample = sampleRightTop;
							        }
							        else
							        {
								        bestAngle = (float)(5*Math.PI/4);
								        lowestSample = sampleLeftBottom;
							        }
						        }
						        else
						        {
							        // we have sampleRightTop and sampleRightBottom
							        if (sampleRightTop < sampleRightBottom)
							        {
								        bestAngle = (float)(Math.PI/4);
								        lowestSample = sampleRightTop;
							        }
							        else
							        {
								        bestAngle = (float)(3*Math.PI/4);
								        lowestSample = sampleRightBottom;
							        }
						        }
					        }
					
					        // Stops at the first ring whose lowest corner is no higher than the
					        // current cell; otherwise the angle from the last ring checked is
					        // used.
					        if (lowestSample <= value && bestAngle >= 0)
					        {
						        // Use the direction of the lowest point
						        break;
					        }
				        }	while (i < radius);

				        // Arrive at the lowest point
				        energy.mVelocity += new Vector2(Tuna.TTMathf.Sin(bestAngle), -Tuna.TTMathf.Cos(bestAngle)) * Acceleration * time;
				        // While escaping scenery the braking below allows up to three times
				        // SpeedMax.
				        speedMax = SpeedMax*3f;
			        }

			        // Seek player?
			        if (player.IsAlive)
			        {
				        Vector2 energyToPlayer = player.mPosition - energy.mPosition;
				        float distSQ = energyToPlayer.sqrMagnitude;
				        // Attraction applies only while the player is alive and within
				        // EnergyAttractDistance; collection happens inside the smaller
				        // CollectRadius.
				        if (distSQ <= energyAttractDistSQ)
				        
				        {

					        if (distSQ < player.CollectRadius*player.CollectRadius)
					        {	// we have been collected, bank energy and discard
						        player.CollectEnergy(energy.mAmount);
						        trash.Add(energy);
						        continue;
					        }

					        // Override speedMax
					        speedMax = AttractSpeed;
					        // Seeking to cursor
					        float energyToCursorDistance = Tuna.TTUtils.FastSqr(distSQ);
					        energyToPlayer /= energyToCursorDistance;

					        // Modify direction
					        energy.mVelocity += energyToPlayer*AttractAcceleration*time;
				        }
			        }
				
		
			
	
			        // Apply braking to slow down
			        float vSQ = energy.mVelocity.sqrMagnitude;
			        // Braking applies only when speed exceeds this frame's cap; the direction is
			        // kept and only the magnitude shrinks.
			        if (vSQ > speedMax*speedMax)
			        {
				        float speedNew = Tuna.TTUtils.FastSqr(vSQ);
				        float tempFastSqrLastResult = speedNew;    // Copy the last result before clobbering it
				
				        // Iterate twice to get close enough
				        int fastSqrIterations = 2;
				        // Applies Braking at most twice, stopping early once under the cap: with
				        // speed 10, cap 4 and Braking 0.5 the speed goes 10, 5, 2.5.
				        while(fastSqrIterations-- != 0 && speedNew > speedMax)
				        {
					        speedNew *= Braking;
				        }

				        // our new speed is based on the amorphous speedCurrent, and our old direction is based on mVelocity.length()
				        energy.mVelocity /= tempFastSqrLastResult;
				        energy.mVelocity *= speedNew;
			        }
		        }

		        // Integrate position
		        energy.mPosition += energy.mVelocity*time;

                // Handle timer
                if (player.IsAlive && energy.mLifeTimer > 0)
                {
                    // Timers only run while the player is alive, and a timer at zero or below is
                    // never counted down, which keeps tree-bound particles alive until they bank.
                    energy.mLifeTimer -= time;

                    // Trash?
                    if (energy.mLifeTimer <= 0 )
                    {
                        trash.Add(energy);
                    }
                }
	    }
	
	    // Remove 'trash'
	    foreach(Energy energy in trash)
	    {
	        energy.Trash();
		    mActiveEnergy.Remove(energy);
		    mInactiveEnergy.Push(energy);
	    }
    }

    public void Render()
    {
        App.sDrawing.SetLayer(Drawing.Layers.ForegroundEnergy);

        foreach (Energy energy in mActiveEnergy)
        {
            // Handle flicker effect when about to die
            if ( energy.mLifeTimer > 0 && energy.mLifeTimer < FlickerTime )
            {
                // Toggle every update meaning the energy is only shown every other frame
                // No scaled with time, since at a refresh rate of 24 or below we will be
                // toggling the flicker all the time.
                energy.mFlickered = !energy.mFlickered;

                // Last frame we drew it, skip this frame
                if (energy.mFlickered)
                {
                    continue;
                }
            }

            // Amounts above 1 draw at full size; with SizeMin 2, SizeMax 6 and amount 0.5 the size
            // is 4, halved to 2.
            float visMagnitude = Tuna.TTMathf.Min(energy.mAmount, 1.0f);

            float scale = SizeMin + visMagnitude*(SizeMax - SizeMin);
            scale/=2.0f;

            Color colour = (energy.mTerraformTree == null) ? Colour : CollectColour;

            App.sDrawing.ParticleCircle((int)ResourceManager.Textures.ParticleGlow, energy.mPosition, scale, colour);
        }
    }

    public void TrashAll()
    {
        foreach (Energy energy in mActiveEnergy)
        {
            energy.Trash();
            mInactiveEnergy.Push(energy);
        }

        mActiveEnergy.Clear();
    }

	public Energy AddEnergy(Vector2 position, float amount)
    {
        // Don't add to level full of energy
        if (App.sPlayerState.IsLevelMax)
        {
            // Each AddEnergy overload returns null, and each spread returns, once the level's
            // energy is at maximum.
            return null;
        }

		float lifeTimer = LifeMin + ExtensionMethods.Randf(App.sRandom, LifeMax-LifeMin);
		return AddEnergy(position, amount, lifeTimer);
	}
	
	public Energy AddEnergy(Vector2 position, float amount, Flora terraformTree)
    {
        // Don't add to level full of energy
        if (App.sPlayerState.IsLevelMax)
        {
            return null;
        }

		// A timer of 0 keeps the particle alive until it banks into the tree; every particle the
		// amount is split into heads for the tree.
		int first = mActiveEnergy.Count;
		Energy newEnergy = AddEnergy(position, amount, 0);
		for (int i = first; i < mActiveEnergy.Count; i++)
			mActiveEnergy[i].mTerraformTree = terraformTree;
		return newEnergy;
	}
	
	public Energy AddEnergy(Vector2 position, float amount, float timer)
    {
        // Don't add to level full of energy
        if (App.sPlayerState.IsLevelMax)
        {
            return null;
		}

		// Amounts above 1 are broken into unit particles at random offsets around the position,
		// leaving the remainder for the returned particle: 3.5 becomes three particles of 1 and
		// one of 0.5.
		while (amount > 1)
		{
			AddEnergy(position + new Vector2(ExtensionMethods.Randf(App.sRandom, SizeMax*2) - SizeMax, ExtensionMethods.Randf(App.sRandom, SizeMax*2) - SizeMax), 1f, timer);
			amount -= 1;
		}

		Energy newEnergy = (mInactiveEnergy.Count > 0) ? mInactiveEnergy.Pop() : new Energy();
		mActiveEnergy.Add(newEnergy);

		float angle = ExtensionMethods.Randf(App.sRandom, (float)(2*Math.PI));
		float visMagnitude = SpeedMin + ExtensionMethods.Randf(App.sRandom, SpeedMax-SpeedMin);

		Vector2 velocity = new Vector2(TTMathf.Sin(angle), -TTMathf.Cos(angle)) * visMagnitude;
        newEnergy.Activate(position, velocity, visMagnitude, amount, timer);
        return newEnergy;
	}
	
	public void AddEnergySpread(Vector2 position, float amount, int particles, float radius)
    {
        // Don't add to level full of energy
        if (App.sPlayerState.IsLevelMax)
        {
            return;
		}

		// A timer of -1 tells the overload below to pick a fresh random lifetime for each
		// particle.
		AddEnergySpread(position, amount, particles, radius, -1);
	}
	
	public void AddEnergySpread(Vector2 position, float amount, int particles, float radius, float timer)
    {
        // Don't add to level full of energy
        if (App.sPlayerState.IsLevelMax)
        {
            return;
        }

		float timerCached = timer;

		particles = TTMathf.Max(1, particles);
		float[] particleAmounts = new float[particles];

		// Seemingly we add a random amount from each energy spread, but ensuring the total is still the same
		float minAmount = 0.1f;
		// Each share is 0.1 plus a random part scaled by amount/particles, then ratio rescales
		// them to sum to amount: for amount 10, shares drawn as 3 and 4 give ratio 10/7, about
		// 4.29 and 5.71.
		float maxAmount = amount/particles;
		float originalTotal = 0;
		int p;
		for ( p=0; p<particles; p++)
		{
			particleAmounts[p] = minAmount + ExtensionMethods.Randf(App.sRandom, maxAmount);
			originalTotal += particleAmounts[p];
		}

		float ratio = amount/originalTotal;
		for ( p=0; p<particles; p++)
		{
			Vector2 newPos;

			// Make sure it isn't spawned in the scenery
			int tryythis = 20;
			do
			{
				// The body runs at most 21 times; if every sample lands above the margin, the last
				// one is used anyway.
				newPos = position + new Vector2(ExtensionMethods.Range(App.sRandom, -radius, radius), ExtensionMethods.Range(App.sRandom, -radius, radius));
			}
            while (tryythis-- > 0 && DistanceField.GetPoint(newPos) > DistanceFieldAvoidanceMargin);

			if (timerCached == -1)
			{
				timer = LifeMin + ExtensionMethods.Randf(App.sRandom, LifeMax-LifeMin);
			}

			AddEnergy(newPos, particleAmounts[p]*ratio, timer);
		}
	}
	
	void SpawnEnergyCB(string[] parameters)
    {
		// Defaults
		Vector2 position = new Vector2(256, 256);
		float amount = 1.0f;
		float timer = 0.0f;
		Colony colony = null;
		bool randomPos = true;
		int particles = 1;
		float radius = 0;

		for (int i=0; i < parameters.Length; ++i)
		{
			string parameter = parameters[i];

			if ( string.Compare(parameter, "Position", true) == 0)
			{
				// Parameters are keyword and value pairs matched without regard to case; Position
				// consumes two values, and a failed parse leaves the target at zero.
				float.TryParse(parameters[++i], out position.x);
				float.TryParse(parameters[++i], out position.y);
				randomPos = false;
			}
			else if (string.Compare(parameter, "Amount", true) == 0)
			{
				float.TryParse( parameters[ ++i ], out amount);
				amount = Math.Max(0.1f, amount);
			}
			else if (string.Compare(parameter, "Colony", true) == 0)
			{
				colony = Colony.GetColony(parameters[ ++i ]);
			}
			else if (string.Compare(parameter, "Timer", true) == 0)
			{
				float.TryParse( parameters[ ++i ], out timer);
			}
			else if (string.Compare(parameter, "Particles", true) == 0)
			{
				int.TryParse( parameters[ ++i ], out particles);
			}
			else if (string.Compare(parameter, "Radius", true) == 0)
			{
				float.TryParse( parameters[ ++i ], out radius);
			}
			else
			{
				throw new Exception("Unknown Parameter:" + parameter);
			}
		}

		if (colony != null)
		{
			if (randomPos)
			{
				position = colony.GetEmptySpace();
			}
		}

		// The default timer of 0 never counts down in Update, so energy spawned without a Timer
		// lasts until collected; any count other than 1 goes through the spread, which raises
		// counts below 1 to one.
		if (particles == 1)
		{
			AddEnergy(position, amount, timer);
		}
		else
		{
			AddEnergySpread(position, amount, particles, radius, timer);
		}
	}
}
