// Stands in for the eye-tracker library (Tobii.StreamEngine), which cannot be had here: a plain
// stand-in of the device, with only the members that TobiiManager and AutoTuneIPD call. It reports
// the devices that the start plugs in (none unless told), opens a device on a known url, gives
// device info, and always refuses a licence, so nothing behind the licence is ever reached through
// it. Calls on a zero or unknown device answer an error.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Tobii.StreamEngine
{
    /// <summary>
    /// Holds only four of the library's error codes, so no other code ever comes back from this
    /// stub.
    /// </summary>
    public enum tobii_error_t
    {
        TOBII_ERROR_NO_ERROR,
        TOBII_ERROR_INVALID_PARAMETER,
        TOBII_ERROR_CONNECTION_FAILED,
        TOBII_ERROR_INSUFFICIENT_LICENSE,
    }

    public enum tobii_log_level_t
    {
        TOBII_LOG_LEVEL_ERROR,
        TOBII_LOG_LEVEL_WARN,
        TOBII_LOG_LEVEL_INFO,
        TOBII_LOG_LEVEL_DEBUG,
        TOBII_LOG_LEVEL_TRACE,
    }

    public enum tobii_validity_t
    {
        TOBII_VALIDITY_INVALID,
        TOBII_VALIDITY_VALID,
    }

    public enum tobii_enabled_eye_t
    {
        TOBII_ENABLED_EYE_LEFT,
        TOBII_ENABLED_EYE_RIGHT,
        TOBII_ENABLED_EYE_BOTH,
    }

    public enum tobii_license_validation_result_t
    {
        TOBII_LICENSE_VALIDATION_RESULT_OK,
        TOBII_LICENSE_VALIDATION_RESULT_INVALID,
    }

    public enum tobii_lens_configuration_writable_t
    {
        TOBII_LENS_CONFIGURATION_NOT_WRITABLE,
        TOBII_LENS_CONFIGURATION_WRITABLE,
    }

    public struct TobiiVector2
    {
        public float x;
        public float y;
    }

    public struct TobiiVector3
    {
        public float x;
        public float y;
        public float z;
    }

    public struct tobii_custom_log_t
    {
        public IntPtr log_context;
        public Interop.tobii_log_func_t log_func;
    }

    /// <summary>
    /// Carries only the generation; the library's struct also has serial number, model and firmware
    /// fields.
    /// </summary>
    public struct tobii_device_info_t
    {
        public string generation;
    }

    public struct tobii_wearable_consumer_eye_t
    {
        public tobii_validity_t position_guide_validity;
        /// <summary>Where the eye sits in the lens, 0..1 on each axis, 0.5 is centred.</summary>
        public TobiiVector2 position_guide_xy;
    }

    public struct tobii_wearable_consumer_data_t
    {
        public tobii_wearable_consumer_eye_t left;
        public tobii_wearable_consumer_eye_t right;
    }

    public struct tobii_wearable_foveated_gaze_t
    {
    }

    public struct tobii_wearable_advanced_data_t
    {
    }

    public struct tobii_lens_configuration_t
    {
        public TobiiVector3 left_xyz;
        public TobiiVector3 right_xyz;
    }

    public delegate void tobii_device_url_receiver_t(string url, IntPtr user_data);
    public delegate void tobii_wearable_consumer_data_callback_t(ref tobii_wearable_consumer_data_t data, IntPtr user_data);
    public delegate void tobii_wearable_foveated_gaze_callback_t(ref tobii_wearable_foveated_gaze_t data, IntPtr user_data);
    public delegate void tobii_wearable_advanced_data_callback_t(ref tobii_wearable_advanced_data_t data, IntPtr user_data);

    public static class Interop
    {
        public enum tobii_field_of_use_t
        {
            TOBII_FIELD_OF_USE_STORE_OR_TRANSFER_FALSE,
            TOBII_FIELD_OF_USE_STORE_OR_TRANSFER_TRUE,
        }

        public delegate void tobii_log_func_t(IntPtr log_context, tobii_log_level_t level, string text);

        /// <summary>The generation every stand-in device reports.</summary>
        public const string Generation = "SIM1";

        // The library is called from the main thread and from TobiiManager's thread.
        private static readonly object _lock = new object();
        private static readonly List<string> _pluggedUrls = new List<string>();
        private static readonly HashSet<nint> _apis = new HashSet<nint>();
        private static readonly Dictionary<nint, string> _devices = new Dictionary<nint, string>();
        private static long _nextHandle = 1;

        /// <summary>The start plugs a device in; enumeration reports it from then on.</summary>
        public static void PlugIn(string url)
        {
            lock (_lock)
            {
                if (!_pluggedUrls.Contains(url))
                {
                    _pluggedUrls.Add(url);
                }
            }
        }

        /// <summary>Back to the first state: nothing plugged in, no api or device open.</summary>
        public static void Reset()
        {
            lock (_lock)
            {
                _pluggedUrls.Clear();
                _apis.Clear();
                _devices.Clear();
                _nextHandle = 1;
            }
        }

        public static string tobii_error_message(tobii_error_t error)
        {
            switch (error)
            {
                case tobii_error_t.TOBII_ERROR_NO_ERROR: return "No error.";
                case tobii_error_t.TOBII_ERROR_INVALID_PARAMETER: return "Invalid parameter.";
                case tobii_error_t.TOBII_ERROR_CONNECTION_FAILED: return "Connection failed.";
                case tobii_error_t.TOBII_ERROR_INSUFFICIENT_LICENSE: return "Insufficient license.";
                default: return "Unknown error.";
            }
        }

        /// <summary>
        /// The custom log is not kept, so its function is never called, unlike the library, which
        /// reports its messages through it.
        /// </summary>
        public static tobii_error_t tobii_api_create(out nint api, tobii_custom_log_t custom_log)
        {
            lock (_lock)
            {
                api = (nint)_nextHandle++;
                _apis.Add(api);
            }
            return tobii_error_t.TOBII_ERROR_NO_ERROR;
        }

        public static tobii_error_t tobii_api_destroy(nint api)
        {
            lock (_lock)
            {
                return _apis.Remove(api) ? tobii_error_t.TOBII_ERROR_NO_ERROR : tobii_error_t.TOBII_ERROR_INVALID_PARAMETER;
            }
        }

        public static tobii_error_t tobii_enumerate_local_device_urls_internal(nint api, tobii_device_url_receiver_t receiver, IntPtr user_data)
        {
            string[] urls;
            lock (_lock)
            {
                if (!_apis.Contains(api) || receiver == null)
                {
                    return tobii_error_t.TOBII_ERROR_INVALID_PARAMETER;
                }
                urls = _pluggedUrls.ToArray();
            }
            // The receiver runs outside the lock, on the caller's thread.
            foreach (string url in urls)
            {
                receiver(url, user_data);
            }
            return tobii_error_t.TOBII_ERROR_NO_ERROR;
        }

        public static tobii_error_t tobii_device_create(nint api, string url, tobii_field_of_use_t field_of_use, out nint device)
        {
            device = 0;
            lock (_lock)
            {
                if (!_apis.Contains(api) || string.IsNullOrEmpty(url))
                {
                    return tobii_error_t.TOBII_ERROR_INVALID_PARAMETER;
                }
                if (!_pluggedUrls.Contains(url))
                {
                    return tobii_error_t.TOBII_ERROR_CONNECTION_FAILED;
                }
                device = (nint)_nextHandle++;
                _devices.Add(device, url);
            }
            return tobii_error_t.TOBII_ERROR_NO_ERROR;
        }

        /// <summary>
        /// Opening a device with licences: no licence is valid here, so it always refuses, marks
        /// each licence given as invalid and hands back no device.
        /// </summary>
        public static tobii_error_t tobii_device_create_ex(nint api, string url, tobii_field_of_use_t field_of_use, string[] licenses, List<tobii_license_validation_result_t> license_results, out nint device)
        {
            device = 0;
            if (licenses != null && license_results != null)
            {
                foreach (string license in licenses)
                {
                    license_results.Add(tobii_license_validation_result_t.TOBII_LICENSE_VALIDATION_RESULT_INVALID);
                }
            }
            return tobii_error_t.TOBII_ERROR_INSUFFICIENT_LICENSE;
        }

        public static tobii_error_t tobii_get_device_info(nint device, out tobii_device_info_t device_info)
        {
            device_info = new tobii_device_info_t();
            tobii_error_t error = Check(device);
            if (error == tobii_error_t.TOBII_ERROR_NO_ERROR)
            {
                device_info.generation = Generation;
            }
            return error;
        }

        public static tobii_error_t tobii_device_destroy(nint device)
        {
            lock (_lock)
            {
                return _devices.Remove(device) ? tobii_error_t.TOBII_ERROR_NO_ERROR : tobii_error_t.TOBII_ERROR_INVALID_PARAMETER;
            }
        }

        /// <summary>
        /// Does not reconnect anything: it only reports whether the device's url is plugged in
        /// again, so a lost device comes back as soon as PlugIn is called for that url.
        /// </summary>
        public static tobii_error_t tobii_device_reconnect(nint device)
        {
            return Check(device);
        }

        /// <summary>
        /// Sleeps 10 ms and succeeds without checking the handles, where the library blocks until a
        /// device has callbacks ready or a timeout passes.
        /// </summary>
        public static tobii_error_t tobii_wait_for_callbacks(nint[] devices)
        {
            if (devices == null || devices.Length == 0)
            {
                return tobii_error_t.TOBII_ERROR_INVALID_PARAMETER;
            }
            Thread.Sleep(10);
            return tobii_error_t.TOBII_ERROR_NO_ERROR;
        }

        /// <summary>
        /// Never runs any subscribed callback, so consumer data, foveated gaze and advanced data
        /// never arrive; in the library this call delivers them.
        /// </summary>
        public static tobii_error_t tobii_device_process_callbacks(nint device)
        {
            return Check(device);
        }

        /// <summary>
        /// Subscriptions are not recorded: the callback is dropped after the null check, and
        /// unsubscribing succeeds for any open device.
        /// </summary>
        public static tobii_error_t tobii_wearable_consumer_data_subscribe(nint device, tobii_wearable_consumer_data_callback_t callback, IntPtr user_data = default)
        {
            return callback == null ? tobii_error_t.TOBII_ERROR_INVALID_PARAMETER : Check(device);
        }

        public static tobii_error_t tobii_wearable_consumer_data_unsubscribe(nint device)
        {
            return Check(device);
        }

        public static tobii_error_t tobii_wearable_foveated_gaze_subscribe(nint device, tobii_wearable_foveated_gaze_callback_t callback, IntPtr user_data = default)
        {
            return callback == null ? tobii_error_t.TOBII_ERROR_INVALID_PARAMETER : Check(device);
        }

        public static tobii_error_t tobii_wearable_foveated_gaze_unsubscribe(nint device)
        {
            return Check(device);
        }

        public static tobii_error_t tobii_wearable_advanced_data_subscribe(nint device, tobii_wearable_advanced_data_callback_t callback, IntPtr user_data = default)
        {
            return callback == null ? tobii_error_t.TOBII_ERROR_INVALID_PARAMETER : Check(device);
        }

        public static tobii_error_t tobii_wearable_advanced_data_unsubscribe(nint device)
        {
            return Check(device);
        }

        /// <summary>
        /// The calibration calls only check the device; no data is collected or applied.
        /// </summary>
        public static tobii_error_t tobii_calibration_start(nint device, tobii_enabled_eye_t enabled_eye)
        {
            return Check(device);
        }

        public static tobii_error_t tobii_calibration_stop(nint device)
        {
            return Check(device);
        }

        public static tobii_error_t tobii_calibration_collect_data_3d(nint device, float x, float y, float z)
        {
            return Check(device);
        }

        public static tobii_error_t tobii_calibration_compute_and_apply(nint device)
        {
            return Check(device);
        }

        public static tobii_error_t tobii_lens_configuration_writable(nint device, out tobii_lens_configuration_writable_t writable)
        {
            tobii_error_t error = Check(device);
            writable = error == tobii_error_t.TOBII_ERROR_NO_ERROR
                ? tobii_lens_configuration_writable_t.TOBII_LENS_CONFIGURATION_WRITABLE
                : tobii_lens_configuration_writable_t.TOBII_LENS_CONFIGURATION_NOT_WRITABLE;
            return error;
        }

        /// <summary>
        /// The lens configuration is not stored or used anywhere; the call only checks the device.
        /// </summary>
        public static tobii_error_t tobii_set_lens_configuration(nint device, ref tobii_lens_configuration_t lens_configuration)
        {
            return Check(device);
        }

        /// <summary>
        /// A zero or unknown device is an invalid parameter; an open device whose url was unplugged
        /// has lost its connection.
        /// </summary>
        private static tobii_error_t Check(nint device)
        {
            lock (_lock)
            {
                if (device == 0 || !_devices.TryGetValue(device, out string url))
                {
                    return tobii_error_t.TOBII_ERROR_INVALID_PARAMETER;
                }
                return _pluggedUrls.Contains(url) ? tobii_error_t.TOBII_ERROR_NO_ERROR : tobii_error_t.TOBII_ERROR_CONNECTION_FAILED;
            }
        }
    }
}
