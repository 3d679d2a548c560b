/*
 * Shared GUI types: per-character layout tracking, callback signatures for state changes and touch
 * input, and bit-flag anchor and justify enums.
 */
using System;
using Tuna;

#region CharTracking
public struct CharTracking
{
    public float m_X;
    public float m_Y;
    public float m_Width;
    public char m_Character;
    public bool m_Active;
    public float m_Scale;
}
#endregion CharTracking

#region StateCallbacks
public delegate void Delegate_StateValueObserver (object state);
public delegate bool Delegate_InputManagerObserver (InputManager.TouchState state, float x, float y);
#endregion StateCallbacks

#region Alignment
/// <summary>
/// Values are distinct powers of two, so one horizontal and one vertical choice can be OR-ed
/// together, e.g. Left | Top gives 9.
/// </summary>
[Flags]
public enum GuiAnchor
{
    Left = 1,
    Centre = 2,     //Horizontal
    Right = 4,
    Top = 8,
    Middle = 16,    //Vertical
    Bottom = 32
}

[Flags]
public enum GuiJustify
{
    Left = 1,
    Centre = 2,     //Horizontal
    Right = 4,
    Top = 8,
    Middle = 16,
    Bottom = 32
}
#endregion
