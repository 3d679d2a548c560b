/*
 * Builds finite state machines from the AI.cfg script and runs them on per-vehicle data. Loading
 * works in two passes. Keyword callbacks registered by InitialiseApp build machines, states, rules
 * and events in script order. LoadGameConfiguration then resolves each rule's and event's
 * NextState name to a state object. At run time one machine is shared by every vehicle using it,
 * and all mutable progress lives in the AIStateMachineData passed to each call. Every transition
 * runs the old state's Exit, then the new state's Enter.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Tuna;

public class AIStateMachine
{
    /// <summary>
    /// All loaded machines, keyed by the name given to AddAIStateMachine; a duplicate name throws.
    /// </summary>
    private static Dictionary<string, AIStateMachine>	sStateMachines;

    /// <summary>
    /// Parse cursors: AddAIState attaches to the most recent machine, and AddAIRule/AddAIEvent
    /// attach to the most recent state, so script lines must come in machine, state, rule/event
    /// order.
    /// </summary>
    private static AIStateMachine						sCurrentStateMachine;
    private static AIState								sCurrentState;

    public string mName;
    public AIState mInitialState;

    public Dictionary<string, AIState> mStates;

    public AIStateMachine(string name)
    {
        mName		= name;
        mStates     = new Dictionary<string, AIState>(4);
    }

    /// <summary>
    /// Must run before LoadGameConfiguration, because that method clears sStateMachines without
    /// creating it.
    /// </summary>
    public static void InitialiseApp()
    {
        TTScript.AddKeywordDelegate("AddAIStateMachine",    AddAIStateMachineCB);
        TTScript.AddKeywordDelegate("AddAIState",           AddAIStateCB);
        TTScript.AddKeywordDelegate("AddAIRule",            AddAIRuleCB);
        TTScript.AddKeywordDelegate("AddAIEvent",           AddAIEventCB);

        sStateMachines = new Dictionary<string, AIStateMachine>(16);
    }

    public static void LoadGameConfiguration()
    {
        // Reloading discards every previously loaded machine before the script is parsed again.
        sStateMachines.Clear();
        sCurrentStateMachine = null;
        App.sGlobalParser.Load("/Application/Settings/AI.cfg", false);

        // Name resolution must wait until the whole file is parsed, so that a rule may name a
        // state defined later in the script.
        foreach (var stateMachine in sStateMachines.Values)
        {
            foreach (var state in stateMachine.mStates.Values)
            {
                foreach (var rule in state.mRules)
                {
                    rule.Initialise(stateMachine, state);
                }

                foreach (var behaviourEvent in state.mEvents)
                {
                    behaviourEvent.Initialise(stateMachine, state);
                }
            }
            // After resolution the name table is dropped. States stay reachable only through
            // mInitialState and the resolved mNextState references.
            stateMachine.mStates = null;
        }
    }

    public void Start(AIStateMachineData stateMachineData)
    {
        Start(stateMachineData, mInitialState);
    }

    /// <summary>
    /// Start enters a state without running any Exit, so it suits a vehicle that has no current
    /// state yet.
    /// </summary>
    public void Start(AIStateMachineData stateMachineData, AIState state)
    {
        Enter(stateMachineData, state);
    }

    private void Enter(AIStateMachineData stateMachineData, AIState state)
    {
        if (state != null)
        {
            // mState is set before the rules' Enter runs, so rules that compare against the
            // current state (such as the player range check) already see the new one.
            stateMachineData.mState = state;
            state.Enter(stateMachineData);
            stateMachineData.mVehicle.ReadAIStateConfig(state);
        }
        else
        {
            // On a null target only an error is logged; mState is left unchanged.
            TTDebug.Error(stateMachineData.mState + " is trying to change to a non existent state!");
        }
    }

    public bool Update(AIStateMachineData stateMachineData, float time)
    {
        if (stateMachineData.mState != null)
        {
            // The first rule in the state's list that returns a state wins, and the rest are not
            // asked this update.
            AIState newState = stateMachineData.mState.Update(stateMachineData, time);
            if (newState != null)
            {
                Exit(stateMachineData);
                Enter(stateMachineData, newState);
                // True tells the caller a transition happened this update.
                return true;
            }
        }
        return false;
    }

    private void Exit(AIStateMachineData stateMachineData)
    {
        if (stateMachineData.mState != null)
        {
            stateMachineData.mState.Exit(stateMachineData);
        }
    }

    /// <summary>
    /// Forces a transition whatever the rules say; group-wide changes from rules and events arrive
    /// here for each living, unlocked member.
    /// </summary>
    public void Change(AIStateMachineData stateMachineData, AIState state)
    {
        Exit(stateMachineData);
        Enter(stateMachineData, state);
    }

    public bool OnAttacked(AIStateMachineData stateMachineData, Entity entity)
    {
        if (stateMachineData.mState != null)
        {
            // An event that switched its whole group returns null here, so this method reports
            // false even though this vehicle's state may already have changed through Change.
            AIState newState = stateMachineData.mState.OnAttacked(stateMachineData, entity);
            if (newState != null)
            {
                Exit(stateMachineData);
                Enter(stateMachineData, newState);
                return true;
            }
        }
        return false;
    }

    public bool OnFloraAttacked(AIStateMachineData stateMachineData, Entity entity)
    {
        if (stateMachineData.mState != null)
        {
            AIState newState = stateMachineData.mState.OnFloraAttacked(stateMachineData, entity);
            if (newState != null)
            {
                Exit(stateMachineData);
                Enter(stateMachineData, newState);
                return true;
            }
        }
        return false;
    }

    public void UpdateDebug(AIStateMachineData stateMachineData)
    {
        if (stateMachineData.mState != null)
        {
            stateMachineData.mVehicle.StatRecordLine("~Cg~AI:~Cw~{0} ~Cg~State:~Cw~{1}", mName, stateMachineData.mState.Name);
            stateMachineData.mState.UpdateDebug(stateMachineData);
        }
    }

    public void RenderDebug(AIStateMachineData stateMachineData)
    {
        if (stateMachineData.mState != null)
        {
            stateMachineData.mState.RenderDebug(stateMachineData);
        }
    }

    /// <summary>
    /// Returns null for an unknown name.
    /// </summary>
    public static AIStateMachine GetAIStateMachine(string name)
    {
        AIStateMachine stateMachine;
        sStateMachines.TryGetValue(name, out stateMachine);
        return stateMachine;
    }

//=============================================================================
// Scriptable Properties Setup
//=============================================================================

    private static void AddAIStateMachineCB(string[] parameters)
    {
        string name = parameters[0];
        if (!sStateMachines.ContainsKey(name))
        {
            sCurrentStateMachine = new AIStateMachine(name);
            sStateMachines.Add(name, sCurrentStateMachine);
        }
        else
        {
            // Redefining a machine name is treated as a script error, not an overwrite.
            throw new Exception("AIStateMachine already defined:" + name);
        }
    }

    private static void AddAIStateCB(string[] parameters)
    {
        sCurrentState = new AIState();

        try 
        {
            Type type = sCurrentState.GetType();
            int length = parameters.Length;
            // Parameters are read as name/value pairs, with the loop advancing i twice per pair.
            // With an odd count the last index runs past the end, and the exception is rethrown
            // below as a syntax error.
            for (int i = 0; i < length; ++i)
            {
                string propName = parameters[i++];
                string propVal  = parameters[i];
                if (propName != "")
                {
                    PropertyInfo info = type.GetProperty(propName);
                    TTScript.ReadProperty(sCurrentState, info, propVal);
                }
            }
        }
        catch (Exception e) 
        { 
            throw new Exception("AIState syntax error:" + sCurrentState.Name + " " + e.Message); 
        }

        // The first state declared in a machine becomes its initial state.
        if (sCurrentStateMachine.mInitialState == null)
        {
            sCurrentStateMachine.mInitialState = sCurrentState;
        }

		if (!sCurrentStateMachine.mStates.ContainsKey(sCurrentState.Name))
		{
            sCurrentStateMachine.mStates.Add(sCurrentState.Name, sCurrentState);
		}
		else
		{
			throw new Exception("AIState already defined:" + sCurrentState.Name);
		}
    }

    private static void AddAIRuleCB(string[] parameters)
    {
        // Example: {"Type","Timer","Timer","2.5","NextState","Chase"} matches "Type"
        // case-insensitively and creates an AIRuleTimer. It blanks that pair, then the second loop
        // sets Timer to 2.5 and NextState to "Chase".
        AIRule aiRule	= null;

        int length = parameters.Length;
        for (int i = 0; i < length; ++i)
        {
            string propName = parameters[i];
            if (string.Compare(propName, "Type", true) == 0)
            {
                string type = parameters[i + 1];
                string sType = "AIRule" + type;

				try
				{
					// The rule class is found by prefixing the script name, so it must be a type
					// named AIRule<Type> that Type.GetType can find. It also needs a matching
					// AIRuleType member, or the type error below is thrown.
					Type ruleType = Type.GetType(sType);
		            aiRule = (AIRule)Activator.CreateInstance(ruleType);
					aiRule.mType = (AIRuleType)Enum.Parse(typeof(AIRuleType), type, true);
				}
				catch (Exception)
				{
					throw new Exception("AIRule type error:" + type + " in State: " + sCurrentState.Name);
				}

                // Zero out that parameter name and value
                parameters[i] = "";
                // Blanking the Type pair makes the property loop skip it, since empty names are
                // ignored.
                parameters[i + 1] = "";
                break;
            }
        }

        // Reached when no "Type" parameter was given.
        if (aiRule == null)
        {
            throw new Exception("AIRule syntax error in State:" + sCurrentState.Name);
        }

        try
        {
            Type type = aiRule.GetType();
            length = parameters.Length;
            for (int i = 0; i < length; ++i)
            {
                string propName = parameters[i++];
                string propVal  = parameters[i];
                if (propName != "")
                {
                    PropertyInfo info = type.GetProperty(propName);
                    TTScript.ReadProperty(aiRule, info, propVal);
                }
            }
        }
        catch (Exception e)
        {
            throw new Exception("AIRule syntax error in State:" + sCurrentState.Name + " " + e.Message);
        }

        // The rule is appended, so script order decides which rule gets first say in
        // AIState.Update.
        sCurrentState.mRules.Add(aiRule);
    }

    private static void AddAIEventCB(string[] parameters)
    {
        AIEvent aiEvent = null;

        int length = parameters.Length;
        for (int i = 0; i < length; ++i)
        {
            string propName = parameters[i];
            if (string.Compare(propName, "Type", true) == 0)
            {
                string type = parameters[i + 1];
                // Same scheme as rules: "Type" selects class AIEvent<Type> and an AIEventType
                // member, and the other pairs set properties on the new instance.
                string sType = "AIEvent" + type;

                try
                {
                    Type ruleType = Type.GetType(sType);
                    aiEvent = (AIEvent)Activator.CreateInstance(ruleType);
                    aiEvent.mType = (AIEventType)Enum.Parse(typeof(AIEventType), type, true);
                }
                catch (Exception)
                {
                    throw new Exception("AIEvent type error:" + type + " in State: " + sCurrentState.Name);
                }

                // Zero out that parameter name and value
                parameters[i] = "";
                parameters[i + 1] = "";
                break;
            }
        }

        if (aiEvent == null)
        {
            throw new Exception("AIEvent syntax error in State:" + sCurrentState.Name);
        }

        try
        {
            Type type = aiEvent.GetType();
            length = parameters.Length;
            for (int i = 0; i < length; ++i)
            {
                string propName = parameters[i++];
                string propVal = parameters[i];
                if (propName != "")
                {
                    PropertyInfo info = type.GetProperty(propName);
                    TTScript.ReadProperty(aiEvent, info, propVal);
                }
            }
        }
        catch (Exception e)
        {
            throw new Exception("AIEvent syntax error in State:" + sCurrentState.Name + " " + e.Message);
        }

        // Events go to the most recently declared state.
        sCurrentState.mEvents.Add(aiEvent);
    }
}
