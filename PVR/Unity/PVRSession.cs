/*
 * Reads the headset and both controllers from the runtime once a frame and turns them into scene
 * poses and button events. Awake creates the client and records whether init succeeded, and Update
 * does nothing while that flag is false. Each ready frame samples all three poses at one
 * timestamp, refreshes the connected mask, copies tracked poses onto the wired objects, and
 * compares the button bits with the previous frame's, which lastHandButtons carries from one frame
 * to the next.
 */
using UnityEngine;
using PVR.Input;

namespace PVR.Unity
{
    /// <summary>
    /// Holds the one runtime session. The scene creates it first, so its Update reads the devices
    /// before every other script runs in the frame.
    /// </summary>
    public class PVRSession : MonoBehaviour
    {
        /// <summary>
        /// Set by whichever PVRSession runs Awake last, even when init fails.
        /// </summary>
        public static PVRSession instance;

        public PVRClient client;
        public bool ready;
        public pvrPoseStatef headPoseState;
        // Index 0 is the left hand, 1 the right.
        public pvrPoseStatef[] handsPoseState = new pvrPoseStatef[2];

        // Wired by the scene; any may be null.
        public GameObject head;
        public GameObject leftController;
        public GameObject rightController;

        /// <summary>
        /// Stays 0 until the first ready frame, so isDeviceConnected reports every device as absent
        /// before then.
        /// </summary>
        private uint connectedDevices;
        /// <summary>
        /// Starts at 0, so a button already held at the first read is reported as a press.
        /// </summary>
        private uint[] lastHandButtons = new uint[2];

        /// <summary>
        /// Only these bits raise events; other bits are still stored in lastHandButtons.
        /// </summary>
        private static readonly pvrButton[] eventButtons = { pvrButton.Trigger, pvrButton.GripTrigger, pvrButton.HomeTrigger, pvrButton.A };

        void Awake()
        {
            instance = this;
            client = new PVRClient();
            ready = client.init();
        }

        void Update()
        {
            if (!ready)
            {
                return;
            }

            // One timestamp for all three queries, so the poses are sampled at the same moment.
            double now = client.getTimeSeconds();
            client.getTrackedDevicePoseState(pvrTrackedDeviceType.HMD, now, ref headPoseState);
            client.getTrackedDevicePoseState(pvrTrackedDeviceType.LeftController, now, ref handsPoseState[0]);
            client.getTrackedDevicePoseState(pvrTrackedDeviceType.RightController, now, ref handsPoseState[1]);
            client.getConnectedDevices(ref connectedDevices);

            applyPose(head, headPoseState);
            applyPose(leftController, handsPoseState[0]);
            applyPose(rightController, handsPoseState[1]);

            pvrInputState input = new pvrInputState();
            // On failure or a null array, lastHandButtons is left as it was, so the next good read
            // is compared against the last good one.
            if (client.getInputState(ref input) == pvrResult.pvr_success && input.HandButtons != null)
            {
                dispatchButtons(input.HandButtons);
            }
        }

        void OnDestroy()
        {
            client.Dispose();
        }

        public bool isDeviceConnected(pvrTrackedDeviceType device)
        {
            // For example, RightController is 2, so bit 4 is tested; a mask of 5 (bits 0 and 2)
            // means the headset and the right controller are connected and the left is not.
            return (connectedDevices & (1u << (int)device)) != 0;
        }

        public pvrResult setIntConfig(string key, int val)
        {
            return client.setIntConfig(key, val);
        }

        /// <summary>
        /// The runtime's Z is opposite to the engine's: Z is negated for the position, and X and Y
        /// for the rotation.
        /// </summary>
        private static void applyPose(GameObject target, pvrPoseStatef state)
        {
            // An untracked device keeps the last pose applied to it instead of snapping to the
            // default.
            if (target == null || state.StatusFlags == 0)
            {
                return;
            }
            pvrPosef pose = state.ThePose;
            // For example, runtime position (1, 2, 3) becomes local position (1, 2, -3).
            target.transform.localPosition = new Vector3(pose.Position.x, pose.Position.y, -pose.Position.z);
            target.transform.localRotation = new Quaternion(-pose.Orientation.x, -pose.Orientation.y, pose.Orientation.z, pose.Orientation.w);
        }

        private void dispatchButtons(uint[] handButtons)
        {
            for (int hand = 0; hand < 2; hand++)
            {
                // For example, last 0b0001 (Trigger) and now 0b1000 (A) give changed 0b1001, so
                // Trigger reports a release and A reports a press.
                uint changed = handButtons[hand] ^ lastHandButtons[hand];
                foreach (pvrButton btn in eventButtons)
                {
                    if ((changed & (uint)btn) == 0)
                    {
                        continue;
                    }
                    bool down = (handButtons[hand] & (uint)btn) != 0;
                    PVRButtonEventData data = new PVRButtonEventData { hand = hand, btn = btn };
                    // The scene is searched once per changed button; FindObjectsOfType returns
                    // only active objects, and every target receives the same data instance.
                    foreach (MonoBehaviour behaviour in FindObjectsOfType<MonoBehaviour>())
                    {
                        IPVRInputEventTarget target = behaviour as IPVRInputEventTarget;
                        if (target == null)
                        {
                            continue;
                        }
                        if (down)
                        {
                            target.OnButtonPress(data);
                        }
                        else
                        {
                            target.OnButtonRelease(data);
                        }
                    }

                    // Only presses reach EventManager, from either hand: A as InputKey.A and
                    // HomeTrigger as InputKey.B. Its listeners run synchronously inside this loop.
                    if (down && btn == pvrButton.A)
                    {
                        EventManager.GetInstance().EventListener("ButtonEvent", this, new InputButtonArgs { key = InputKey.A });
                    }
                    else if (down && btn == pvrButton.HomeTrigger)
                    {
                        EventManager.GetInstance().EventListener("ButtonEvent", this, new InputButtonArgs { key = InputKey.B });
                    }
                }
                // Stored only after all of the hand's buttons are dispatched.
                lastHandButtons[hand] = handButtons[hand];
            }
        }
    }
}
