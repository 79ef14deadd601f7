using System;
using UnityEngine;

/// <summary>
/// A key binding set in the scene: a keyboard key and the I/O board key number. Operator keys on
/// the board belong to player -1.
/// </summary>
[Serializable]
public class InputKey
{
    public KeyCode pcKey;
    public int ioKey;

    public bool Down(int player = 0)
    {
        return Input.GetKeyDown(pcKey) || USBIO.GetKeyDown(player, ioKey);
    }

    public bool Up(int player = 0)
    {
        return Input.GetKeyUp(pcKey) || USBIO.GetKeyUp(player, ioKey);
    }

    public bool Active(int player = 0)
    {
        return Input.GetKey(pcKey) || USBIO.GetKey(player, ioKey);
    }
}
