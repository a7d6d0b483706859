// Stand-in for the headset runtime's native interface, which cannot be had here (no runtime, no
// device). It keeps configs and the last room calibration for real and reports the simulated
// device state (poses, connections, buttons) that the start and the tests set. All of its state is
// static, so it can be set and read without the client's private instance.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PVR
{
    public class PVRInterface
    {
        private static readonly IntPtr sessionHandle = new IntPtr(1);
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        public static readonly Dictionary<string, int> IntConfigs = new Dictionary<string, int>();
        public static readonly Dictionary<string, float> FloatConfigs = new Dictionary<string, float>();
        public static readonly Dictionary<string, string> StringConfigs = new Dictionary<string, string>();
        public static readonly Dictionary<string, pvrVector3f> Vector3fConfigs = new Dictionary<string, pvrVector3f>();
        public static readonly Dictionary<string, pvrQuatf> QuatfConfigs = new Dictionary<string, pvrQuatf>();
        public static readonly Dictionary<string, long> Int64Configs = new Dictionary<string, long>();

        private static readonly Dictionary<pvrTrackedDeviceType, pvrPoseStatef> poses = new Dictionary<pvrTrackedDeviceType, pvrPoseStatef>();
        private static uint connectedMask;
        private static readonly uint[] handButtons = new uint[2];
        private static pvrVector2f[] boundary = new pvrVector2f[0];

        public static pvrVector3f LastFloorCenter { get; private set; }
        public static float LastYaw { get; private set; }
        public static pvrVector2f[] Boundary
        {
            get { return (pvrVector2f[])boundary.Clone(); }
        }
        // Sessions created and not yet ended, and how many destroyHmd calls there were.
        public static int OpenSessions { get; private set; }
        public static int DestroyedSessions { get; private set; }

        public static void Reset()
        {
            IntConfigs.Clear();
            FloatConfigs.Clear();
            StringConfigs.Clear();
            Vector3fConfigs.Clear();
            QuatfConfigs.Clear();
            Int64Configs.Clear();
            poses.Clear();
            connectedMask = 0;
            handButtons[0] = 0;
            handButtons[1] = 0;
            boundary = new pvrVector2f[0];
            LastFloorCenter = default(pvrVector3f);
            LastYaw = 0;
            OpenSessions = 0;
            DestroyedSessions = 0;
        }

        /// <summary>Stores a room boundary, as a calibration before this run left it.</summary>
        public static void SetBoundary(pvrVector2f[] points)
        {
            boundary = (pvrVector2f[])points.Clone();
        }

        public static void SetPose(pvrTrackedDeviceType device, pvrPosef pose, uint statusFlags)
        {
            poses[device] = new pvrPoseStatef { ThePose = pose, StatusFlags = statusFlags };
        }

        public static void SetConnected(pvrTrackedDeviceType device, bool connected)
        {
            uint bit = 1u << (int)device;
            connectedMask = connected ? (connectedMask | bit) : (connectedMask & ~bit);
        }

        public static void SetButton(int hand, pvrButton button, bool down)
        {
            handButtons[hand] = down ? (handButtons[hand] | (uint)button) : (handButtons[hand] & ~(uint)button);
        }

        public void initialise()
        {
        }

        public pvrResult createHmd(ref IntPtr hmdh)
        {
            hmdh = sessionHandle;
            OpenSessions++;
            return pvrResult.pvr_success;
        }

        public void destroyHmd(IntPtr hmdh)
        {
            OpenSessions--;
            DestroyedSessions++;
        }

        public string getVersionString()
        {
            return "stand-in";
        }

        public double getTimeSeconds()
        {
            return clock.Elapsed.TotalSeconds;
        }

        /// <summary>
        /// Returns success but leaves outInfo as passed in, unlike the runtime, which fills in the
        /// headset info. The other getters down to getTrackingState do the same with their outputs.
        /// </summary>
        public pvrResult getHmdInfo(IntPtr hmdh, ref pvrHmdInfo outInfo) { return pvrResult.pvr_success; }
        public pvrResult getEyeDisplayInfo(IntPtr hmdh, pvrEyeType eye, ref pvrDisplayInfo outInfo) { return pvrResult.pvr_success; }
        public pvrResult getEyeRenderInfo(IntPtr hmdh, pvrEyeType eye, ref pvrEyeRenderInfo outInfo) { return pvrResult.pvr_success; }
        public pvrResult getHmdStatus(IntPtr hmdh, ref pvrHmdStatus outInfo) { return pvrResult.pvr_success; }
        public pvrResult getTrackingOriginType(IntPtr hmdh, ref pvrTrackingOrigin outOrigin) { return pvrResult.pvr_success; }
        public pvrResult setTrackingOriginType(IntPtr hmdh, pvrTrackingOrigin origin) { return pvrResult.pvr_success; }
        /// <summary>
        /// Does nothing to the tracking origin, where the runtime recenters it; poses read later
        /// come back exactly as SetPose stored them.
        /// </summary>
        public pvrResult recenterTrackingOrigin(IntPtr hmdh) { return pvrResult.pvr_success; }
        public pvrResult getTrackingState(IntPtr hmdh, double absTime, ref pvrTrackingState outState) { return pvrResult.pvr_success; }

        public pvrResult getInputState(IntPtr hmdh, ref pvrInputState inputState)
        {
            inputState.HandButtons = (uint[])handButtons.Clone();
            return pvrResult.pvr_success;
        }

        /// <summary>
        /// No pulse is sent; the call only reports success.
        /// </summary>
        public pvrResult triggerHapticPulse(IntPtr hmdh, pvrTrackedDeviceType device, float amplitude, float durationSeconds, float frequency) { return pvrResult.pvr_success; }

        private static T Get<T>(Dictionary<string, T> configs, string key, T def_val)
        {
            T val;
            return configs.TryGetValue(key, out val) ? val : def_val;
        }

        private static pvrResult Set<T>(Dictionary<string, T> configs, string key, T val)
        {
            configs[key] = val;
            return pvrResult.pvr_success;
        }

        public float getFloatConfig(IntPtr hmdh, string key, float def_val) { return Get(FloatConfigs, key, def_val); }

        public pvrResult setFloatConfig(IntPtr hmdh, string key, float val) { return Set(FloatConfigs, key, val); }

        public int getIntConfig(IntPtr hmdh, string key, int def_val) { return Get(IntConfigs, key, def_val); }

        public pvrResult setIntConfig(IntPtr hmdh, string key, int val) { return Set(IntConfigs, key, val); }

        /// <summary>
        /// Returns the size the value needs, terminating 0 included (1 when unset). With a buffer,
        /// copies as many ASCII bytes as fit before a terminating 0.
        /// </summary>
        public int getStringConfig(IntPtr hmdh, string key, byte[] buf, int size)
        {
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(Get(StringConfigs, key, ""));
            if (buf != null && size > 0)
            {
                int n = Math.Min(bytes.Length, size - 1);
                Array.Copy(bytes, buf, n);
                buf[n] = 0;
            }
            return bytes.Length + 1;
        }

        public pvrResult setStringConfig(IntPtr hmdh, string key, string val) { return Set(StringConfigs, key, val); }

        /// <summary>
        /// Always 0 whatever the frame index, where the runtime predicts a display time in seconds.
        /// </summary>
        public double getPredictedDisplayTime(IntPtr hmdh, long frameIndex) { return 0; }
        public pvrResult getFovTextureSize(IntPtr hmdh, pvrEyeType eye, pvrFovPort fov, float pixelsPerDisplayPixel, ref pvrSizei outSize) { return pvrResult.pvr_success; }
        /// <summary>
        /// The two matrix helpers leave outMat unchanged instead of computing a projection, so
        /// callers get back whatever matrix they passed.
        /// </summary>
        public void Matrix4f_Projection(pvrFovPort fov, float znear, float zfar, byte right_handled, ref pvrMatrix4f outMat) { }
        public void Matrix4f_OrthoSubProjection(pvrMatrix4f projection, pvrVector2f orthoScale, float orthoDistance, float hmdToEyeOffsetX, ref pvrMatrix4f outMat) { }
        /// <summary>
        /// Writes nothing into outEyePoses, where the runtime derives each eye pose from the head
        /// pose.
        /// </summary>
        public void calcEyePoses(pvrPosef headPose, pvrPosef[] hmdToEyePose, pvrPosef[] outEyePoses) { }
        public pvrResult Posef_FlipHandedness(ref pvrPosef inPose, ref pvrPosef outPose) { return pvrResult.pvr_success; }
        public pvrDispStateType getDisplayState(uint edid_vid, uint edid_pid) { return default(pvrDispStateType); }
        public int getClientCount() { return 0; }
        public int getClientPids(uint[] pids, int buf_count) { return 0; }
        public void logMessage(pvrLogLevel level, string message) { }
        public int getTrackerCount(IntPtr hmdh) { return 0; }
        public pvrResult getTrackerDesc(IntPtr hmdh, uint idx, ref pvrTrackerDesc desc) { return pvrResult.pvr_success; }
        public pvrResult getTrackerPose(IntPtr hmdh, uint idx, ref pvrTrackerPose pose) { return pvrResult.pvr_success; }

        public pvrVector3f getVector3fConfig(IntPtr hmdh, string key, pvrVector3f def_val) { return Get(Vector3fConfigs, key, def_val); }

        public pvrResult setVector3fConfig(IntPtr hmdh, string key, pvrVector3f val) { return Set(Vector3fConfigs, key, val); }

        public pvrQuatf getQuatfConfig(IntPtr hmdh, string key, pvrQuatf def_val) { return Get(QuatfConfigs, key, def_val); }

        public pvrResult setQuatfConfig(IntPtr hmdh, string key, pvrQuatf val) { return Set(QuatfConfigs, key, val); }

        /// <summary>
        /// The wrapper declares a quaternion result for this call; a long does not fit one, so the
        /// stored value is only readable through Int64Configs.
        /// </summary>
        public pvrQuatf getInt64Config(IntPtr hmdh, string key, long def_val)
        {
            return default(pvrQuatf);
        }

        public pvrResult setInt64Config(IntPtr hmdh, string key, long val) { return Set(Int64Configs, key, val); }

        public pvrResult getConnectedDevices(IntPtr hmdh, ref uint pDevices)
        {
            pDevices = connectedMask;
            return pvrResult.pvr_success;
        }

        public pvrResult getTrackedDevicePoseState(IntPtr hmdh, pvrTrackedDeviceType device, double absTime, ref pvrPoseStatef state)
        {
            pvrPoseStatef stored;
            state = poses.TryGetValue(device, out stored) ? stored : default(pvrPoseStatef);
            return pvrResult.pvr_success;
        }

        /// <summary>
        /// These property getters ignore device and property. The number and vector ones give back
        /// the default, the string one writes nothing and returns 0, and the Int64 one returns a
        /// zero quaternion.
        /// </summary>
        public float getTrackedDeviceFloatProperty(IntPtr hmdh, pvrTrackedDeviceType device, pvrTrackedDeviceProp prop, float def_val) { return def_val; }
        public int getTrackedDeviceIntProperty(IntPtr hmdh, pvrTrackedDeviceType device, pvrTrackedDeviceProp prop, int def_val) { return def_val; }
        public int getTrackedDeviceStringProperty(IntPtr hmdh, pvrTrackedDeviceType device, pvrTrackedDeviceProp prop, byte[] val, int size) { return 0; }
        public pvrVector3f getTrackedDeviceVector3fProperty(IntPtr hmdh, pvrTrackedDeviceType device, pvrTrackedDeviceProp prop, pvrVector3f def_val) { return def_val; }
        public pvrQuatf getTrackedDeviceQuatfProperty(IntPtr hmdh, pvrTrackedDeviceType device, pvrTrackedDeviceProp prop, pvrQuatf def_val) { return def_val; }
        public pvrQuatf getTrackedDeviceInt64Property(IntPtr hmdh, pvrTrackedDeviceType device, pvrTrackedDeviceProp prop, long def_val) { return default(pvrQuatf); }

        public pvrResult calibrateRoomSpace(IntPtr hmdh, pvrVector3f floorCenter, float yaw, pvrVector2f[] boundaryPoints, uint boundaryPointsCount)
        {
            LastFloorCenter = floorCenter;
            LastYaw = yaw;
            boundary = new pvrVector2f[boundaryPointsCount];
            Array.Copy(boundaryPoints, boundary, boundaryPointsCount);
            return pvrResult.pvr_success;
        }

        /// <summary>
        /// With a null buffer sets the count to the number of stored points; otherwise copies as
        /// many as fit in the count and sets the count to the number copied.
        /// </summary>
        public pvrResult getRoomSpaceBoundary(IntPtr hmdh, pvrVector2f[] boundaryPoints, ref uint boundaryPointsCount)
        {
            if (boundaryPoints == null)
            {
                boundaryPointsCount = (uint)boundary.Length;
                return pvrResult.pvr_success;
            }
            uint n = Math.Min(boundaryPointsCount, (uint)boundary.Length);
            Array.Copy(boundary, boundaryPoints, n);
            boundaryPointsCount = n;
            return pvrResult.pvr_success;
        }
    }
}
