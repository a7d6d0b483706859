/*
 * Drives an automatic IPD adjustment screen from eye-tracker position-guide samples. While
 * enabled, each sample in which both eyes are valid asks the server for the current IPD and moves
 * the two eye markers. If the eyes sit off-centre, it also nudges the IPD by 1 and sends it back,
 * at most about once per 0.1 s. The server's IPD replies reach ShowIPD, which stores the value,
 * passes it to TobiiManager's lens configuration and redraws the label and guide lines. Once the
 * two eyes' horizontal offsets agree within 0.1, no further IPD is sent until the component is
 * enabled again.
 */
using System;
using System.Collections.Generic;
using PVR.Input;
using Tobii.StreamEngine;
using UnityEngine;
using UnityEngine.UI;

public class AutoTuneIPD : MonoBehaviour
{
    public GameObject LeftEye;
    public GameObject RightEye;

    public GameObject LeftLine;
    public GameObject RightLine;
    
    public GameObject LeftTriangle;
    public GameObject RightTriangle;

    public List<GameObject> OverList;
    public Text IPDText;
    
    private double ipd = 0;
    /// <summary>
    /// Set when the left and right offsets agree and cleared only in OnEnable; while it is set,
    /// setIpd sends nothing.
    /// </summary>
    private bool autoIpdComplete;
    
    private void OnEnable()
    {
        ProtoManager.Instance.AddDelegateToDic(ProtoSocket.getIpd, ShowIPD);
        ProtoManager.Instance.AddDelegateToDic(ProtoSocket.setIpd, setIpdReply);
        EventManager.GetInstance().AddListener("TobiiWearableSubscribe", TobiiWearableSubscribeData);
        EventManager.GetInstance().AddListener("ButtonEvent", ButtonClick);
        autoIpdComplete = false;
    }

    public void TobiiWearableSubscribeData(object sender, EventArgs args)
    {
        TobiiWearableSubscribeArgs tobiiWearableSubscribeArgs = (TobiiWearableSubscribeArgs)args;

        tobii_wearable_consumer_eye_t leftData = tobiiWearableSubscribeArgs.data.left;
        tobii_wearable_consumer_eye_t rightData = tobiiWearableSubscribeArgs.data.right;
        
        if (leftData.position_guide_validity == tobii_validity_t.TOBII_VALIDITY_VALID && rightData.position_guide_validity == tobii_validity_t.TOBII_VALIDITY_VALID)
        {
            //获取IPD
            getIpd();
            
            float leftX = leftData.position_guide_xy.x;
            float leftY = leftData.position_guide_xy.y;
            float rightX = rightData.position_guide_xy.x;
            float rightY = rightData.position_guide_xy.y;

            // A position guide of 0.5 maps to the marker's base position (-23, -10), and each 0.1
            // away from it moves the marker 2 units, with y inverted. For example, x 0.6 and y 0.3
            // give (-21, -6).
            LeftEye.transform.localPosition = new Vector3((leftX-0.5f) * 20 - 23, (0.5f-leftY) * 20 - 10, 0);

            RightEye.transform.localPosition = new Vector3((rightX-0.5f) * 20 + 22, (0.5f-rightY) * 20 - 10, 0);

            float offsetL = leftX - 0.5f;
            float offsetR = rightX - 0.5f;
            // Example: leftX 0.45 and rightX 0.52 give offsets -0.05 and 0.02, a gap of 0.07, so
            // the sample counts as converged and no step is taken.
            if (Math.Abs(offsetL - offsetR) <= 0.1)
            {
                autoIpdComplete = true;
                return;
            }
            
            // Steps are rate-limited by timer, which is reset to 0 and counts back up past 0.1 s
            // in Update. The first check relies on the initial value of 0.2. No step is taken
            // from the placeholder 0 before the service has reported an IPD.
            if (leftX < 0.4 || rightX > 0.6)
            {
                // Raising is allowed only from 58 up to 71, so this path never takes the IPD past
                // 72. Returning here keeps a single sample from also stepping down.
                if (ipd >= 58 && ipd < 72 && timer > 0.1)
                {
                    ipd++;
                    setIpd();
                    timer = 0;
                    return;
                }
            }

            if (leftX > 0.6 || rightX < 0.4)
            {
                // Lowering stops at 58, so automatic stepping stays within 58 to 72.
                if (ipd > 58 && timer > 0.1)
                {
                    ipd--;
                    setIpd();
                    timer = 0;
                }
            }
        }
        
    }

    private float timer = 0.2f;
    private void Update()
    {
        // Counting stops once timer passes 0.1, so it stays just above the threshold until a step
        // resets it to 0.
        if (timer < 0.1f)
        {
            timer += Time.deltaTime;
        }
    }

    void getIpd()
    {
        ProtoClass message = new ProtoClass();
        message.message = ProtoSocket.getIpd;
        message.ready = true;
        message.parameter = new Parameter();
        // The reply is routed to ShowIPD through the getIpd handler registered in OnEnable.
        ConnectToServer.GetInstance().SendMessage(message);
    }

    void setIpd()
    {
        // After completion, a later off-centre sample can still change ipd locally, but nothing is
        // sent to the server.
        if (autoIpdComplete)
            return;
        
        ProtoClass message = new ProtoClass();
        message.message = ProtoSocket.setIpd;
        message.ready = true;
        message.parameter = new Parameter();
        message.parameter.ipd = ipd;
        ConnectToServer.GetInstance().SendMessage(message);
    }

    public void ButtonClick(object sender, EventArgs args)
    {
        InputButtonArgs eva = (InputButtonArgs)args;
        // Only A and B switch panels; any other key is ignored.
        switch (eva.key)
        {
            case InputKey.A:
                TobiiManager.instance.ChangePanel(TobiiManager.Panel.EYETRACKING_OVER);
                break;
            case InputKey.B:
                TobiiManager.instance.ChangePanel(TobiiManager.Panel.HEADSET_POSITION_ADJUSTMENT);
                break;
        }
    }

    public void ShowIPD(Parameter parameter)
    {
        ipd = parameter.ipd;
        TobiiManager.instance.TobiiSetLensConfigurationExtended((float)ipd);

        IPDText.text = ipd.ToString("f1") + "mm";

        // The guide lines spread 5 units per mm above 58, starting from ±10 at 58. For example, 64
        // gives an offset of 30 and lines at -40 and 40.
        float offset = ((float)ipd - 58) * 5;
        LeftLine.transform.localPosition = new Vector3(-offset - 10, -20, 0);
        LeftTriangle.transform.localPosition = new Vector3(-offset - 10, -30, 0);
        
        RightLine.transform.localPosition = new Vector3(offset + 10, -20, 0);
        RightTriangle.transform.localPosition = new Vector3(offset + 10, -30, 0);
    }

    void setIpdReply(Parameter parameter)
    {
        
    }

    private void OnDisable()
    {
        EventManager.GetInstance().RemoveListener("TobiiWearableSubscribe", TobiiWearableSubscribeData);
        EventManager.GetInstance().RemoveListener("ButtonEvent", ButtonClick);
        // Removes the handlers by message key, undoing every registration made in OnEnable.
        ProtoManager.Instance.RemoveDelegateToDic(ProtoSocket.getIpd);
        ProtoManager.Instance.RemoveDelegateToDic(ProtoSocket.setIpd);
    }
}
