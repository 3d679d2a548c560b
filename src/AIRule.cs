using Tuna;
using System;
using System.Collections.Generic;
using ZalsaLix;

/// <summary>
/// AIRule - these define complex transitions for the AIStateMachine. These are basically the 'dumb AI'
/// behaviours.
/// </summary>
public class AIRule
{
  public AIRuleType mType;
  public AIState mNextState;

  // To Script
  public string NextState { get; set; }

  public virtual void Initialise(AIStateMachine stateMachine, AIState state)
  {
    // Resolve named state to pointer
    if (NextState != null)
    {
      // TryGetValue leaves mNextState null when the name is missing; the rule then transitions to
      // null, meaning no change.
      stateMachine.mStates.TryGetValue(NextState, out mNextState);
      if (mNextState == null)
        TTDebug.Error("NextState:" + NextState + " does not exist. Referenced by rule in State:" + state.Name);
    }
  }

  // Actual game engine stuff from here on...

  public virtual void Enter(AIStateMachineData stateMachineData)
  { }

  // Return null to continue in the current state, otherwise the state to change to
  public virtual AIState Update(AIStateMachineData stateMachineData, float time)
  {
    return null;
  }

  public virtual void Exit(AIStateMachineData stateMachineData)
  { }

  public virtual void UpdateDebug(AIStateMachineData stateMachineData)
  { }

  public virtual void RenderDebug(AIStateMachineData stateMachineData)
  { }
}


/// <summary>
/// AIRuleTimer - returns true once a certain amount of time has passed.
/// </summary>
public class AIRuleTimer : AIRule
{
  public class Data
  {
    public float mTime;
  }

  // To Script
  public float Timer { get; set; }

  // Game Engine

  public override void Enter(AIStateMachineData stateMachineData)
  {
    // Countdown restarts on every entry into the state.
    stateMachineData.mTimerData.mTime = Timer;
  }

  public override AIState Update(AIStateMachineData stateMachineData, float time)
  {
    stateMachineData.mTimerData.mTime -= time;

    // Strictly below zero, so Timer 0 still fires on the first update after any positive time.
    if (stateMachineData.mTimerData.mTime < 0.0f)
      return mNextState;

    return null;
  }

  public override void UpdateDebug(AIStateMachineData stateMachineData)
  {
    stateMachineData.mVehicle.StatRecordLine("~Cy~[Timer] ~Cg~Time:~Cw~{0:F2}", stateMachineData.mTimerData.mTime);
  }
}


/// <summary>
/// AIRulePlayerRange - triggers when the player is in/out range...
/// </summary>
public class AIRulePlayerRange : AIRule
{
  public class Data
  {
    public float mThinkTime;
    public float mDelayTime;
    public float mCoolDown;
  }

  public AIRulePlayerRange()
  {
    // Negative means use the vehicle's shared think flag instead of a private timer.
    ThinkTimer = -1.0f;
  }

  // To Script

  public float ThinkTimer { get; set; }
  public bool Group { get; set; }
  public bool UnanimousGroup { get; set; }
  public float Delay { get; set; }
  public float CoolDown { get; set; }
  public bool IgnoreArtifacts { get; set; }

  /// <summary>
  /// Whichever of LessThan and GreaterThan is set last decides the direction; the squared range
  /// avoids a square root per check.
  /// </summary>
  public float LessThan { set { mLessThan = true; mRange = value; mRangeSq = value * value; } }
  public float GreaterThan { set { mLessThan = false; mRange = value; mRangeSq = value * value; } }

  // Game Engine

  public override void Enter(AIStateMachineData stateMachineData)
  {
    if (ThinkTimer >= 0.0f)
      stateMachineData.mPlayerRangeData.mThinkTime = App.sRandom.Randf(ThinkTimer);

    stateMachineData.mPlayerRangeData.mDelayTime = Delay;
    stateMachineData.mPlayerRangeData.mCoolDown = CoolDown;
  }

