/// <summary>
/// The named values the InputManager turns touches into, read with GetActionValue.
/// </summary>
public class InputAction
{
    public enum ActionTypes
    {
        Thrust,         // 1 while the steering finger is held
        Thrust2,        // 1 while a second finger is held
        ThrustTargetX,  // where the steering finger is, centred on 0
        ThrustTargetY,
        Tap,            // 1 in the frame a tap ends
        TapX,           // where it ended, centred on 0
        TapY,
    }
}
