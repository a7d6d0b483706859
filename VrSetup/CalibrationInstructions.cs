/*
 * Handles the panel shown before calibration. Keyboard polling in Update mirrors the controller
 * listener, which is registered only while the panel is enabled. Escape is only logged and leaves
 * the panel open.
 */
using System;
using UnityEngine;
using PVR.Input;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Panel shown before calibration; A or Enter moves on to PANEL.
/// </summary>
public class CalibrationInstructions : MonoBehaviour
{
    public GameObject buttonA;
    public GameObject buttonPCA;
    private void OnEnable()
    {
        EventManager.GetInstance().AddListener("ButtonEvent", ButtonClick);
        // Each enable hides buttonA and shows buttonPCA, and nothing else here changes them.
        buttonA.SetActive(false);
        buttonPCA.SetActive(true);
    }

    public void ButtonClick(object sender, EventArgs args)
    {
        InputButtonArgs eva = (InputButtonArgs)args;
        switch (eva.key)
        {
            case InputKey.A:
                TobiiManager.instance.ChangePanel(TobiiManager.Panel.PANEL);
                break;
        }
    }
    private void OnDisable()
    {
        EventManager.GetInstance().RemoveListener("ButtonEvent", ButtonClick);
    }

    private void Update()
    {
        // With no keyboard present, only the controller A button can move on.
        if (Keyboard.current == null)
            return;
        if (Keyboard.current.enterKey.wasPressedThisFrame)
        {
            TobiiManager.instance.ChangePanel(TobiiManager.Panel.PANEL);
        }
        else if (Keyboard.current.escapeKey.wasPressedThisFrame)
        {
            PiLog.i(this, "key escape pressed");
        }
    }
}
