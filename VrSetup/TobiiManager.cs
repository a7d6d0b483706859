/*
 * Owns the Tobii Stream Engine connection and the setup panel flow. The first Update creates the
 * API handle and starts a background thread. That thread finds a device URL, picks a license file
 * by device generation, creates the device and subscribes to position-guide and gaze data. It then
 * pumps callbacks until the connection fails, retries reconnection, and destroys and rediscovers
 * the device if reconnection fails. Native callbacks are republished as EventManager events for
 * components such as the IPD screen. Start waits for the PVR session, sets the IPD auto-adjust
 * config and opens the calibration panel; OnDestroy stops and joins the thread before releasing
 * the device and API.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using AOT;
using DG.Tweening;
using PVR;
using PVR.Unity;
using PVR.Input;
using Tobii.StreamEngine;
using UnityEngine;

public class TobiiManager : MonoBehaviour
{
    /// <summary>
    /// The values double as indexes into PanelList, so the list must be ordered to match this enum.
    /// </summary>
    public enum Panel
    {
        CALIBRATION = 0,
        CALIBRATION_INSTRUCTION = 1,
        PANEL = 2,
        AUTO_REGULATION_ANOMALY_1 = 3,
        AUTO_REGULATION_ANOMALY_2 = 4,
        HEADSET_POSITION_ADJUSTMENT = 5,
        AUTO_TUNE_IPD = 6,    
        EYETRACKING_OVER = 7,
    }
    
    public static TobiiManager instance = null;
    
    public List<GameObject> PanelList;

    /// <summary>
    /// _api is created in Update, and _device is set by the background thread. IntPtr.Zero in
    /// _device means no device is connected, and most public methods return early on it.
    /// </summary>
    private nint _api;
    private nint _device;
    private string _url;
    /// <summary>
    /// Index of the panel currently shown. It starts at 0, so the first ChangePanel call hides
    /// PanelList[0].
    /// </summary>
    private int _panelIndex;
    /// <summary>
    /// Read once after each device creation; TobiiSetLensConfigurationExtended writes lens data
    /// only when this reports writable.
    /// </summary>
    private tobii_lens_configuration_writable_t _writable;
    /// <summary>
    /// Held in a static field so the delegate handed to native URL enumeration stays referenced.
    /// </summary>
    private static readonly tobii_device_url_receiver_t _deviceUrlReceiver = DeviceUrlReceiver;

    public nint API => _api;
    public nint Device => _device;
    public int AppIndex => _appIndex;
    private int _appIndex = 1;
    private readonly object _deviceLock = new object();
    /// <summary>
    /// License text passed to tobii_device_create_ex; LoadLicense fills it before each device
    /// creation.
    /// </summary>
    private string _license = "";
    /// <summary>
    /// Created in the constructor but started only once, in the first Update after the API creation
    /// attempt.
    /// </summary>
    private readonly Thread _backgroundThread;
    private bool _processInBackground = true;
    private bool _ready;

    /// <summary>
    /// Only gives the thread its entry point; nothing runs until Update starts it.
    /// </summary>
    public TobiiManager()
    {
        _processInBackground = true;
        _backgroundThread = new Thread(ProcessLoop) { IsBackground = true };
    }

    private string tobiiErrorMessage(tobii_error_t error)
    {
        return Interop.tobii_error_message(error);
    }
    
    private void ProcessLoop()
    {
        tobii_error_t error = tobii_error_t.TOBII_ERROR_NO_ERROR;

        // Each outer pass either creates a device or handles a failed one, then falls into the
        // callback pump below. Clearing _processInBackground ends both loops.
        while (_processInBackground)
        {
            if (_device == IntPtr.Zero)
            {
                _url = null;

                List<string> urls = new List<string>();
                // Pins the list so DeviceUrlReceiver can recover it from the user-data pointer;
                // the handle is freed once the enumeration has returned.
                GCHandle handle = GCHandle.Alloc(urls);

                tobii_error_t enumerateError = Interop.tobii_enumerate_local_device_urls_internal(_api, _deviceUrlReceiver, GCHandle.ToIntPtr(handle));
                handle.Free();
                if (enumerateError == tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    // The first non-empty URL is used. If none is found, the thread sleeps 1 s and
                    // enumerates again.
                    for (int i = 0; i < urls.Count; i++)
                    {
                        if (!string.IsNullOrEmpty(urls[i]))
                        {
                            _url = urls[i];
                            break;
                        }
                    }

                    if (!string.IsNullOrEmpty(_url))
                    {
                        PiLog.i(instance, "device url:" + _url);
                    }
                }

                if (string.IsNullOrEmpty(_url))
                {
                    Thread.Sleep(1000);
                    continue;
                }

                // A temporary device is opened without a license only to read its generation. XR5
                // uses se_license_key_tobii_xr5.bytes, while any other generation uses
                // se_license_key_tobii.bytes. If either call fails, LoadLicense falls back to its
                // default file.
                tobii_error_t tempError = Interop.tobii_device_create(_api, _url, Interop.tobii_field_of_use_t.TOBII_FIELD_OF_USE_STORE_OR_TRANSFER_FALSE, out var tempDevice);
                if(tempError == tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    tobii_error_t infoError = Interop.tobii_get_device_info(tempDevice, out var deviceInfo);
                    if (infoError == tobii_error_t.TOBII_ERROR_NO_ERROR)
                    {
                        PiLog.i(instance, "Device Info Generation: " + deviceInfo.generation);

                        string keyPath = "se_license_key_tobii.bytes";
                        if (deviceInfo.generation == "XR5")
                        {
                            keyPath = "se_license_key_tobii_xr5.bytes";
                        }

                        LoadLicense(keyPath);
                    }
                    else
                    {
                        PiLog.i(instance, "Get device info failed: " + tobiiErrorMessage(infoError));
                        LoadLicense();
                    }
                    Interop.tobii_device_destroy(tempDevice);
                }
                else
                {
                    PiLog.i(instance, "Temp device create failed: " + tobiiErrorMessage(tempError));
                    LoadLicense();
                }

                var validationResult = new List<tobii_license_validation_result_t>();
                // The real device is created with the loaded license. On success, both data
                // streams are subscribed and lens writability is read; on failure, the loop waits
                // 200 ms and starts over from URL discovery.
                error = Interop.tobii_device_create_ex(_api, _url, Interop.tobii_field_of_use_t.TOBII_FIELD_OF_USE_STORE_OR_TRANSFER_FALSE, new string[] { _license }, validationResult, out _device);
                
                if (error == tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    PiLog.i(instance, "device:" + _device);
                    TobiiWearableSubscribe();
                    TobiiGazeSubscribe();
                    Interop.tobii_lens_configuration_writable(_device, out _writable);
                }
                else
                {
                    PiLog.i(instance, "deviceError:" + tobiiErrorMessage(error));
                    Thread.Sleep(200);
                    continue;
                }
            }
            else
            {
                // Reached with a live device only after the pump breaks out on a connection
                // failure. A reconnect is tried after each 500 ms pause, and count is checked
                // before it is increased. Attempts therefore run at counts 0 through 6: at most 7
                // tries over about 3.5 s.
                if (error == tobii_error_t.TOBII_ERROR_CONNECTION_FAILED)
                {
                    int count = 0;
                    while (error == tobii_error_t.TOBII_ERROR_CONNECTION_FAILED)
                    {
                        PiLog.i(instance, "try tobii_device_reconnect: " + count);
                        Thread.Sleep(500);
                        error = Interop.tobii_device_reconnect(_device);
                        if (error == tobii_error_t.TOBII_ERROR_NO_ERROR || count > 5)
                            break;
                        count++;
                    }
                }

                // If reconnecting did not succeed, the streams are unsubscribed, the device is
                // destroyed and _device is reset, so the next pass rediscovers it.
                if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    PiLog.i(instance, "tobi api failed with error:" + tobiiErrorMessage(error));
                    TobiiWearableUnsubscribe();
                    TobiiGazeUnsubscribe();
                    Interop.tobii_device_destroy(_device);
                    _device = IntPtr.Zero;
                    continue;
                }
                
            }

            nint[] devices = new nint[1] { _device };
            while (_processInBackground)
            {
                // Blocks until the device has data, then runs the subscribed callbacks on this
                // thread. Only a connection failure leaves the pump; other errors are ignored.
                Interop.tobii_wait_for_callbacks(devices);
                error = Interop.tobii_device_process_callbacks(_device);
                if (error == tobii_error_t.TOBII_ERROR_CONNECTION_FAILED)
                {
                    PiLog.i(instance, "Reconnecting...");
                    break;
                }
                
            }
        }
    }

    private void Awake()
    {
        DOTween.Init();
        DOTween.logBehaviour = LogBehaviour.Verbose;
        
        // Sets the static instance that other components and the static native callbacks use, then
        // loads localization before any panel is shown.
        instance = this;
        LocalizationManager.Instance.getLanguage();
        LocalizationManager.Instance.LoadLanguage();
    }
    
    private void Update()
    {
        // _ready makes this block run once. The API is created with LogCallback as its logger, and
        // the thread is started whether or not creation succeeded.
        if (!_ready)
        {
            tobii_custom_log_t logger = new tobii_custom_log_t()
            {
                log_context = IntPtr.Zero,
                log_func = LogCallback,
            };
            
            tobii_error_t error = Interop.tobii_api_create(out _api, logger);
            if (error == tobii_error_t.TOBII_ERROR_NO_ERROR)
            {
                PiLog.i(instance, "api:" + _api);
            }
            else
            {
                PiLog.i(instance, "apiError:" + error.ToString());
            }
            
            _backgroundThread.Start();
            _ready = true;
        }
    }

    private void LoadLicense(string licenseName = null)
    {
        // Defaults to se_license_key_tobii.bytes when no name is given. The file is read from
        // StreamingAssets and decoded as UTF-16 (Encoding.Unicode) into _license.
        string _licenseFile = "/se_license_key_tobii.bytes";

        if (!string.IsNullOrEmpty(licenseName))
        {
            _licenseFile = "/" + licenseName;
        }
        
        string path = Application.streamingAssetsPath + _licenseFile;
        byte[] bytes = new byte[0];
        bytes = System.IO.File.ReadAllBytes(path);
        Debug.Log("File loaded: " + path);
        _license = System.Text.Encoding.Unicode.GetString(bytes);
    }

    private void Start()
    {
        StartCoroutine(WaitForPVRSessionAndInitialize());
    }

    private IEnumerator WaitForPVRSessionAndInitialize()
    {
        PiLog.i(instance, "Waiting for PVRSession to be ready...");
        
        // Polls every 0.1 s until the session object, its client and its ready flag are all in
        // place.
        while (PVRSession.instance == null || 
               PVRSession.instance.client == null || 
               !PVRSession.instance.ready)
        {
            yield return new WaitForSeconds(0.1f);
        }
        
        PiLog.i(instance, "PVRSession is ready, setting config...");
        
        // This config is set before any panel is shown; the CALIBRATION panel appears only after
        // it.
        pvrResult result = PVRSession.instance.setIntConfig("disable_hmd_ipd_auto_adjust", 1);
        PiLog.i(instance, "Config set result: " + result);

        ChangePanel(Panel.CALIBRATION);
    }
    
    public void FinishCalibration()
    {
        PVRSession.instance.setIntConfig("eyetracking_calibrated", 1);
    }

    public void ChangePanel(Panel index)
    {
        ChangePanel((int)index);
    }

    /// <summary>
    /// Hides the current panel before showing the new one, so index must be a valid PanelList
    /// position. Selecting the panel already shown hides it and then shows it again, leaving it
    /// active.
    /// </summary>
    public void ChangePanel(int index)
    {
        PanelList[_panelIndex].SetActive(false);
        PanelList[index].SetActive(true);
        _panelIndex = index;
    }

    public void TobiiWearableSubscribe()
    {
        if (_device == IntPtr.Zero)
        {
            return;
        }
        tobii_error_t subscribeError = Interop.tobii_wearable_consumer_data_subscribe(_device, PositionGuideCallback);
        PiLog.i(instance, "subscribeError:" + subscribeError);
    }

    public void TobiiWearableUnsubscribe()
    {
        if (_device == IntPtr.Zero)
        {
            return;
        }
        tobii_error_t error = Interop.tobii_wearable_consumer_data_unsubscribe(_device);
        PiLog.i(instance, "WearableUnsubscribeError:" + tobiiErrorMessage(error));
    }

    public void TobiiGazeSubscribe()
    {
        if (_device == IntPtr.Zero)
        {
            return;
        }
        tobii_error_t error = Interop.tobii_wearable_foveated_gaze_subscribe(_device, GazePointCallback);
        PiLog.i(instance, "gazeError:" + tobiiErrorMessage(error));
    }

    public void TobiiGazeUnsubscribe()
    {
        if (_device == IntPtr.Zero)
        {
            return;
        }
        tobii_error_t error = Interop.tobii_wearable_foveated_gaze_unsubscribe(_device);
        PiLog.i(instance, "GazeUnsubscribeError:" + tobiiErrorMessage(error));
    }
    
    public void TobiiAdvanceSubscribe()
    {
        if (_device == IntPtr.Zero)
        {
            return;
        }
        tobii_error_t advanceSubscribeError = Interop.tobii_wearable_advanced_data_subscribe(_device, AdvanceDataCallback);
        PiLog.i(instance, "advanceSubscribeError:" + tobiiErrorMessage(advanceSubscribeError));
    }

    public void TobiiAdvanceUnsubscribe()
    {
        tobii_error_t error = Interop.tobii_wearable_advanced_data_unsubscribe(_device);
        PiLog.i(instance, "advanceUnsubscribeError:" + tobiiErrorMessage(error));
    }

    public bool TobiiCalibrationStart()
    {
        tobii_error_t error;
        // Returns false when there is no device or the start call reports an error. Only the
        // device check and the start call run under _deviceLock.
        lock (_deviceLock)
        {
            if (_device == IntPtr.Zero)
            {
                return false;
            }
            PiLog.i(instance, "TobiiCalibrationStart start");
            error = Interop.tobii_calibration_start(_device, tobii_enabled_eye_t.TOBII_ENABLED_EYE_BOTH);
            PiLog.i(instance, "TobiiCalibrationStart end");
        }
        PiLog.i(instance, "startError:" + tobiiErrorMessage(error));
        if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            return false;
        }
        return true;
    }

    public void TobiiCalibrationStop()
    {
        if (_device == IntPtr.Zero)
        {
            return;
        }
        PiLog.i(instance, "TobiiCalibrationStop start");
        var error = Interop.tobii_calibration_stop(_device);
        PiLog.i(instance, "TobiiCalibrationStop end");
        PiLog.i(instance, "stopError:" + tobiiErrorMessage(error));
    }
        
    public void TobiiCalibrationCollectData(Vector3 pos)
    {
        if (_device == IntPtr.Zero)
        {
            return;
        }
        PiLog.i(instance, "TobiiCalibrationCollectData start");
        var error = Interop.tobii_calibration_collect_data_3d(_device, pos.x, pos.y, pos.z);
        PiLog.i(instance, "TobiiCalibrationCollectData end");
        PiLog.i(instance, "collectDataError:" + tobiiErrorMessage(error));
    }

    public bool TobiiCalibrationApply()
    {
        if (_device == IntPtr.Zero)
        {
            return false;
        }
        PiLog.i(instance, "TobiiCalibrationApply start");
        // Returns true only when compute-and-apply reports no error; the error text is logged
        // either way.
        var error = Interop.tobii_calibration_compute_and_apply(_device);
        PiLog.i(instance, "TobiiCalibrationApply end");
        PiLog.i(instance, "applyError:" + tobiiErrorMessage(error));
        if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            return false;
        }
        return true;
    }

    public void TobiiSetLensConfigurationExtended(float ipd)
    {
        // The value is reduced by 3 and split evenly, with the left lens at plus half and the
        // right at minus half on x. For example, 64 becomes 61, giving 30.5 and -30.5.
        ipd = ipd - 3;
        
        tobii_lens_configuration_t lens_configuration = new tobii_lens_configuration_t();
        lens_configuration.left_xyz = new TobiiVector3
        {
            x = ipd / 2,
            y = 0,
            z = 0
        };
        lens_configuration.right_xyz = new TobiiVector3
        {
            x = -ipd / 2,
            y = 0,
            z = 0
        };

        // Nothing is written unless the device reported a writable lens configuration. With no
        // device, error stays NO_ERROR and nothing is logged.
        if(_writable == tobii_lens_configuration_writable_t.TOBII_LENS_CONFIGURATION_WRITABLE)
        {
            tobii_error_t error =  tobii_error_t.TOBII_ERROR_NO_ERROR;
            if (_device != IntPtr.Zero)
            {
                error = Interop.tobii_set_lens_configuration(_device, ref lens_configuration);
            }
            
            if( error != tobii_error_t.TOBII_ERROR_NO_ERROR)
            {
                PiLog.i(instance, "set lens configuration: " + tobiiErrorMessage(error));
            }
        }
    }

    private void OnDestroy() {

        PiLog.i(instance, "TobiiManager onDestroy start");
        // Clearing the flag ends both loops in ProcessLoop, but Join still waits out the current
        // pass, which may be in tobii_wait_for_callbacks or a sleep.
        _processInBackground = false;
        // wait for background thread to terminate run...
        _backgroundThread.Join();

        // The device and API handles are released only after the thread has stopped using them.
        if (_device != IntPtr.Zero)
        {
            TobiiWearableUnsubscribe();
            TobiiGazeUnsubscribe();
            Interop.tobii_device_destroy(_device);
            _device = IntPtr.Zero;
        }
        Interop.tobii_api_destroy(_api);
        instance = null;
        PiLog.i(instance, "TobiiManager onDestroy end");
    }

    [MonoPInvokeCallback(typeof(Interop.tobii_log_func_t))]
    private static void LogCallback(IntPtr context, tobii_log_level_t level, string text)
    {
        PiLog.i(instance, level.ToString() + " " + text);
    }

    [MonoPInvokeCallback(typeof(tobii_device_url_receiver_t))]
    private static void DeviceUrlReceiver(string url, IntPtr userData)
    {
        // Recovers the list that ProcessLoop pinned and passed as user data. The handle is valid
        // only during the enumeration call, before ProcessLoop frees it.
        GCHandle handle = GCHandle.FromIntPtr(userData);
        List<string> urls = handle.Target as List<string>;
        urls.Add(url);
    }

    // wearable data (position guide)
    [MonoPInvokeCallback(typeof(tobii_wearable_consumer_data_callback_t))]
    private static void PositionGuideCallback(ref tobii_wearable_consumer_data_t data, IntPtr user_data)
    {
        // Runs on the background thread inside tobii_device_process_callbacks and republishes each
        // sample under "TobiiWearableSubscribe", the event AutoTuneIPD listens to.
        EventManager.GetInstance().EventListener("TobiiWearableSubscribe", instance,
            new TobiiWearableSubscribeArgs() {
                data = data,
            });
    }
    
    // gaze data
    [MonoPInvokeCallback(typeof(tobii_wearable_foveated_gaze_callback_t))]
    private static void GazePointCallback(ref tobii_wearable_foveated_gaze_t data, IntPtr user_data)
    {
        // Republishes each gaze sample as a "TobiiGazePoint" event, with this instance as sender.
        EventManager.GetInstance().EventListener("TobiiGazePoint", instance, new TobiiGazePointArgs()
        {
            data = data,
        });
    }
    
    [MonoPInvokeCallback(typeof(tobii_wearable_advanced_data_callback_t))]
    private static void AdvanceDataCallback(ref tobii_wearable_advanced_data_t data, IntPtr user_data)
    {
        // Listeners must subscribe with exactly this key string to receive advanced data.
        EventManager.GetInstance().EventListener("TpbiiAdvanceData", instance, new TobiiAdvanceDataArgs()
        {
            data = data,
        });
    }
    
}
