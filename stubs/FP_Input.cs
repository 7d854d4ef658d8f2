// Stand-in for the on-screen joystick asset's FP_Input: a small working replacement. The host holds
// the joystick at a point through FP_Joystick.Hold; MoveInput reads it back while mobile input is on.
using System;
using UnityEngine;

public class FP_Input : MonoBehaviour
{
    public bool UseMobileInput = true;
    public MobileInputs mobileInputs = new MobileInputs();

    /// <summary>The joystick's (x, 0, y) while mobile input is on and the joystick enabled, else zero.</summary>
    public Vector3 MoveInput()
    {
        var stick = mobileInputs.moveJoystick;
        return UseMobileInput && stick.enabled ? new Vector3(stick.held.x, 0, stick.held.y) : Vector3.zero;
    }

    [Serializable]
    public class MobileInputs
    {
        public FP_Joystick moveJoystick = new FP_Joystick();
    }
}

[Serializable]
public class FP_Joystick
{
    internal bool enabled = true;
    internal Vector2 held;

    public void Enable(bool value) => enabled = value;

    /// <summary>Holds the stick at a point, clamped to the unit circle; (0, 0) lets go.</summary>
    public void Hold(Vector2 point) => held = point.magnitude > 1 ? point / point.magnitude : point;
}
