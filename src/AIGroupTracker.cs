using System.Collections.Generic;
using ZalsaLix;
using Tuna;

/// <summary>
/// AIGroup - a local group of mobs.
/// </summary>
public class AIGroup
{
  public AIGroup()
  {
    // Static counter, so IDs are unique for the process and never reused.
    mUID = mUIDCount++;
    mEntities = new List<Entity>(DefaultGroupSize);
  }

  public void Add(Entity entity)
  {
    mEntities.Add(entity);
    // Keeps the back-reference in step so the entity can reach its group for group state changes.
    entity.mAIGroup = this;
  }

  public void Remove(Entity entity)
  {
    mEntities.Remove(entity);
    // The entity's group link is cleared even if it was not in this list.
    entity.mAIGroup = null;
  }

  /// <summary>
  /// Forces every living, unlocked member into state, skipping Exit and Enter hooks unless Change
  /// runs them.
  /// </summary>
  public void SetStateMachineState(AIState state)
  {
    foreach (Entity e in mEntities)
    {
      // Group members must be Vehicles or this cast throws.
      Vehicle v = (Vehicle)e;
      if (v.IsAlive && !v.mStateLocked)
        v.mStateMachine.Change(v.mStateMachineData, state);
    }
  }

  public int Count { get { return mEntities.Count; } }

  public static int DefaultGroupSize = 16;
  public static int mUIDCount = 1;

  public int mUID;

  public AIGroupTracker mAIGroupTracker;
  public List<Entity> mEntities;
}


/// <summary>
/// AIGroupTracker - tracks the groups of a spawner and scales its spawn rate by the active Flora count.
/// </summary>
public class AIGroupTracker
{
  public AIGroupTracker(int spawnMax)
  {
    mSpawnMax = spawnMax;
  }

  /// <summary>
  /// Sums all members across groups; entities never removed from a group still count toward
  /// mSpawnMax.
  /// </summary>
  public bool IsFull
  {
    get
    {
      // Count up the group spawn count
      int count = 0;
      foreach (AIGroup group in mGroupList)
        count += group.Count;

      return count >= mSpawnMax;
    }
  }

  /// <summary>
  /// bumpMax false re-adds Flora without raising the all-time maximum.
  /// </summary>
  public void AddFlora(Vector2 multiplierRange, bool bumpMax = true)
  {
    ++mFloraCount;

    if (bumpMax)
      ++mFloraCountMax;

    // Scale the spawn rate multiplier based on the current number of active Flora pieces
    // This allows e.g. Stoids to get more vicious if someone has taken out a lot of their Flora

    // Interpolate between min and max, taking into account that spawn rate needs to be at max when there are no Flora pieces active
    float normalisedFlora = mFloraCountMax > 1 ? (mFloraCount - 1) / (float)(mFloraCountMax - 1) : 1.0f;
    mSpawnRateMultiplier = TTMathf.Lerp(multiplierRange.x, multiplierRange.y, normalisedFlora);
  }

  public void RemoveFlora(Vector2 multiplierRange)
  {
    // At zero Flora the multiplier keeps its last value, that of a single remaining piece (x).
    if (--mFloraCount > 0)
    {
      // Interpolate between min and max, taking into account that spawn rate needs to be at max when there are no Flora pieces active
      float normalisedFlora = mFloraCountMax > 1 ? (mFloraCount - 1) / (float)(mFloraCountMax - 1) : 1.0f;
      mSpawnRateMultiplier = TTMathf.Lerp(multiplierRange.x, multiplierRange.y, normalisedFlora);
    }
  }

  /// <summary>
  /// Fills the first group with room before making another, so groups are packed in order.
  /// </summary>
  public AIGroup GetFreeGroup()
  {
    // Find a free spot in any of the groups
    foreach (AIGroup group in mGroupList)
      if (group.Count < Colony.GroupSizeMax) // Found a group with room in, return it
        return group;

    // Otherwise spawn a new group
    AIGroup newGroup = new AIGroup();
    mGroupList.Add(newGroup);
    newGroup.mAIGroupTracker = this;
    return newGroup; 
  }

  public int mSpawnMax;
  public List<AIGroup> mGroupList = new List<AIGroup>();
  public int mFloraCount;
  public int mFloraCountMax;
  public float mSpawnRateMultiplier;
}
