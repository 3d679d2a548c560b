/*
 * Builds named steering behaviours from Behaviours.cfg, then applies their scripted settings when
 * a level initialises. A "Behaviour" keyword line creates an AIBehaviour holding a new instance of
 * the named steering class. It also records an optional parent name. InitialiseLevel later walks
 * each behaviour's settings tree, applying parent settings before its own, and copies values onto
 * the steering objects by reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using ZalsaLix;
using Tuna;

/// <summary>
/// BehaviourManager - handles creation and management of behaviours as defined in Settings/Behaviours.cfg
/// </summary>
public class BehaviourManager
{
  public BehaviourManager()
  {
    // Setup script handler
    TTScript.AddKeywordDelegate("Behaviour", BehaviourCB);

    mBehaviours = new Dictionary<string, AIBehaviour>();
  }

  public void LoadGameConfiguration()
  {
    mBehaviours.Clear();

    App.sGlobalParser.Load("/Application/Settings/Behaviours.cfg", false);
  }

  public void InitialiseLevel()
  {
    TTSetting behaviour = null, behaviourRoot = TTScript.Get("Behaviour");
    foreach (AIBehaviour b in mBehaviours.Values)
    {
      // For each behaviour the parent chain is applied first and its own settings last, so its own
      // values override inherited ones. Any exception skips the rest of that behaviour without a
      // message.
      behaviourRoot.GetFast(b.mName, out behaviour);
      try
      {
        ReadParent(b, behaviourRoot, behaviour);
        ReadSettings(b, behaviour);
      }
      catch (Exception)
      {
      }
    }
  }

  public void ReadParent(AIBehaviour behaviour, TTSetting behavioursRoot, TTSetting root)
  {
    TTSetting parent;
    if (root.GetFast("Parent", out parent))
    {
      TTSetting parentRoot;
      if (behavioursRoot.GetFast(parent.String, out parentRoot))
      {
        // The recursion reaches the farthest ancestor before applying anything. For A with parent
        // B and B with parent C, the order is C, then B, and then A from InitialiseLevel.
        ReadParent(behaviour, behavioursRoot, parentRoot);
        ReadSettings(behaviour, parentRoot);
      }
      else
      {
        TTDebug.Error("BehaviourManager: Parent does not exist:" + parent.String);
      }
    }
  }

  public void ReadSettings(object o, TTSetting root)
  {
    foreach (KeyValuePair<string, TTSetting> setting in root.Settings)
    {
      Type type = o.GetType();

      string property = setting.Key;
      TTSetting value = setting.Value;
      try
      {
        // Parent only names the chain followed in ReadParent and is not a property.
        if (property == "Parent")
          continue;

        PropertyInfo propertyInfo = type.GetProperty(property);

        if (value.mLocalSettings != null)
        {
          // This means a sub setting has been defined, e.g. Steering.
          ReadSettings(propertyInfo.GetValue(o, null), value);
        }
        else
        {
          try
          {
            if (!TTScript.ReadProperty(o, propertyInfo, value))
            {
              // Odd manually coded settings e.g. AITicks
              if (propertyInfo.PropertyType == typeof(AITick))
              {
                // For AITick properties, one real value builds an AITick from that value, and two
                // reals build it from the first and second.
                if (value.Reals.Length == 1)
                  propertyInfo.SetValue(o, new AITick(value.Real), null);
                else
                  propertyInfo.SetValue(o, new AITick(value.Reals[0], value.Reals[1]), null);
              }

              else if (propertyInfo.PropertyType == typeof(AISteering))
              {
              }
              else
              {
                TTDebug.Error("BehaviourManager: Property type not recognised: " + type + "." + property + " (" + propertyInfo.PropertyType + ")");
              }
            }
          }

          catch (Exception e)
          {
            TTDebug.Error("BehaviourManager: Property incorrect type in setting: " + type + "." + property + " (" + propertyInfo.PropertyType + ")");
          }
        }
      }
      catch (Exception e)
      {
        TTDebug.Error("BehaviourManager: Property not found: " + type + "." + property);
      }
    }
  }

  public AIBehaviour GetBehaviour(string name)
  {
    // A null name gives null rather than a dictionary exception; an unknown name also gives null.
    if (name == null)
      return null;

    AIBehaviour behaviour;
    mBehaviours.TryGetValue(name, out behaviour);
    return behaviour;
  }

  private void BehaviourCB(string[] parameters)
  {
    // DEFINE NAME (string) CLASS (class) - define a behaviour and the class type for the steering behaviour

    // Parse optional parameters
    string name = null;
    Type type = null;
    string parentName = null;

    for (int i = 0; i < parameters.Length; i++)
    {
      string p = parameters[i];
      if (string.Compare(p, "Name", true) == 0)
      {
        name = parameters[++i];
      }
      else if (string.Compare(p, "Class", true) == 0)
      {
        // Class is resolved with Type.GetType, so the name must be one it can find. An unknown
        // class leaves type null, which is rejected below.
        type = Type.GetType(parameters[++i]);
      }
      else if (string.Compare(p, "Parent", true) == 0)
      {
        parentName = parameters[++i];
      }
      else
      {
        throw new Exception("Unknown Parameter:" + p);
      }
    }

    if (name == null || type == null)
      throw new Exception("Name or Class parameter missing");

    if (!mBehaviours.ContainsKey(name))
      mBehaviours.Add(name, new AIBehaviour(name, (AISteering)Activator.CreateInstance(type)));
    else
      throw new Exception("Behaviour already defined:" + name);

    // Points the script root at Behaviour.<name>.Steering so the lines after this keyword belong
    // to this behaviour's steering.
    TTScript.SetRoot("Behaviour." + name + ".Steering");

    // The parent name is stored as a Parent setting, which ReadParent reads back at level
    // initialisation.
    if (parentName != null)
      TTScript.Set("Behaviour." + name + ".Parent", parentName);
  }

  Dictionary<string, AIBehaviour> mBehaviours;
}
