using System.Collections.Generic;
using ZalsaLix;
using Tuna;

/// <summary>
/// Per-vehicle runtime data: one slot per rule kind, so two rules of the same kind in one state
/// share and overwrite it.
/// </summary>
public class AIStateMachineData
{
  public AIStateMachineData(Vehicle vehicle)
  {
    mVehicle = vehicle;
  }

  public Vehicle mVehicle;
  public AIState mState;

  public AIRuleTimer.Data mTimerData = new AIRuleTimer.Data();
  public AIRulePlayerRange.Data mPlayerRangeData = new AIRulePlayerRange.Data();
  public AIRuleAttack.Data mAttackData = new AIRuleAttack.Data();
  public AIRuleExplode.Data mExplodeData = new AIRuleExplode.Data();
  public AIRuleRandom.Data mRandomData = new AIRuleRandom.Data();
}

/// <summary>
/// AIState - Defines a state for an AIStateMachine. This includes...
///         - mRules - AIRules used in this state. These are the transitions.
///         - mEvents - AIEvents used in this state. These can possibly perform transitions.
///         - Behaviour - state can be assigned a steering behaviour.
///         - Sprite - state can be assigned a sprite.
/// </summary>
public class AIState
{
  public AIState()
  {
    // Negative Drag marks it unset.
    Drag = -1.0f;
    mRules = new List<AIRule>(4);
    mEvents = new List<AIEvent>(4);
  }

  // Script access vars

  public string Name { get; set; }

  public string Behaviour { get; set; }

  public string TargetBehaviour { get; set; }

  public string Sprite { get; set; }

  public float SpeedMulti { get; set; }

  public float AccelerationMulti { get; set; }

  public float Drag { get; set; }

  // Game Engine

  public void Enter(AIStateMachineData stateMachineData)
  {
    // Every rule's Enter runs, so each rule's data is reset on entry.
    foreach (AIRule rule in mRules)
      rule.Enter(stateMachineData);
  }

  /// <summary>
  /// Returns the next state to transition to or null to stay in this state.
  /// </summary>
  public AIState Update(AIStateMachineData stateMachineData, float time)
  {
    // Check for state change
    foreach (AIRule rule in mRules)
    {
      // Rules run in list order and the first transition wins; later rules get no Update that
      // frame, so their timers do not tick.
      AIState nextState = rule.Update(stateMachineData, time);
      if (nextState != null)
        return nextState;
    }

    return null;
  }
 
  public void Exit(AIStateMachineData stateMachineData)
  {
    foreach (AIRule rule in mRules)
      rule.Exit(stateMachineData);
  }

  /// <summary>
  /// Called when this unit is attacked... return a new state to switch state, or null to do nothing
  /// </summary>
  public AIState OnAttacked(AIStateMachineData stateMachineData, Entity entity)
  {
    foreach (AIEvent rule in mEvents)
    {
      // The first event returning a state wins; later events are not told of the attack.
      AIState nextState = rule.OnAttacked(stateMachineData, entity);
      if (nextState != null)
        return nextState;
    }

    return null;
  }

  public AIState OnFloraAttacked(AIStateMachineData stateMachineData, Entity entity)
  {
    foreach (AIEvent rule in mEvents)
    {
      AIState nextState = rule.OnFloraAttacked(stateMachineData, entity);
      if (nextState != null)
        return nextState;
    }

    return null;
  }

  public void UpdateDebug(AIStateMachineData stateMachineData)
  {
    foreach (AIRule rule in mRules)
      rule.UpdateDebug(stateMachineData);
  }

  public void RenderDebug(AIStateMachineData stateMachineData)
  {
    foreach (AIRule rule in mRules)
      rule.RenderDebug(stateMachineData);
  }

  public List<AIRule> mRules; // Game Engine Use
  public List<AIEvent> mEvents; // Game Engine Use
}
