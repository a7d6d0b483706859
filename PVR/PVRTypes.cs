using System;

namespace PVR
{
    public enum pvrResult
    {
        pvr_success = 0,
    }

    public struct pvrVector2f
    {
        public float x;
        public float y;
    }

    public struct pvrVector3f
    {
        public float x;
        public float y;
        public float z;
    }

    public struct pvrQuatf
    {
        public float x;
        public float y;
        public float z;
        public float w;
    }

    public struct pvrPosef
    {
        public pvrQuatf Orientation;
        public pvrVector3f Position;
    }

    /// <summary>
    /// StatusFlags is 0 while the device is not tracked.
    /// </summary>
    public struct pvrPoseStatef
    {
        public pvrPosef ThePose;
        public uint StatusFlags;
    }

    /// <summary>
    /// HandButtons holds the pvrButton bits held down, index 0 for the left hand and 1 for the right.
    /// </summary>
    public struct pvrInputState
    {
        public uint[] HandButtons;
    }

    /// <summary>
    /// The connected-devices mask has bit (1 &lt;&lt; (int)type) set for each connected device.
    /// </summary>
    public enum pvrTrackedDeviceType
    {
        HMD = 0,
        LeftController = 1,
        RightController = 2,
    }

    [Flags]
    public enum pvrButton : uint
    {
        Trigger = 1 << 0,
        GripTrigger = 1 << 1,
        // The controller's B button.
        HomeTrigger = 1 << 2,
        A = 1 << 3,
    }

    public enum pvrEyeType { }
    public enum pvrTrackingOrigin { }
    public enum pvrDispStateType { }
    public enum pvrLogLevel { }
    public enum pvrTrackedDeviceProp { }

    public struct pvrHmdInfo { }
    public struct pvrDisplayInfo { }
    public struct pvrEyeRenderInfo { }
    public struct pvrHmdStatus { }
    public struct pvrTrackingState { }
    public struct pvrFovPort { }
    public struct pvrSizei { }
    public struct pvrMatrix4f { }
    public struct pvrTrackerDesc { }
    public struct pvrTrackerPose { }
}
