/*
 * Names the two AI events: an entity being attacked, and flora being attacked.
 */
using ZalsaLix;

public enum AIEventType
{
    OnAttacked,
    OnFloraAttacked
}
