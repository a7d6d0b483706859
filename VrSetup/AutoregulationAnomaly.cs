/*
 * Handles input for a setup panel whose exits depend on AutoregulationPage. A on the controller
 * and Enter on the keyboard take the same route, and B and Escape likewise. The controller
 * listener is added in OnEnable and removed in OnDisable, so button events reach this panel only
 * while it is active. OnEnable also resets the two button images each time the panel is shown.
 */
using System;
using UnityEngine;
using PVR.Input;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class AutoregulationAnomaly : MonoBehaviour
{
    /// <summary>
    /// Page.one returns to the calibration instructions, and Page.two restarts calibration and lets
    /// B or Escape quit.
    /// </summary>
    public Page AutoregulationPage;
    public Image LeftImage;
    public Image RightImage;
    public Sprite NormalSprite;
    public Sprite HighSprite;

    private bool leftButton = false;
    
    private void OnEnable()
    {
        EventManager.GetInstance().AddListener("ButtonEvent", ButtonClick);
        // Resetting on every enable makes the highlight start the same way each time; with false,
        // SetButtonSprite gives the right image HighSprite and the left NormalSprite.
        leftButton = false;
        SetButtonSprite();
    }

    public void ButtonClick(object sender, EventArgs args)
    {
        InputButtonArgs eva = (InputButtonArgs)args;
        switch (eva.key)
        {
            case InputKey.A:
                // Page.one goes to CALIBRATION_INSTRUCTION, and any other page value goes to
                // CALIBRATION.
                TobiiManager.instance.ChangePanel(AutoregulationPage == Page.one ? TobiiManager.Panel.CALIBRATION_INSTRUCTION : TobiiManager.Panel.CALIBRATION);
                break;
            case InputKey.B:
                // On page one, B is ignored and the panel stays open.
                if (AutoregulationPage == Page.two)
                {
                    Application.Quit();
                }
                break;
        }
    }

    /// <summary>
    /// Keyboard input mirrors the controller buttons; Keyboard.current is null when no keyboard is
    /// present, and then only the buttons work.
    /// </summary>
    private void Update()
    {
        if (Keyboard.current == null)
            return;
        if (Keyboard.current.enterKey.wasPressedThisFrame)
        {
            TobiiManager.instance.ChangePanel(AutoregulationPage == Page.one ? TobiiManager.Panel.CALIBRATION_INSTRUCTION : TobiiManager.Panel.CALIBRATION);
        }
        else if(Keyboard.current.escapeKey.wasPressedThisFrame)
        {
            if (AutoregulationPage == Page.two)
            {
                Application.Quit();
            }
        }
    }

    void SetButtonSprite()
    {
        // If either image is unassigned, neither sprite is changed.
        if (LeftImage != null && RightImage != null)
        {
            if (leftButton)
            {
                LeftImage.sprite = HighSprite;
                RightImage.sprite = NormalSprite;
            }
            else
            {
                LeftImage.sprite = NormalSprite;
                RightImage.sprite = HighSprite;
            }
        }
    }
    private void OnDisable()
    {
        EventManager.GetInstance().RemoveListener("ButtonEvent", ButtonClick);
    }
}
