namespace PVR.Unity
{
    /// <summary>
    /// PVRSession calls these on every component in the scene that implements this interface.
    /// </summary>
    public interface IPVRInputEventTarget
    {
        void OnButtonPress(PVRButtonEventData data);
        void OnButtonRelease(PVRButtonEventData data);
        void OnButtonTouch(PVRButtonEventData data);
        void OnButtonUntouch(PVRButtonEventData data);
        void OnAxisChange(PVRAxisEventData data);
    }

    public class PVRButtonEventData
    {
        // 0 is the left hand, 1 the right.
        public int hand;
        public pvrButton btn;
    }

    public class PVRAxisEventData
    {
    }
}
