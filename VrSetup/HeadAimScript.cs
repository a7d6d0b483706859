/*
 * Treats the headset volume buttons as a click source and toggles the head aim object.
 * InternalUpdate reads the hmd_buttons bitmask from the PVR session client and compares it with
 * the previous reading to report Down, Up or Normal. lastHmdButtons carries state between calls,
 * so each call counts as one poll.
 */
using UnityEngine;

public class HeadAimScript : MonoBehaviour
{
    /// <summary>
    /// Bit flags. Only the volume bits are tested, so a change in the power bit alone, with no
    /// volume bit set before or after, reports Normal.
    /// </summary>
    private enum pvrHmdButton
    {
        pvrHmdButton_None = 0,
        pvrHmdButton_Power = 1 << 0,  // POWER button
        pvrHmdButton_VolumeUp = 1 << 1,  // VOL_UP button
        pvrHmdButton_VolumeDown = 1 << 2,  // VOL_DOWN button
    };

    public enum HmdButtonStates
    {
        /// <summary>
        /// button状态无变化，可以理解为没有点击
        /// </summary>
        Normal,
        /// <summary>
        /// 按下按了
        /// </summary>
        Down,
        /// <summary>
        /// 抬起
        /// </summary>
        Up,
    }

    public HmdButtonStates InternalUpdate()
    {
        int hmdButtons = PVR.Unity.PVRSession.instance.client.getIntConfig("hmd_buttons", 0);
        HmdButtonStates hmdButtonStates;
        // Any change while a volume bit is set now reports Down (0 to 2). A change while a volume
        // bit was set before reports Up (2 to 0). An unchanged value reports Normal.
        if (hmdButtons != lastHmdButtons
            && (hmdButtons & (int)(pvrHmdButton.pvrHmdButton_VolumeUp | pvrHmdButton.pvrHmdButton_VolumeDown)) != 0)
        {
            hmdButtonStates = HmdButtonStates.Down;
        }
        else if (hmdButtons != lastHmdButtons
            && (lastHmdButtons & (int)(pvrHmdButton.pvrHmdButton_VolumeUp | pvrHmdButton.pvrHmdButton_VolumeDown)) != 0)
        {
            hmdButtonStates = HmdButtonStates.Up;
        }
        else
        {
            hmdButtonStates = HmdButtonStates.Normal;
        }
        lastHmdButtons = hmdButtons;
        return hmdButtonStates;
    }

    public void setAimEnabled(bool isEnabled)
    {
        // SetActive is called only when the state actually differs.
        if (currentAim.activeSelf != isEnabled)
        {
            currentAim.SetActive(isEnabled);
        }
    }

    public bool isAimEnabled()
    {
        return currentAim.activeSelf;
    }

    public GameObject currentAim;
    public GameObject primaryRayFrom;
    public MainScript mainScript;

    /// <summary>
    /// Starts at 0, the value meaning no button pressed.
    /// </summary>
    private int lastHmdButtons;
}