  public override AIState Update(AIStateMachineData stateMachineData, float time)
  {
    // Tick down any cool down, if config wants the cool down to be relative to think time, mThinkTime, just set it at the same time as pulling it down
    stateMachineData.mPlayerRangeData.mCoolDown = TTMathf.Max(stateMachineData.mPlayerRangeData.mCoolDown - time, 0.0f);

    // Check we're not in the initial delay at the moment
    if (stateMachineData.mPlayerRangeData.mDelayTime > 0.0f)
    {
      stateMachineData.mPlayerRangeData.mDelayTime -= time;
      // No range checks happen until the delay has run out.
      return null;
    }

    bool checkSeek = false;
    if (ThinkTimer < 0)
    {
      // Just use the Vehicles general think timer
      checkSeek = stateMachineData.mVehicle.mThink;
    }
    else
    {
      // Check with own think timer
      stateMachineData.mPlayerRangeData.mThinkTime -= time;
      if (stateMachineData.mPlayerRangeData.mThinkTime < 0.0f)
      {
        checkSeek = true;
        stateMachineData.mPlayerRangeData.mThinkTime = ThinkTimer;
      }
    }

    if (checkSeek)
    {
      // Reset to full on every think; the old value is passed on so a transition is only allowed
      // once it has reached zero.
      float coolDown = stateMachineData.mPlayerRangeData.mCoolDown;
      stateMachineData.mPlayerRangeData.mCoolDown = CoolDown;

      AIState newState = null;

      Entity target = App.sGame.mPlayerShip;
      // The player ship is checked first; artifacts are tried only if it gives no transition.
      if (SeekTarget(stateMachineData, target, coolDown, ref newState))
        return newState;

      // Check for artifacts (they are kind of permanent player target replacements)
      if (!IgnoreArtifacts)
      {
        foreach (Artifact artifact in App.sArtifactManager.mAffectBehaviour)
        {
          if (artifact.Affects(stateMachineData.mVehicle.mTypeID) && (artifact.BehaviourAffect == Artifact.BehaviourAffects.Attract))
          {
            if (SeekTarget(stateMachineData, artifact.mMob, coolDown, ref newState))
              return newState;
          }
        }
      }
    }

    return null;
  }

  /// <summary>
  /// True when a transition occurred; for group changes nextState stays null since the group was
  /// already switched.
  /// </summary>
  public bool SeekTarget(AIStateMachineData stateMachineData, Entity target, float coolDown, ref AIState nextState)
  {
    if (target.IsTargetable)
    {
      if (UnanimousGroup && stateMachineData.mVehicle.mAIGroup != null)
      {
        // CHECK ALL GROUP MEMBERS ARE IN RANGE

        // No members in the group can break off and do something else... groups should be small (like 4 or so)
        List<Entity> entities = stateMachineData.mVehicle.mAIGroup.mEntities;
        foreach (Entity entity in entities)
        {
          Vehicle groupMember = (Vehicle)entity;
          // Dead members are ignored, so one lagging live member blocks the whole group.
          if (groupMember.IsAlive && !CheckRange(stateMachineData, groupMember, target))
            return false;
        }

        // All in range, check the CoolDown
        stateMachineData.mPlayerRangeData.mCoolDown = coolDown;

        if (stateMachineData.mPlayerRangeData.mCoolDown <= 0.0f)
        {
          // Set the entire group to the new state
          stateMachineData.mVehicle.mAIGroup.SetStateMachineState(mNextState);
          return true;
        }
      }
      else
      {
        // Check range as normal
        if (CheckRange(stateMachineData, stateMachineData.mVehicle, target))
        {
          if (Group && stateMachineData.mVehicle.mAIGroup != null)
          {
            // Change state for all entities in this group

            stateMachineData.mPlayerRangeData.mCoolDown = coolDown;

            if (stateMachineData.mPlayerRangeData.mCoolDown <= 0.0f)
            {
              // Set the entire group to the new state
              stateMachineData.mVehicle.mAIGroup.SetStateMachineState(mNextState);
              return true;
            }
          }
          else
          {
            stateMachineData.mPlayerRangeData.mCoolDown = coolDown;

            if (stateMachineData.mPlayerRangeData.mCoolDown <= 0.0f)
            {
              // Just for us thanks
              nextState = mNextState;
              return true;
            }
          }
        }
      }
    }

    return false;
  }

  /// <summary>
  /// Side effect: resets the think timer of a vehicle in the same state, so group members checked
  /// here do not repeat the test straight away.
  /// </summary>
  private bool CheckRange(AIStateMachineData stateMachineData, Vehicle vehicle, Entity target)
  {
    bool check = true;

    // It's thinking so lets set this vehicles own think time
    if (vehicle.mStateMachineData.mState == stateMachineData.mState)
      vehicle.mStateMachineData.mPlayerRangeData.mThinkTime = ThinkTimer;

    Vector2 delta = target.mPosition - vehicle.mPosition;
    float distanceSq = delta.sqrMagnitude;

    if (distanceSq < mRangeSq)
    {
      // Zero field of view means all-round sight, so no angle test.
      if (vehicle.mFieldOfView != 0.0f)
      {
        // Only check angle if we are some distance from the target, because fast objects may think 
        // they are in range priory so will bounce back then next frame. The is just a bold hack.
        float fudgeDistance = vehicle.Radius + target.Radius;
        fudgeDistance *= fudgeDistance; // Sq
        // Inside touching distance the angle test is skipped, so a target overlapping the vehicle
        // always counts as seen.
        if (distanceSq > fudgeDistance)
        {
          float distance = TTUtils.FastSqr(distanceSq);
          Vector2 toTarget = delta / distance;

          // Forward is (sin, -cos) of pitch, so pitch 0 faces negative y.
          Vector2 forward = new Vector2(TTMathf.Sin(vehicle.VisiblePitch), -TTMathf.Cos(vehicle.VisiblePitch));

          float cosAngleBetween = Vector2.Dot(forward, toTarget);

          // Compared with the cosine, e.g. 90 degrees field of view gives cos 45 degrees, about
          // 0.707.
          if (cosAngleBetween < vehicle.mCosHalfFieldOfView)
            check = false;
        }
      }

      if (vehicle.LineOfSight && !DistanceField.LineOfSight(vehicle.mPosition, target.mPosition))
        check = false;
    }
    else
      check = false;

    if (!mLessThan)
      check = !check;

    return check;
  }

