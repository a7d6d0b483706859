/*
 * Drives the guardian scene through its first screens (Create ground, Create forward, Trim forward
 * and Choose mode) with scripted input lines, then checks what each screen shows and which runtime
 * configs it sets. Each test feeds head, hand, trigger and config lines, advances frames, and
 * reads scene objects found by name, the current Screen and the ground values on MainScript. The
 * private helpers read button state, the two forward crosses, the floor height and a yaw
 * normalised to -180..180. PinnedCross brings a test to Create forward with the cross fixed at a
 * known pose, and later tests build on it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PVR;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class GuardianStartTests : SceneTest
    {
        /// <summary>
        /// Screen names that the tests compare against Screen after clicks and back steps.
        /// </summary>
        private const string CreateGround = "Canvas_big_zone_create_ground";
        private const string CreateForward = "Canvas_big_zone_create_forward";
        private const string ChooseMode = "Canvas_big_zone_choose_mode";

        /// <summary>
        /// A button counts as unlocked when its Button component is enabled; the Next and Redo
        /// checks on Create ground read this.
        /// </summary>
        private static bool Unlocked(string button) => Find("Button_" + button).GetComponent<Button>().enabled;

        private static Transform Cross(string which) => Find("ForwardCross_" + which).transform;

        private static float FloorY => Find("SafeAreaFloor").transform.position.y;

        private static float Ground => MainScript.Instance.currentGroundY;

        /// <summary>
        /// Folds a 0..360 local yaw into -180..180 so turns to the left compare as negatives: 350
        /// gives (350 + 540) % 360 - 180 = -10, and 30 gives 570 % 360 - 180 = 30.
        /// </summary>
        private static float Yaw(Transform t) => (t.localEulerAngles.y + 540) % 360 - 180;

        private static void Near(float expected, float actual, float tolerance = 0.001f)
        {
            // Strict less-than against the tolerance, which defaults to 1 mm or 0.001 degree; the
            // message carries both values when it fails.
            Assert.True(Math.Abs(expected - actual) < tolerance, "expected " + expected + ", got " + actual);
        }

        /// <summary>Create forward with the cross pinned while the head looks 30 degrees right at (0.4, 1.6, -0.2).</summary>
        private void PinnedCross()
        {
            Guardian();
            Click("Button_BigZoneCreateGround_Next");
            // The head turns 30 degrees before the click, so the pinned cross takes that yaw and
            // the head's x, z of 0.4, -0.2.
            Lines("head 0.4 1.6 -0.2 30", "frames 2");
            Click(CreateForward);
        }

        [Fact]
        public void StartWaitsForHeadTrackingInTheRegistryLanguageThenTurnsRuntimeBoundaryOffAndOpensCreateGround()
        {
            // The language value is set only inside this block, and the setting object is disposed
            // when the block ends.
            using (var language = new LanguageSetting())
            {
                // With this value set, the no-controller toast below is expected in Japanese.
                language.Set(2);
                Start("guardian");
                // Tracking mode 1 alone, with no head pose yet, opens no screen and leaves
                // disable_room_boundary unset.
                Lines("config slam_tracking_mode 1", "frames 5");
                Assert.Equal("none", Screen);
                Assert.False(PVRInterface.IntConfigs.ContainsKey("disable_room_boundary"));
                // No controller yet: the wearer is told so, in Japanese.
                Assert.Equal("コントローラーが見つかりません。コントローラーを接続してください。", Find("Toast").GetComponent<Text>().text);

                // One frame after a head pose arrives, Create ground opens and both the room
                // boundary and recenter are turned off with value 1.
                Lines("head 0 1.6 0", "frames 1");
                Assert.Equal(CreateGround, Screen);
                Assert.Equal(1, PVRInterface.IntConfigs["disable_room_boundary"]);
                Assert.Equal(1, PVRInterface.IntConfigs["disable_recenter"]);
            }
        }

        [Fact]
        public void TrackingModeZeroQuitsWithoutAScreen()
        {
            Start("guardian");
            // Mode 0 quits even though a head and a right controller are both present.
            Lines("config slam_tracking_mode 0", "head 0 1.6 0", "hand right 0.2 1.2 0.3 0 0", "frames 3");
            Assert.True(runner.Quit);
            Assert.Equal("none", Screen);
        }

        [Fact]
        public void CreateGroundFollowsTheSuggestedFloorThenRedoSetsItFromTheLowerControllerAndQuitEndsTracking()
        {
            Start("guardian");
            // The suggested floor 0.05 is given from the start, but after 50 frames the floor is
            // still at -0.1 and both buttons stay locked.
            Lines("config slam_tracking_mode 1", "config suggest_floor_level_height 0.05", "head 0 1.6 0", "hand right 0.2 1.2 0.3 0 0", "frames 50");
            Near(-0.1f, FloorY);
            Assert.False(Unlocked("BigZoneCreateGround_Next"));
            Assert.False(Unlocked("BigZoneCreateGround_Redo"));

            // By frame 120 the floor has moved onto the suggestion and Next and Redo are unlocked.
            Lines("frames 70");
            Assert.True(Unlocked("BigZoneCreateGround_Next"));
            Assert.True(Unlocked("BigZoneCreateGround_Redo"));
            // The floor has moved once onto the suggestion; the ground is never raised above its reset value 0.
            Near(0.05f, FloorY);
            Near(0, Ground);

            // Redo at once: no later floor move switches the screen back.
            Click("Button_BigZoneCreateGround_Redo");
            // After Redo, the ground takes the lower of the two controllers: the left at -0.3
            // rather than the right at -0.2.
            Lines("hand left -0.2 -0.3 0.3 0 0", "hand right 0.2 -0.2 0.3 0 0", "frames 2");
            Near(-0.3f, Ground);
            Assert.False(Unlocked("BigZoneCreateGround_Next"));
            // The lower controller (right, -0.2) is now above the ground: the ground stays.
            Lines("hand left -0.2 0.4 0.3 0 0", "frames 2");
            Near(-0.3f, Ground);
            // The click on the Create ground canvas moves the ground to -0.24 and unlocks Next
            // again.
            Click(CreateGround);
            Near(-0.24f, Ground);
            Assert.True(Unlocked("BigZoneCreateGround_Next"));

            // Quit writes slam_tracking_mode 0 before the runner quits.
            Click("Button_BigZoneCreateGround_Quit");
            Assert.Equal(0, PVRInterface.IntConfigs["slam_tracking_mode"]);
            Assert.True(runner.Quit);
        }

        [Fact]
        public void HigherSuggestionDuringTheCountRestartsItAndTheScreenStartsAfreshEachTime()
        {
            Start("guardian");
            // The higher suggestion 0.1 arrives at frame 40, so at frame 90 the floor is still at
            // -0.1: the count started again when it came.
            Lines("config slam_tracking_mode 1", "head 0 1.6 0", "hand right 0.2 1.2 0.3 0 0", "frames 40", "config suggest_floor_level_height 0.1", "frames 50");
            Near(-0.1f, FloorY);
            Lines("frames 70");
            Near(0.1f, FloorY, 0.005f);
            // Back on the screen, a lower suggestion than the last one is taken.
            Lines("config suggest_floor_level_height 0.02");
            // Next then Back leaves Create ground and comes back to it, which restarts its floor
            // count.
            Click("Button_BigZoneCreateGround_Next");
            Click("Button_BigZoneCreateForward_Back");
            Lines("frames 120");
            Near(0.02f, FloorY, 0.005f);
        }

        [Fact]
        public void FloorPointsFillTheRingAroundTheHeadOnTheLattice()
        {
            Start("guardian");
            Lines("config slam_tracking_mode 1", "head 0.3 1.6 -0.5", "hand right 0.2 1.2 0.3 0 0", "frames 10");
            // Collects the active BasePointer children and scales their x, z by 5, so each 0.2 m
            // lattice step becomes one integer unit.
            var shown = Find("SafeAreaFloor").transform.Cast<Transform>()
                .Where(t => t.name.StartsWith("BasePointer") && t.gameObject.activeSelf)
                .Select(t => ((int)Math.Round(t.localPosition.x * 5), (int)Math.Round(t.localPosition.z * 5))).ToList();
            // The head (0.3, -0.5) snaps toward zero to (0.2, -0.4) on the 0.2 lattice; the ring is 0.5 .. 1.2 m.
            var expected = new List<(int, int)>();
            // Indices -14..14 reach 2.8 m, well past the 1.2 m outer edge of the ring, which is 6
            // steps.
            for (int i = -14; i <= 14; i++)
            {
                for (int j = -14; j <= 14; j++)
                {
                    float d = 0.2f * Mathf.Sqrt(i * i + j * j);
                    // Both bounds are strict: (3, 0) at 0.6 m is kept, (2, 1) at 0.2 * sqrt 5 ≈
                    // 0.447 m is dropped, and (6, 0) at exactly 1.2 m is dropped.
                    if (d > 0.5f && d < 1.2f)
                    {
                        // (1, -2) is the snapped head (0.2, -0.4) in lattice units, so each
                        // expected point is offset from it.
                        expected.Add((1 + i, -2 + j));
                    }
                }
            }
            // Both lists are sorted, so the order of the children does not matter, but every point
            // and its count must match.
            Assert.Equal(expected.OrderBy(p => p), shown.OrderBy(p => p));
        }

        [Fact]
        public void CreateForwardCrossFollowsTheHeadAndIsPinnedByATriggerRelease()
        {
            Guardian();
            Click("Button_BigZoneCreateGround_Next");
            // The trigger is pressed on the canvas and held while the head turns 30 degrees;
            // during the hold only the Follow cross is shown, and it tracks the head.
            Lines("aim right " + CreateForward, "press right trigger", "head 0.4 1.6 -0.2 30", "frames 2");
            Assert.True(Find("ForwardCross_Follow").activeSelf);
            Assert.False(Find("ForwardCross_Stationary").activeSelf);
            Assert.False(Unlocked("BigZoneCreateForward_Next"));
            Near(30, Yaw(Cross("Follow")));
            Near(0.4f, Cross("Follow").localPosition.x);
            Near(-0.2f, Cross("Follow").localPosition.z);

            // After the release, the head moves to the origin and turns to 10 degrees, yet the
            // Stationary cross keeps the pose it had at the release.
            Lines("release right trigger", "frames 2", "head 0 1.6 0 10", "frames 2");
            Assert.True(Find("ForwardCross_Stationary").activeSelf);
            Near(30, Yaw(Cross("Stationary")));
            Near(0.4f, Cross("Stationary").localPosition.x);
            Near(-0.2f, Cross("Stationary").localPosition.z);
            Assert.True(Unlocked("BigZoneCreateForward_Trim"));

            // Next goes to Choose mode, and two Back steps return through Create forward to Create
            // ground.
            Click("Button_BigZoneCreateForward_Next");
            Assert.Equal(ChooseMode, Screen);
            Click("Button_BigZoneChooseMode_Back");
            Click("Button_BigZoneCreateForward_Back");
            Assert.Equal(CreateGround, Screen);
        }

        [Fact]
        public void TrimForwardTurnsTheCrossByAnArmAndMovesItByItsCentre()
        {
            PinnedCross();
            Click("Button_BigZoneCreateForward_Trim");
            Assert.Equal("Canvas_big_zone_trim_forward", Screen);
            var cross = Cross("Stationary");

            // Grabbing the Front_Line arm makes the drag a turn; grabbing Cross_Origin below makes
            // it a move.
            AimAt(cross.Find("Front_Line").position);
            Lines("frames 1", "press right trigger", "frames 2");
            // The controller's current aim angles are read back so the hand can be turned exactly
            // 20 degrees further in yaw, which takes the cross from 30 to 50.
            var aim = Find("ControllerRight").transform.localEulerAngles;
            Lines(string.Format(CultureInfo.InvariantCulture, "hand right 0.2 1.2 0.3 {0} {1}", aim.y + 20, aim.x), "frames 2", "release right trigger", "frames 2");
            Near(50, Yaw(cross));
            // Once the trigger is released, turning the hand no longer turns the cross.
            Lines("hand right 0.2 1.2 0.3 0 60", "frames 2");
            Near(50, Yaw(cross));
            // A long drag released on a button clicks nothing, and still ends the drag.
            AimAt(cross.Find("Front_Line").position);
            // The drag is held for 95 frames and released while the ray is on the Next button.
            Lines("frames 1", "press right trigger", "frames 95", "aim right Button_BigZoneTrimForward_Next", "frames 1", "release right trigger", "frames 2");
            Assert.Equal("Canvas_big_zone_trim_forward", Screen);
            // The yaw at the end of the long drag is kept so the test can check that a later hand
            // turn leaves it unchanged.
            float yaw = Yaw(cross);
            Lines("hand right 0.2 1.2 0.3 0 60", "frames 2");
            Near(yaw, Yaw(cross));

            AimAt(cross.Find("Cross_Origin").position);
            Lines("frames 1", "press right trigger", "frames 2");
            // The drag target lies on the vision ground height, so the cross centre lands at x
            // -0.5, z 0.6.
            AimAt(new Vector3(-0.5f, MainScript.Instance.currentVisionGroundY, 0.6f));
            Lines("frames 2", "release right trigger", "frames 2");
            Near(-0.5f, cross.localPosition.x);
            Near(0.6f, cross.localPosition.z);
            // Aiming elsewhere after the release leaves the cross where it was dropped.
            AimAt(new Vector3(0.5f, MainScript.Instance.currentVisionGroundY, 0.6f));
            Lines("frames 2");
            Near(-0.5f, cross.localPosition.x);

            Click("Button_BigZoneTrimForward_Next");
            Assert.Equal(ChooseMode, Screen);
            // GetComponentsInChildren with true also returns colliders on inactive children, and
            // every one of them must be disabled once Choose mode opens.
            Assert.All(cross.GetComponentsInChildren<BoxCollider>(true), c => Assert.False(c.enabled));
        }

        [Fact]
        public void ChooseModeReachesVertexFreedomAndSkipAndBackReturns()
        {
            PinnedCross();
            Click("Button_BigZoneCreateForward_Next");
            // Each row gives a choice button, the screen it opens and the Back button on that
            // screen; every round must land on Choose mode again.
            foreach (var (button, screen, back) in new[]
            {
                ("Vertex", "Canvas_big_zone_vertex_draw", "BigZoneVertexDraw_Back"),
                ("Freedom", "Canvas_custom_create_border", "CustomCreateBorder_Back"),
                ("Skip", "Canvas_big_zone_safe_tips", "BigZoneSkipCreate_Back"),
            })
            {
                Click("Button_BigZoneChooseMode_" + button);
                Assert.Equal(screen, Screen);
                Click("Button_" + back);
                Assert.Equal(ChooseMode, Screen);
            }
        }
    }
}
