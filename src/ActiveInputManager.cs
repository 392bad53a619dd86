/*
 * Decides whether the VR hands or flat input (gamepad, keyboard, mouse) was used last, and gives a
 * delayed flag for hiding the hands. While VR is on, Update polls flat input first and calls
 * ActivateHand(false) on any hit. Otherwise it checks controller touches for the current SDK and
 * calls ActivateHand(true). ActivateHand writes the static IsHandActive and HandActiveLastTime
 * that ShouldHideHand reads, so any caller can push state into the same pair. Start fills the key
 * code table that GetKeyboardOrMouseAnyInput loops over, so that method relies on Start having
 * run.
 */
using System;
using UnityEngine;

public class ActiveInputManager : MonoBehaviour
{
    /// <summary>
    /// Seconds that must pass after the last hand input before ShouldHideHand turns true.
    /// </summary>
    public const float SHOW_HAND_COOLDOWN = 2.0f;

    public static bool IsHandActive = false;
    public static bool ShouldHideHand
    {
        get
        {
            // True only when the hand is inactive, some input has been recorded and the cooldown
            // has passed; e.g. a last hand use at 10.0 s gives false at 11.5 s and true at 12.1 s.
            return IsHandActive == false && HandActiveLastTime >= 0f &&
                Time.realtimeSinceStartup > HandActiveLastTime + SHOW_HAND_COOLDOWN;
        }
    }
    /// <summary>
    /// -1 means no input of either kind yet, which keeps ShouldHideHand false; the first flat input
    /// lifts it to 0, so the cooldown then counts from startup.
    /// </summary>
    private static float HandActiveLastTime = -1f;

    public enum HandTypeQuery
    {
        Any = -1,
        Left = 0,
        Right = 1
    }

    /// <summary>
    /// Every KeyCode enum value, filled once in Start.
    /// </summary>
    private static KeyCode[] keyCodes;

    void Start()
    {
        keyCodes = (KeyCode[])Enum.GetValues(typeof(KeyCode));
    }

