using Tuna;
using ZalsaLix;

/// <summary>
/// AIEvent - these define complex transitions for the AIStateMachine. These are basically the 'dumb AI'
/// behaviours.
/// </summary>
public class AIEvent
{
  public AIEventType mType;
  public AIState mNextState;

  // To Script
  public string NextState { get; set; }

  public virtual void Initialise(AIStateMachine stateMachine, AIState state)
  {
    // Resolve named state to pointer
    if (NextState != null)
    {
      // A missing name leaves mNextState null, so the event never changes state.
      stateMachine.mStates.TryGetValue(NextState, out mNextState);
      if (mNextState == null)
        TTDebug.Error("NextState:" + NextState + " does not exist. Referenced by event in State:" + state.Name);
    }
  }

  // Actual game engine stuff from here on...

  /// <summary>
  /// Called when this entity is attacked by another entity (be it a player, bot or particle)
  /// </summary>
  /// <param name="stateMachineData">The data</param>
  /// <param name="entity">The other entity</param>
  /// <returns>null if this does not effect the state, otherwise return the next state</returns>
  public virtual AIState OnAttacked(AIStateMachineData stateMachineData, Entity entity)
  {
    return null;
  }

  public virtual AIState OnFloraAttacked(AIStateMachineData stateMachineData, Entity entity)
  {
    return null;
  }
}

/// <summary>
/// AIEventOnAttacked - used to trigger a state change when attacked... by anyone or one particular opponent.
/// </summary>
public class AIEventOnAttacked : AIEvent
{
  // To Script
  public bool Group { get; set; }

  /// <summary>
  /// Unset means any attacker triggers; the name is hashed once here rather than on each attack.
  /// </summary>
  public string Attacker { set { mAttacker = new QuickHash(value); } }

  // Game Engine
  public override AIState OnAttacked(AIStateMachineData stateMachineData, Entity attacker)
  {
    if ((mAttacker == null) || (attacker.IsType(mAttacker, true)))
    {
      // Group changes are applied directly and null is returned, so this vehicle's own caller does
      // not change state again.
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

    return null;
  }

  private QuickHash mAttacker;
}

/// <summary>
/// AIEventOnFloraAttacked - used to trigger a state change when Flora is attacked... by anyone or one particular opponent.
/// </summary>
public class AIEventOnFloraAttacked : AIEvent
{
  // To Script
  public bool Group { get; set; }

  /// <summary>
  /// Unset means any attacker of the Flora triggers the change.
  /// </summary>
  public string Attacker { set { mAttacker = new QuickHash(value); } }

  // Game Engine
  public override AIState OnFloraAttacked(AIStateMachineData stateMachineData, Entity attacker)
  {
    if ((mAttacker == null) || (attacker.IsType(mAttacker, true)))
    {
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

    return null;
  }

  private QuickHash mAttacker;
}
