/*
 * Wraps one process-wide PVRInterface, set up once in the static constructor, and binds most of
 * its calls to a single HMD handle owned by each client. The handle starts as IntPtr.Zero and is
 * filled in by init through createHmd, so init must succeed before the handle-based methods get a
 * real device. Each method forwards its arguments plus the handle to the matching interface call
 * and returns that call's result unchanged. Version, time, projection math, eye poses, handedness
 * flip, display state, client list and logging calls skip the handle. Dispose, or the finalizer,
 * destroys the handle once and clears it.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace PVR
{
    public class PVRClient : IDisposable
    {
        /// <summary>
        /// Static, so every PVRClient instance shares this one interface object and its initialised
        /// state; only the HMD handle differs per instance.
        /// </summary>
        static private PVRInterface pvr_int;

        /// <summary>
        /// Native HMD handle owned by this instance; zero means none has been created yet or it was
        /// already destroyed, which is what Dispose checks before calling destroyHmd.
        /// </summary>
        private IntPtr hmdh = IntPtr.Zero;
        public IntPtr Handle
        {
            get { return hmdh; }
        }

        /// <summary>
        /// Set by Dispose so the handle-release block runs at most once, whether Dispose is called
        /// explicitly, repeatedly, or from the finalizer.
        /// </summary>
        private bool isDisposed;

        /// <summary>
        /// Runs once, before the first instance is built or any static member is touched, so
        /// initialise always precedes createHmd; if it throws, every later use of the type fails
        /// with a TypeInitializationException.
        /// </summary>
        static PVRClient()
        {
            pvr_int = new PVRInterface();
            pvr_int.initialise();
        }

        public PVRClient()
        {
        }

        /// <summary>
        /// Runs only if Dispose() was never called, since Dispose suppresses finalization; it still
        /// releases the native handle.
        /// </summary>
        ~PVRClient()
        {
            Dispose(false);
        }

        /// <summary>
        /// createHmd writes the new handle straight into hmdh by ref; the method reports true only
        /// for pvr_success, and every other pvrResult becomes false.
        /// </summary>
        public bool init()
        {
            return pvr_int.createHmd(ref hmdh) == pvrResult.pvr_success;
        }

        public string getVersionString()
        {
            return pvr_int.getVersionString();
        }

        public double getTimeSeconds()
        {
            return pvr_int.getTimeSeconds();
        }

        public pvrResult getHmdInfo(ref pvrHmdInfo outInfo)
        {
            return pvr_int.getHmdInfo(hmdh, ref outInfo);
        }

        public pvrResult getEyeDisplayInfo(pvrEyeType eye, ref pvrDisplayInfo outInfo)
        {
            return pvr_int.getEyeDisplayInfo(hmdh, eye, ref outInfo);
        }

        public pvrResult getEyeRenderInfo(pvrEyeType eye, ref pvrEyeRenderInfo outInfo)
        {
            return pvr_int.getEyeRenderInfo(hmdh, eye, ref outInfo);
        }

        public pvrResult getHmdStatus(ref pvrHmdStatus outInfo)
        {
            return pvr_int.getHmdStatus(hmdh, ref outInfo);
        }

        public pvrResult getTrackingOriginType(ref pvrTrackingOrigin outOrigin)
        {
            return pvr_int.getTrackingOriginType(hmdh, ref outOrigin);
        }

        public pvrResult setTrackingOriginType(pvrTrackingOrigin outOrigin)
        {
            return pvr_int.setTrackingOriginType(hmdh, outOrigin);
        }

        public pvrResult recenterTrackingOrigin()
        {
            return pvr_int.recenterTrackingOrigin(hmdh);
        }

        public pvrResult getTrackingState(double absTime, ref pvrTrackingState outState)
        {
            return pvr_int.getTrackingState(hmdh, absTime, ref outState);
        }

        public pvrResult getInputState(ref pvrInputState inputState)
        {
            return pvr_int.getInputState(hmdh, ref inputState);
        }

        public pvrResult triggerHapticPulse(pvrTrackedDeviceType device, float intensity)
        {
            // Convenience overload that fixes the pulse at 0.005 seconds with frequency 0 and
            // forwards intensity as the amplitude.
            return pvr_int.triggerHapticPulse(hmdh, device, intensity, 0.005f, 0f);
        }

        public pvrResult triggerHapticPulse(pvrTrackedDeviceType device, float amplitude, float durationSeconds, float frequency)
        {
            return pvr_int.triggerHapticPulse(hmdh, device, amplitude, durationSeconds, frequency);
        }

        /// <summary>
        /// def_val is handed to the interface call along with the key; the float it returns is
        /// passed back as is.
        /// </summary>
        public float getFloatConfig(String key, float def_val)
        {
            return pvr_int.getFloatConfig(hmdh, key, def_val);
        }

        public pvrResult setFloatConfig(String key, float val)
        {
            return pvr_int.setFloatConfig(hmdh, key, val);
        }

        public int getIntConfig(String key, int def_val)
        {
            return pvr_int.getIntConfig(hmdh, key, def_val);
        }

        public pvrResult setIntConfig(String key, int val)
        {
            return pvr_int.setIntConfig(hmdh, key, val);
        }

        /// <summary>
        /// Reads a string setting with two calls: the first asks only for the required buffer size,
        /// the second fills a buffer of that size.
        /// </summary>
        public string getStringConfig(String key)
        {
            // A null buffer with size 0 makes this call a size query; ret_size counts the bytes
            // needed, including the terminating NUL.
            int ret_size = pvr_int.getStringConfig(hmdh, key, null, 0);
            // A size of 0 or 1 (or a negative value) leaves room for at most the terminator, so
            // there is no text to read and an empty string is returned without a second call.
            if (ret_size <= 1)
            {
                return "";
            }

            // The buffer is exactly ret_size bytes, matching the size passed to the second call.
            byte[] buf = new byte[ret_size];
            pvr_int.getStringConfig(hmdh, key, buf, ret_size);

            // The bytes are decoded as ASCII and trailing NULs are trimmed; for example a ret_size
            // of 6 holding "hello" plus its terminator gives "hello".
            return System.Text.Encoding.ASCII.GetString(buf).TrimEnd('\0');
        }

        public pvrResult setStringConfig(String key, String val)
        {
            return pvr_int.setStringConfig(hmdh, key, val);
        }

        public double getPredictedDisplayTime(long frameIndex)
        {
            return pvr_int.getPredictedDisplayTime(hmdh, frameIndex);
        }

        public pvrResult getFovTextureSize(pvrEyeType eye, pvrFovPort fov, float pixelsPerDisplayPixel, ref pvrSizei outSize)
        {
            return pvr_int.getFovTextureSize(hmdh, eye, fov, pixelsPerDisplayPixel, ref outSize);
        }

        public void Matrix4f_Projection(pvrFovPort fov, float znear, float zfar, bool right_handled, ref pvrMatrix4f outMat)
        {
            // The handedness flag is passed as a byte, 1 for true and 0 for false.
            pvr_int.Matrix4f_Projection(fov, znear, zfar, (byte)(right_handled ? 1 : 0), ref outMat);
        }

        public void Matrix4f_OrthoSubProjection(pvrMatrix4f projection, pvrVector2f orthoScale, float orthoDistance, float hmdToEyeOffsetX, ref pvrMatrix4f outMat)
        {
            pvr_int.Matrix4f_OrthoSubProjection(projection, orthoScale, orthoDistance, hmdToEyeOffsetX, ref outMat);
        }

        /// <summary>
        /// Both arrays are expected to hold two poses, one per eye, as the SizeConst attributes
        /// state; outEyePoses is filled in place rather than replaced.
        /// </summary>
        public void calcEyePoses(pvrPosef headPose,
                                [In, MarshalAs(UnmanagedType.LPArray, SizeConst = 2)]
                                 pvrPosef[] hmdToEyePose,
                                [In, Out, MarshalAs(UnmanagedType.LPArray, SizeConst = 2)]
                                pvrPosef[] outEyePoses)
        {
            pvr_int.calcEyePoses(headPose, hmdToEyePose, outEyePoses);
        }

        public pvrResult Posef_FlipHandedness(ref pvrPosef inPose, ref pvrPosef outPose)
        {
            return pvr_int.Posef_FlipHandedness(ref inPose, ref outPose);
        }

        public pvrDispStateType getDisplayState(uint edid_vid, uint edid_pid)
        {
            return pvr_int.getDisplayState(edid_vid, edid_pid);
        }

        public int getClientCount()
        {
            return pvr_int.getClientCount();
        }

        /// <summary>
        /// pids is filled in place with at most buf_count entries; the returned count comes from
        /// the interface call.
        /// </summary>
        public int getClientPids([In, Out] uint[] pids, int buf_count)
        {
            return pvr_int.getClientPids(pids, buf_count);
        }

        public void logMessage(pvrLogLevel level, String message)
        {
            pvr_int.logMessage(level, message);
        }

        public int getTrackerCount()
        {
            return pvr_int.getTrackerCount(hmdh);
        }

        public pvrResult getTrackerDesc(uint idx, ref pvrTrackerDesc desc)
        {
            return pvr_int.getTrackerDesc(hmdh, idx, ref desc);
        }

        public pvrResult getTrackerPose(uint idx, ref pvrTrackerPose pose)
        {
            return pvr_int.getTrackerPose(hmdh, idx, ref pose);
        }

        public pvrVector3f getVector3fConfig(String key, pvrVector3f def_val)
        {
            return pvr_int.getVector3fConfig(hmdh, key, def_val);
        }

        public pvrResult setVector3fConfig(String key, pvrVector3f val)
        {
            return pvr_int.setVector3fConfig(hmdh, key, val);
        }

        public pvrQuatf getQuatfConfig(String key, pvrQuatf def_val)
        {
            return pvr_int.getQuatfConfig(hmdh, key, def_val);
        }

        public pvrResult setQuatfConfig(String key, pvrQuatf val)
        {
            return pvr_int.setQuatfConfig(hmdh, key, val);
        }

        public pvrQuatf getInt64Config(String key, long def_val)
        {
            return pvr_int.getInt64Config(hmdh, key, def_val);
        }

        public pvrResult setInt64Config(String key, Int64 val)
        {
            return pvr_int.setInt64Config(hmdh, key, val);
        }

        public pvrResult getConnectedDevices(ref uint pDevices)
        {
            return pvr_int.getConnectedDevices(hmdh, ref pDevices);
        }

        public pvrResult getTrackedDevicePoseState(pvrTrackedDeviceType device, double absTime, ref pvrPoseStatef state)
        {
            return pvr_int.getTrackedDevicePoseState(hmdh, device, absTime, ref state);
        }

        public float getTrackedDeviceFloatProperty(pvrTrackedDeviceType device, pvrTrackedDeviceProp prop, float def_val)
        {
            return pvr_int.getTrackedDeviceFloatProperty(hmdh, device, prop, def_val);
        }

        public int getTrackedDeviceIntProperty(pvrTrackedDeviceType device, pvrTrackedDeviceProp prop, int def_val)
        {
            return pvr_int.getTrackedDeviceIntProperty(hmdh, device, prop, def_val);
        }

        /// <summary>
        /// Unlike getStringConfig, this does no size query or decoding: the caller supplies the
        /// byte buffer and its size and receives the raw int result.
        /// </summary>
        public int getTrackedDeviceStringProperty(pvrTrackedDeviceType device, pvrTrackedDeviceProp prop, byte[] val, int size)
        {
            return pvr_int.getTrackedDeviceStringProperty(hmdh, device, prop, val, size);
        }

        public pvrVector3f getTrackedDeviceVector3fProperty(pvrTrackedDeviceType device, pvrTrackedDeviceProp prop, pvrVector3f def_val)
        {
            return pvr_int.getTrackedDeviceVector3fProperty(hmdh, device, prop, def_val);
        }

        public pvrQuatf getTrackedDeviceQuatfProperty(pvrTrackedDeviceType device, pvrTrackedDeviceProp prop, pvrQuatf def_val)
        {
            return pvr_int.getTrackedDeviceQuatfProperty(hmdh, device, prop, def_val);
        }

        public pvrQuatf getTrackedDeviceInt64Property(pvrTrackedDeviceType device, pvrTrackedDeviceProp prop, long def_val)
        {
            return pvr_int.getTrackedDeviceInt64Property(hmdh, device, prop, def_val);
        }

        /// <summary>
        /// boundaryPoints holds the room outline and boundaryPointsCount gives how many of its
        /// points to use.
        /// </summary>
        public pvrResult calibrateRoomSpace(pvrVector3f floorCenter, float yaw, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] pvrVector2f[] boundaryPoints, uint boundaryPointsCount)
        {
            return pvr_int.calibrateRoomSpace(hmdh, floorCenter, yaw, boundaryPoints, boundaryPointsCount);
        }

        /// <summary>
        /// With a null buffer only boundaryPointsCount is set, to the number of points stored; with
        /// a buffer, up to boundaryPointsCount points are filled in place and the count is set to
        /// the number written.
        /// </summary>
        public pvrResult getRoomSpaceBoundary([In, Out] pvrVector2f[] boundaryPoints, ref uint boundaryPointsCount)
        {
            return pvr_int.getRoomSpaceBoundary(hmdh, boundaryPoints, ref boundaryPointsCount);
        }

        /// <summary>
        /// Releases the handle now and suppresses finalization, so the finalizer will not call
        /// Dispose(false) later.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag is not consulted: the only resource is the unmanaged handle, which is
        /// released the same way on both the explicit and the finalizer path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (hmdh != IntPtr.Zero)
                {
                    pvr_int.destroyHmd(hmdh);
                    // Clearing the handle makes later calls on this instance pass zero instead of
                    // a handle that has already been destroyed.
                    hmdh = IntPtr.Zero;
                }
            }
            // Set even when no handle was ever created, so a client whose init failed is still
            // marked disposed.
            isDisposed = true;
        }
    }
}
