using UnityEngine;
using PVR;
using PVR.Unity;

/// <summary>
/// Shows each controller model only while the session is ready, that side's controller is connected
/// and its pose state has non-zero status flags; otherwise it hides the model every frame. Either
/// model may be left unassigned.
/// </summary>
public class PVRControllerManager : MonoBehaviour
{
    public GameObject left;
    public GameObject right;

    // Use this for initialization
    void Start()
    {
        Debug.Log("lynx find PVRControllerManager");
    }

    // Update is called once per frame
    void Update() {
        if (PVRSession.instance.ready) {
            if (left != null) {
                if (PVRSession.instance.isDeviceConnected(pvrTrackedDeviceType.LeftController)) {
                    // Index 0 is read for the left controller and index 1 for the right; zero
                    // flags hide the model even while it is connected.
                    if (PVRSession.instance.handsPoseState[0].StatusFlags != 0) {
                        left.SetActive(true);
                    }
                    else {
                        left.SetActive(false);
                    }
                }
                else {
                    left.SetActive(false);
                }
            }
           
            if (right != null) {
                if (PVRSession.instance.isDeviceConnected(pvrTrackedDeviceType.RightController)) {
                    if (PVRSession.instance.handsPoseState[1].StatusFlags != 0) {
                        right.SetActive(true);
                    }
                    else {
                        right.SetActive(false);
                    }
                }
                else {
                    right.SetActive(false);
                }
            }
        }
        else {
            // Before the session is ready, both models are hidden whatever their connection state.
            if (left != null) {
                left.SetActive(false);
            }
            if (right != null) {
                right.SetActive(false);
            }
        }
	}
}
