/*
 * Drives the eye-tracking start through scripted frames and controller or keyboard input. The
 * tests check which panel each button leads to, when the app quits, and how the IPD auto-tune
 * reacts to eye positions. Open starts a fresh run and jumps to one panel. Wear feeds eye data
 * through the event TobiiManager listens on, and the assertions read the result straight after,
 * with no frames between. ServiceIpd reads the runner's IPD service, which these tests expect to
 * start at 63.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using PVR;
using PVR.Input;
using Tobii.StreamEngine;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using P = TobiiManager.Panel;

namespace Tests
{
    public class EyeTrackingTests : SceneTest
    {
        /// <summary>The eye-tracking start, past its first panel, then switched to the given panel.</summary>
        private void Open(P panel)
        {
            // Ends any run left from an earlier test before starting another, so each test begins
            // in a new scene.
            runner?.End();
            Start("eyetracking");
            // Three frames carry the start past its first panel before the panel is switched; one
            // more frame lets the switch take effect.
            Lines("frames 3");
            TobiiManager.instance.ChangePanel(panel);
            Lines("frames 1");
        }

        private void Press(string button)
        {
            // Press and release are two frames apart, and two more frames follow, so the release
            // is handled before the test reads the screen.
            Lines("press right " + button, "frames 2", "release right " + button, "frames 2");
        }

        /// <summary>Raises the wearable data as the device callback does: both eyes at mid height.</summary>
        private static void Wear(float leftX, float rightX, bool valid = true)
        {
            // Both eyes share the validity flag, and y is fixed at 0.5, so only x differs between
            // calls.
            tobii_wearable_consumer_eye_t Eye(float x) => new tobii_wearable_consumer_eye_t
            {
                position_guide_validity = valid ? tobii_validity_t.TOBII_VALIDITY_VALID : tobii_validity_t.TOBII_VALIDITY_INVALID,
                position_guide_xy = new TobiiVector2 { x = x, y = 0.5f },
            };
            var data = new tobii_wearable_consumer_data_t { left = Eye(leftX), right = Eye(rightX) };
            // TobiiManager.instance is passed as the event's target, matching what the device
            // callback raises.
            EventManager.GetInstance().EventListener("TobiiWearableSubscribe", TobiiManager.instance, new TobiiWearableSubscribeArgs { data = data });
        }

        private static string IpdText => Find("IPDText").GetComponent<Text>().text;

        private double ServiceIpd => runner.ipdService.Ipd;

        [Fact]
        public void StartOpensCalibrationAndTrackerStopsAtLicence()
        {
            // Frames run far faster than real time: many of them give the tracker's thread time to reach the licence.
            string output = RunStart("eyetracking", "eyetracker\nframes 6000\nstate\n");
            // The log must show the device URL and the generation, and no device or error lines.
            Assert.Contains("[TobiiManager] device url:tobii-stand-in://eyetracker", output);
            Assert.Contains("[TobiiManager] Device Info Generation: " + Interop.Generation, output);
            Assert.DoesNotContain("[TobiiManager] device:", output);
            Assert.DoesNotContain("deviceError:", output);
            Assert.Contains("[start] the script ended", output);
            // The run is expected to end on the calibration panel without quitting, with the
            // automatic HMD IPD adjustment switched off through the runtime configs.
            Assert.Contains("screen=Panel_Calibration quit=False", output);
            Assert.Contains("configs: disable_hmd_ipd_auto_adjust=1", output);
        }

        [Fact]
        public void CalibrationInstructionsGoOnWithAOrEnter()
        {
            Open(P.CALIBRATION_INSTRUCTION);
            // The PC prompt is shown in place of the A button.
            Assert.False(Find("ButtonA").activeSelf);
            Assert.True(Find("ButtonPCA").activeSelf);
            Press("a");
            Assert.Equal("Panel_Panel", Screen);
            TobiiManager.instance.ChangePanel(P.CALIBRATION_INSTRUCTION);
            // Enter is expected to do the same as A.
            Lines("key enter", "frames 1");
            Assert.Equal("Panel_Panel", Screen);
        }

        [Fact]
        public void AnomalyPagesWithControllerButtons()
        {
            Open(P.AUTO_REGULATION_ANOMALY_1);
            // On a headset with no keyboard attached, the page's frames run without an error.
            Keyboard.current = null;
            var log = new StringWriter();
            var console = Console.Out;
            // Console output is redirected to a StringWriter so that any exception logged during
            // these frames shows up in its text. The original writer is put back in finally.
            Console.SetOut(log);
            try
            {
                Lines("frames 2");
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.DoesNotContain("Exception", log.ToString());
            Assert.Equal("High", Find("RightImage").GetComponent<Image>().sprite.name);
            // On the first anomaly page, B keeps the page and does not quit, while A goes to the
            // calibration instructions.
            Press("b");
            Assert.Equal("Panel_AutoRegulationAnomaly1", Screen);
            Assert.False(runner.Quit);
            Press("a");
            Assert.Equal("Panel_CalibrationInstruction", Screen);
            // On the second anomaly page, A goes to calibration and B quits.
            TobiiManager.instance.ChangePanel(P.AUTO_REGULATION_ANOMALY_2);
            Press("a");
            Assert.Equal("Panel_Calibration", Screen);
            TobiiManager.instance.ChangePanel(P.AUTO_REGULATION_ANOMALY_2);
            Press("b");
            Assert.True(runner.Quit);
        }

        [Fact]
        public void AnomalyPagesWithKeyboard()
        {
            Open(P.AUTO_REGULATION_ANOMALY_1);
            // Escape acts as B and Enter as A, with the same result on each page as the controller
            // test.
            Lines("key escape", "frames 1");
            Assert.False(runner.Quit);
            Lines("key enter", "frames 1");
            Assert.Equal("Panel_CalibrationInstruction", Screen);
            TobiiManager.instance.ChangePanel(P.AUTO_REGULATION_ANOMALY_2);
            Lines("key enter", "frames 1");
            Assert.Equal("Panel_Calibration", Screen);
            TobiiManager.instance.ChangePanel(P.AUTO_REGULATION_ANOMALY_2);
            Lines("key escape", "frames 1");
            Assert.True(runner.Quit);
        }

        [Fact]
        public void AutoTuneShowsIpdStepsItAndLeavesWithAOrB()
        {
            Open(P.AUTO_TUNE_IPD);
            // Eyes at 0.3 and 0.7 are each 0.2 from centre. The text shows the IPD before this
            // step (63.0), and the service is moved up 1 mm to 64.
            Wear(0.3f, 0.7f);
            Assert.Equal("63.0mm", IpdText);
            // Unity's Vector3 == compares approximately, so these positions need not match bit for
            // bit.
            Assert.True(new Vector3(-35, -20, 0) == Find("LeftLine").transform.localPosition);
            Assert.True(new Vector3(-35, -30, 0) == Find("LeftTriangle").transform.localPosition);
            Assert.True(new Vector3(35, -20, 0) == Find("RightLine").transform.localPosition);
            Assert.True(new Vector3(35, -30, 0) == Find("RightTriangle").transform.localPosition);
            Assert.Equal(64, ServiceIpd);
            // Seven frames pass before the next reading, so it may step again: the text shows 64.0
            // and the service goes to 65.
            Lines("frames 7");
            Wear(0.3f, 0.7f);
            Assert.Equal("64.0mm", IpdText);
            Assert.Equal(65, ServiceIpd);
            Press("a");
            Assert.Equal("Panel_EyetrackingOver", Screen);
            TobiiManager.instance.ChangePanel(P.AUTO_TUNE_IPD);
            Press("b");
            Assert.Equal("Panel_HeadsetPositionAdjustment", Screen);
        }

        [Fact]
        public void AutoTuneStepsAreRateLimitedAndBounded()
        {
            Open(P.AUTO_TUNE_IPD);
            Wear(0.3f, 0.7f);
            // Only five frames after the first step, this reading is expected not to step, so the
            // IPD stays at 64.
            Lines("frames 5");
            Wear(0.3f, 0.7f);
            Assert.Equal(64, ServiceIpd);
            for (int i = 0; i < 10; i++)
            {
                Lines("frames 7");
                Wear(0.3f, 0.7f);
            }
            // Ten more steps from 64 would reach 74, but the value stops at 72, the upper bound.
            Assert.Equal(72, ServiceIpd);
            for (int i = 0; i < 16; i++)
            {
                Lines("frames 7");
                // Swapped eyes step the other way. Sixteen steps down from 72 would give 56, but
                // the value stops at 58, the lower bound.
                Wear(0.7f, 0.3f);
            }
            Assert.Equal(58, ServiceIpd);
        }

        [Fact]
        public void AutoTuneIgnoresInvalidEyesAndStopsOnceCentred()
        {
            Open(P.AUTO_TUNE_IPD);
            // Invalid eyes leave the text empty and the IPD at its starting 63.
            Wear(0.3f, 0.7f, valid: false);
            Assert.Equal("", IpdText);
            Assert.Equal(63, ServiceIpd);
            // A reading this close to centre shows the text without stepping. An off-centre
            // reading seven frames later is then expected to leave 63, so tuning stops once the
            // eyes are centred.
            Wear(0.45f, 0.52f);
            Assert.Equal("63.0mm", IpdText);
            Lines("frames 7");
            Wear(0.3f, 0.7f);
            Assert.Equal(63, ServiceIpd);
        }

        [Fact]
        public void AutoTuneWithoutServiceKeepsText()
        {
            Open(P.AUTO_TUNE_IPD);
            int port = ConnectToServer.Port;
            // Listening on port 0 takes a free port from the system. Stopping the listener at once
            // leaves nothing listening on that port, so connecting to it is expected to fail.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            ConnectToServer.Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            try
            {
                Wear(0.3f, 0.7f);
                // With no service reachable, the text stays empty and the runner's IPD stays at
                // 63.
                Assert.Equal("", IpdText);
                Assert.Equal(63, ServiceIpd);
            }
            finally
            {
                // Port is static and shared with later tests, so it is restored in finally.
                ConnectToServer.Port = port;
            }
        }

        [Fact]
        public void CalibrationCallsWithoutDeviceAndFinish()
        {
            Open(P.CALIBRATION);
            var manager = TobiiManager.instance;
            // Without a device, start and apply return false and no calibrated flag is written;
            // FinishCalibration still writes the flag as 1.
            Assert.False(manager.TobiiCalibrationStart());
            manager.TobiiCalibrationCollectData(Vector3.one);
            manager.TobiiCalibrationStop();
            Assert.False(manager.TobiiCalibrationApply());
            Assert.False(PVRInterface.IntConfigs.ContainsKey("eyetracking_calibrated"));
            manager.FinishCalibration();
            Assert.Equal(1, PVRInterface.IntConfigs["eyetracking_calibrated"]);
        }
    }
}