  public override void UpdateDebug(AIStateMachineData stateMachineData)
  {
    stateMachineData.mVehicle.StatRecord("~Cy~[PlayerRange] ~Cg~Time:~Cw~{0,2:F2}", stateMachineData.mPlayerRangeData.mThinkTime);

    if (stateMachineData.mPlayerRangeData.mCoolDown > 0.0f)
      stateMachineData.mVehicle.StatRecord(" ~Cg~CoolDown:~Cw~{0,2:F2}", stateMachineData.mPlayerRangeData.mCoolDown);

    if (stateMachineData.mPlayerRangeData.mDelayTime > 0.0f)
      stateMachineData.mVehicle.StatRecord(" ~Cg~Delay:~Cw~{0,1:F2}", stateMachineData.mPlayerRangeData.mDelayTime);

    stateMachineData.mVehicle.StatRecordLine("");
  }

  public override void RenderDebug(AIStateMachineData stateMachineData)
  {
    // No point rendering if we're in a delay anyhow
    if (stateMachineData.mPlayerRangeData.mDelayTime > 0.0f)
      return;

    Vehicle vehicle = stateMachineData.mVehicle;

    App.sDrawing.SetLayer(Drawing.Layers.ForegroundDebugFg);

    Color color;
    if (mLessThan)
      color = Color.green;
    else
      color = Color.red;
    color.a = 0.3f;

    float angle = vehicle.VisiblePitch - vehicle.mFieldOfView * 0.5f;
    App.sDrawing.DebugLine(vehicle.mPosition, vehicle.mPosition + new Vector2(TTMathf.Sin(angle), -TTMathf.Cos(angle)) * mRange, color, Drawing.CoordSystems.Game);

    if (vehicle.mFieldOfView != 0.0f)
    {
      angle += vehicle.mFieldOfView;
      App.sDrawing.DebugLine(vehicle.mPosition, vehicle.mPosition + new Vector2(TTMathf.Sin(angle), -TTMathf.Cos(angle)) * mRange, color, Drawing.CoordSystems.Game);
    }
  }

  private float mRange;
  private float mRangeSq;
  private bool mLessThan;
}


/// <summary>
/// AIRuleAttack - handles the cool off at the start of an attack state.
/// </summary>
public class AIRuleAttack : AIRule
{
  public class Data
  {
    public float mAttackTime;
  }

  public AIRuleAttack()
  {
    // Negative means use the vehicle's own attack timer, which carries across state changes.
    AttackTimer = -1.0f;
  }

  // To Script
  public float AttackTimer { get; set; }

  public override void Enter(AIStateMachineData stateMachineData)
  {
    // Reset Attack timer outside of attacking state
    if (AttackTimer >= 0.0f)
      stateMachineData.mAttackData.mAttackTime = AttackTimer;
  }

  public override AIState Update(AIStateMachineData stateMachineData, float time)
  {
    bool doAttack;

    if (AttackTimer < 0.0f)
    {
      // Use the Vehicles own attack timer
      doAttack = stateMachineData.mVehicle.mAttackTime <= 0.0f;
    }
    else
    {
      // Not lowered below zero while waiting, so a failed attack only adds a short retry delay.
      if (stateMachineData.mAttackData.mAttackTime > 0.0f)
        stateMachineData.mAttackData.mAttackTime -= time;

      doAttack = stateMachineData.mAttackData.mAttackTime <= 0.0f;
    }

    if (doAttack)
    {
      if (App.sDebugGameOptions.Peacetime || stateMachineData.mVehicle.TryAttack(time))
      {
        // Adding the interval instead of resetting keeps overshoot, holding the average rate
        // steady.
        if (AttackTimer < 0.0f)
          stateMachineData.mVehicle.mAttackTime += stateMachineData.mVehicle.AttackTimer;
        else
          stateMachineData.mAttackData.mAttackTime += AttackTimer;
      }
      else
      {
        if (AttackTimer < 0.0f)
          stateMachineData.mVehicle.mAttackTime += TTMathf.Min(0.01f, stateMachineData.mVehicle.AttackTimer);
        else
          stateMachineData.mAttackData.mAttackTime += TTMathf.Min(0.01f, AttackTimer);
      }
    }

    return null;
  }

