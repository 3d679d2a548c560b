/// <summary>
/// Behaviour - combination of a steering behaviour with a potential steering algorithm e.g. combine the Wander behaviour with a Perlin potential field.
/// </summary>
public class AIBehaviour
{
  /// <summary>
  /// Name is the key in BehaviourManager's dictionary and the settings node read under "Behaviour".
  /// </summary>
  public AIBehaviour(string name, AISteering steering)
  {
    mName = name;
    Steering = steering;
  }

  public string mName;

  public AISteering Steering { get; set; }
}