    void Update()
    {
        if (PlayerVRSetup.VREnabled)
        {
            // Flat input is tested first, so when both kinds arrive in one frame the hand ends up
            // inactive.
            if (XInput.AnyInput() || GetKeyboardOrMouseAnyInput())
            {
                ActivateHand(false);
            }
            else if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.Oculus && GetOculusAnyInput() ||
                    PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.OpenVR && GetOpenVRAnyInput())
            {
                ActivateHand(true);
            }
        }
    }

    public static void ActivateHand(bool active)
    {
        IsHandActive = active;
        // Only activation stamps the time; deactivation keeps the last stamp, so the cooldown runs
        // from the last hand use.
        if (active)
        {
            HandActiveLastTime = Time.realtimeSinceStartup;
        }
        else if (HandActiveLastTime < 0f)
        {
            HandActiveLastTime = 0f;
        }
    }

    public static bool GetOculusAnyInput(HandTypeQuery query = HandTypeQuery.Any)
    {
        // Any, and any other value, falls to default, which reads the combined raw-touch state
        // instead of the listed controls.
        switch (query)
        {
            case HandTypeQuery.Left:
                return OVRInput.Get(OVRInput.RawTouch.A) || OVRInput.Get(OVRInput.RawTouch.B) || OVRInput.Get(OVRInput.RawTouch.LIndexTrigger) ||
                    OVRInput.Get(OVRInput.RawTouch.LThumbstick) || OVRInput.Get(OVRInput.RawTouch.LThumbRest) || OVRInput.Get(OVRInput.RawTouch.LTouchpad) ||
                    OVRInput.Get(OVRInput.RawButton.Start);
            case HandTypeQuery.Right:
                return OVRInput.Get(OVRInput.RawTouch.X) || OVRInput.Get(OVRInput.RawTouch.Y) || OVRInput.Get(OVRInput.RawTouch.RIndexTrigger) ||
                    OVRInput.Get(OVRInput.RawTouch.RThumbstick) || OVRInput.Get(OVRInput.RawTouch.RThumbRest) || OVRInput.Get(OVRInput.RawTouch.RTouchpad);
            default:
                return OVRInput.Get(OVRInput.RawTouch.Any);
        }
    }

    public static bool GetOpenVRAnyInput(HandTypeQuery query = HandTypeQuery.Any)
    {
        bool leftActive;
        bool rightActive;
        // Both sides are computed whatever the query asks, then the switch picks one or ORs them;
        // touch mode counts both touching and pressing each control.
        if (SteamVRInput.TouchMode)
        {
            leftActive = SteamVRInput.GetTouch(SteamVRInput.TouchButton.Y) || SteamVRInput.GetTouch(SteamVRInput.TouchButton.X) ||
                         SteamVRInput.GetTouch(SteamVRInput.TouchButton.LThumbstick) || SteamVRInput.GetTouch(SteamVRInput.TouchButton.LTrigger) ||
                         SteamVRInput.GetTouch(SteamVRInput.TouchButton.LGrip) || SteamVRInput.Get(SteamVRInput.TouchButton.Y) ||
                         SteamVRInput.Get(SteamVRInput.TouchButton.X) || SteamVRInput.Get(SteamVRInput.TouchButton.LThumbstick) ||
                         SteamVRInput.Get(SteamVRInput.TouchButton.LTrigger) || SteamVRInput.Get(SteamVRInput.TouchButton.LGrip) ||
                         SteamVRInput.Get(SteamVRInput.TouchButton.LDpadUp) || SteamVRInput.Get(SteamVRInput.TouchButton.LDpadDown) ||
                         SteamVRInput.Get(SteamVRInput.TouchButton.LDpadLeft) || SteamVRInput.Get(SteamVRInput.TouchButton.LDpadRight);

            rightActive = SteamVRInput.GetTouch(SteamVRInput.TouchButton.B) || SteamVRInput.GetTouch(SteamVRInput.TouchButton.A) ||
                          SteamVRInput.GetTouch(SteamVRInput.TouchButton.RThumbstick) || SteamVRInput.GetTouch(SteamVRInput.TouchButton.RTrigger) ||
                          SteamVRInput.GetTouch(SteamVRInput.TouchButton.RGrip) || SteamVRInput.Get(SteamVRInput.TouchButton.B) ||
                          SteamVRInput.Get(SteamVRInput.TouchButton.A) || SteamVRInput.Get(SteamVRInput.TouchButton.RThumbstick) ||
                          SteamVRInput.Get(SteamVRInput.TouchButton.RTrigger) || SteamVRInput.Get(SteamVRInput.TouchButton.RGrip) ||
                          SteamVRInput.Get(SteamVRInput.TouchButton.RDpadUp) || SteamVRInput.Get(SteamVRInput.TouchButton.RDpadDown) ||
                          SteamVRInput.Get(SteamVRInput.TouchButton.RDpadLeft) || SteamVRInput.Get(SteamVRInput.TouchButton.RDpadRight);
        }
        else
        {
            // Outside touch mode a side is active when its Axis0 is touched, its trigger reads
            // above a tiny threshold, or its grip or menu button is held.
            leftActive = SteamVRInput.GetController(HandType.Left).GetTouch(Valve.VR.EVRButtonId.k_EButton_Axis0) ||
                         SteamVRInput.GetTriggerValue(HandType.Left) > 0.00001f || SteamVRInput.Get(SteamVRInput.Button.LGrip) ||
                         SteamVRInput.Get(SteamVRInput.Button.LMenu);
            rightActive = SteamVRInput.GetController(HandType.Right).GetTouch(Valve.VR.EVRButtonId.k_EButton_Axis0) ||
                          SteamVRInput.GetTriggerValue(HandType.Right) > 0.00001f || SteamVRInput.Get(SteamVRInput.Button.RGrip) ||
                          SteamVRInput.Get(SteamVRInput.Button.RMenu);
        }
        switch (query)
        {
            case HandTypeQuery.Left:
                return leftActive;
            case HandTypeQuery.Right:
                return rightActive;
            default:
                return leftActive || rightActive;
        }
    }

    public static bool GetHandAnyInput(HandTypeQuery query = HandTypeQuery.Any)
    {
        // Any mode other than Oculus or OpenVR reports no hand input.
        if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.Oculus)
        {
            return GetOculusAnyInput(query);
        }
        else if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.OpenVR)
        {
            return GetOpenVRAnyInput(query);
        }
        else
        {
            return false;
        }
    }


    public static bool GetKeyboardOrMouseAnyInput()
    {
        // Joystick buttons are not counted as keyboard or mouse input
        for (int i = 0; i < keyCodes.Length; ++i)
        {
            // Returns at the first held key below JoystickButton0 in enum order; mouse buttons sit
            // below it, so they count along with the keyboard.
            if (Input.GetKey(keyCodes[i]) && keyCodes[i] < KeyCode.JoystickButton0)
                return true;
        }
        return false;
    }
}
