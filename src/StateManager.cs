using System.Collections.Generic;

/// <summary>
/// The game's flag store and event bus: each StateID holds a bool, and every Set tells that ID's
/// observers, even when the value does not change, because events such as PlayerLevelUp or an
/// artifact tap are sent by setting the same value again.
/// </summary>
public class StateManager
{
    public enum StateID
    {
        PlayerPause,
        PlayerLevelMap,
        PlayerDocking,
        PlayerDockingAvailable,
        PlayerPortal,
        PlayerPortalAvailable,
        PlayerTerraform,
        PlayerTerraformAvailable,
        PlayerTerraformBanked,
        PlayerLevelUp,
        PlayerEnterLevel,
        PlayerHealth,
        PlayerDiscoveredColony,
        PlayerConqueredColony,
        PlayerFireControl,
        PlayerTargetTrees,
        PlayerTargetEnemies,
        PlayerArtifactLoadout,
        PlayerArtifactsEquipped,

        // Activation of slots 0 to 4: a slot button sets PlayerArtifactRocket + slot and
        // PlayerState activates on PlayerArtifact1 to 5, so both names are the same five flags.
        PlayerArtifact1,
        PlayerArtifact2,
        PlayerArtifact3,
        PlayerArtifact4,
        PlayerArtifact5,

        // Whether slots 0 to 4 are filled: the artifact panel sets PlayerArtifact1Available to
        // 5Available and the slot buttons read PlayerArtifactRocketAvailable + slot. These are kept
        // apart from the activation flags, so committing a loadout does not fire the artifacts.
        PlayerArtifact1Available,
        PlayerArtifact2Available,
        PlayerArtifact3Available,
        PlayerArtifact4Available,
        PlayerArtifact5Available,

        // Aliases come last: a member after one would count on from the aliased value.
        PlayerArtifactRocket = PlayerArtifact1,
        PlayerArtifactRocketAvailable = PlayerArtifact1Available,
    }

    private Dictionary<StateID, bool> m_Values = new Dictionary<StateID, bool>();
    private Dictionary<StateID, Delegate_StateValueObserver> m_Observers = new Dictionary<StateID, Delegate_StateValueObserver>();

    public void Set(StateID id, bool value)
    {
        m_Values[id] = value;

        Delegate_StateValueObserver observers;
        if (m_Observers.TryGetValue(id, out observers) && observers != null)
        {
            observers(value);
        }
    }

    /// <summary>
    /// The value boxed, as observers receive it; an ID never set reads false.
    /// </summary>
    public object Get(StateID id)
    {
        return GetBool(id);
    }

    public bool GetBool(StateID id)
    {
        bool value;
        return m_Values.TryGetValue(id, out value) && value;
    }

    public void AddObserver(StateID id, Delegate_StateValueObserver observer)
    {
        Delegate_StateValueObserver observers;
        m_Observers.TryGetValue(id, out observers);
        m_Observers[id] = observers + observer;
    }

    public void RemoveObserver(StateID id, Delegate_StateValueObserver observer)
    {
        Delegate_StateValueObserver observers;
        if (m_Observers.TryGetValue(id, out observers))
        {
            m_Observers[id] = observers - observer;
        }
    }
}