  public override void UpdateDebug(AIStateMachineData stateMachineData)
  {
    stateMachineData.mVehicle.StatRecordLine("~Cy~[Attack] ~Cg~Time:~Cw~{0:F2}", stateMachineData.mAttackData.mAttackTime);
  }

  public override void RenderDebug(AIStateMachineData stateMachineData)
  {
    Vehicle vehicle = stateMachineData.mVehicle;

    App.sDrawing.SetLayer(Drawing.Layers.ForegroundDebugFg);

    Color color = Color.yellow;

    float angle = vehicle.VisiblePitch - vehicle.mFieldOfView * 0.5f;
    App.sDrawing.DebugLine(vehicle.mPosition, vehicle.mPosition + new Vector2(TTMathf.Sin(angle), -TTMathf.Cos(angle)) * vehicle.mAttackRange, color, Drawing.CoordSystems.Game);

    if (vehicle.mFieldOfView != 0.0f)
    {
      angle += vehicle.mFieldOfView;
      App.sDrawing.DebugLine(vehicle.mPosition, vehicle.mPosition + new Vector2(TTMathf.Sin(angle), -TTMathf.Cos(angle)) * vehicle.mAttackRange, color, Drawing.CoordSystems.Game);
    }
  }
}


/// <summary>
/// AIRuleExplode - Blows the Mob up!
/// </summary>
public class AIRuleExplode : AIRule
{
  public class Data
  {
    public float mTime;
  }

  // To Script
  
  public float Timer { get; set; }
  public bool Scenery { get; set; }

  public override void Enter(AIStateMachineData stateMachineData)
  {
    // In Scenery mode the timer is unused; the vehicle explodes whenever it is inside scenery.
    if (!Scenery)
    {
      stateMachineData.mExplodeData.mTime = Timer;

      // If zero, do it right away
      if (Timer == 0.0f)
      {
        if (stateMachineData.mVehicle.IsAlive)
          stateMachineData.mVehicle.Explode();
      }
    }
  }

  public override AIState Update(AIStateMachineData stateMachineData, float time)
  {
    if (Scenery)
    {
      if (DistanceField.IsInScenery(stateMachineData.mVehicle.mPosition, 0.0f))
      {
        // No alive check here, so this may be called on every update while inside scenery.
        stateMachineData.mVehicle.Explode();
      }
    }
    else
    {
      stateMachineData.mExplodeData.mTime -= time;
      if (stateMachineData.mExplodeData.mTime < 0.0f)
      {
        // Explode on a defined interval e.g. Infect
        if (stateMachineData.mVehicle.IsAlive)
        {
          // Restart the timer for the next interval
          stateMachineData.mExplodeData.mTime = Timer;
          stateMachineData.mVehicle.Explode();
        }
      }
    }

    return null;
  }

  public override void UpdateDebug(AIStateMachineData stateMachineData)
  {
    if (Scenery)
      stateMachineData.mVehicle.StatRecordLine ("~Cy~[Expode] ~Cw~Scenery");
    else
      stateMachineData.mVehicle.StatRecordLine("~Cy~[Expode] ~Cg~Time:~Cw~{0:F2}", stateMachineData.mExplodeData.mTime);
  }
}


/// <summary>
/// AIRuleRandom - Semi random change to a new state, chance is rolled twice per update
/// </summary>
public class AIRuleRandom : AIRule
{
  public class Data
  {
  }

  public override AIState Update(AIStateMachineData stateMachineData, float time)
  {
    // Double roll!

    for (int i = 2; i-- != 0; )
    {
      if (Chance > App.sRandom.Randf(1.0f))
      {
        // A group change does not return, so the second roll can switch the group again.
        if (Group && stateMachineData.mVehicle.mAIGroup != null)
        {
          // Set the entire group to the new state
          stateMachineData.mVehicle.mAIGroup.SetStateMachineState(mNextState);
        }
        else
        {
          // Just for us thanks
          return mNextState;
        }

      }
    }

    return null;
  }

  // To Script
  public float Chance { get; set; }
  public bool Group { get; set; }

}
