/*
 * Wraps one Input System action, found as "<InputType>/<name>", and reports its state this frame
 * only while Player.CurrentInputType equals the wrapper's InputType.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public enum InputType
{
    Player, UI
}

public enum KeyInputResult
{
    None, Down, Hold, Up
}

public class KeyInputAction
{
    InputType type;
    InputAction action;

    public KeyInputAction(string actionName, InputType type)
    {
        this.type = type;
        action = InputSystem.actions.FindAction(type + "/" + actionName);
    }

    public KeyInputResult Check()
    {
        if (Player.CurrentInputType != type) return KeyInputResult.None;

        // Down and Up are checked before Hold, so press and release frames never report Hold.
        if (action.WasPressedThisFrame()) return KeyInputResult.Down;
        if (action.WasReleasedThisFrame()) return KeyInputResult.Up;
        if (action.IsPressed()) return KeyInputResult.Hold;

        return KeyInputResult.None;
    }
}
