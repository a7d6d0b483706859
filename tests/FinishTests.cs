/*
 * Walks the guardian setup scene through scripted frames, head and hand poses, aims and clicks. It
 * then checks the screens reached, the scanning tiles under ScanningParent, and what PVRInterface
 * records as sent: the floor centre, the yaw and the boundary. Scene positions use Unity's x, y,
 * z, while the runtime takes floor points as (x, -z), so each expected runtime value has the scene
 * z negated. A head yaw of 30 or 20 degrees is expected to arrive as 330 or 340. Some helpers go
 * through the screens as a user would (ToVertexDraw, DrawOutline); others set MainScript's state
 * directly (Scanning, ForwardOnly) to reach a step quickly.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PVR;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class FinishTests : SceneTest
    {
        private static MainScript Main => MainScript.Instance;

        // The boundary an earlier run left in the runtime (runtime coordinates: x, -z).
        private static readonly pvrVector2f[] Stored = { P(-1, -1), P(2, -1), P(2, 1.5f), P(-1, 1.5f) };

        // Forward-only's set-up lines: the stored boundary (Stored, as a script line), tracking, the head and the right hand, 5 frames.
        private static readonly string[] ForwardOnlySetup =
            { "boundary -1,-1 2,-1 2,1.5 -1,1.5", "config slam_tracking_mode 1", "config eye_height 1.5", "head 0 1.6 0", "hand right 0.2 1.2 0.3 0 0", "frames 5" };

        private static pvrVector2f P(float x, float y) => new pvrVector2f { x = x, y = y };

        /// <summary>
        /// Tile 0 is the middle tile, and higher indices lie further out, as the centre order
        /// checked below shows.
        /// </summary>
        private static ScanningMode Tile(int i) => Find("Scanning_Big_" + i).GetComponent<ScanningMode>();

        /// <summary>
        /// Only children named Scanning_Big_ are counted, so other children of ScanningParent are
        /// left out.
        /// </summary>
        private static List<Transform> Tiles() => Find("ScanningParent").transform.Cast<Transform>().Where(t => t.name.StartsWith("Scanning_Big_")).ToList();

        /// <summary>
        /// The scanning canvas is hidden while a scan runs and shown for the skip prompts; the
        /// tests read this flag to tell which is on screen.
        /// </summary>
        private static bool PanelShown => Find("Canvas_big_zone_spatial_scanning").GetComponent<Canvas>().enabled;

        // As Guardian(), with the runtime suggesting the floor at y, run past Create ground's floor move.
        private void GuardianOnFloor(string y)
        {
            Start("guardian");
            Lines("config slam_tracking_mode 1", "config suggest_floor_level_height " + y, "head 0 1.6 0", "hand right 0.2 1.2 0.3 0 0", "frames 200");
        }

        // Create ground -> Create forward: the head takes the pose, a release on the screen pins the cross; Next, Vertex.
        private void ToVertexDraw(string head)
        {
            Click("Button_BigZoneCreateGround_Next");
            Lines(head, "frames 2");
            Click("Canvas_big_zone_create_forward");
            Click("Button_BigZoneCreateForward_Next");
            Click("Button_BigZoneChooseMode_Vertex");
        }

        // Releases on the floor at each (x, z), one on the first vertex to close, then Next.
        private void DrawOutline(params float[] xz)
        {
            for (int i = 0; i < xz.Length; i += 2)
            {
                // Each point is aimed at on the current floor height, and one frame lets the aim
                // register before the trigger.
                AimAt(new Vector3(xz[i], Main.currentVisionGroundY, xz[i + 1]));
                Lines("frames 1");
                Trigger();
            }
            // Clicking the first vertex again closes the outline.
            Click("Vertex_1");
            Click("Button_BigZoneVertexDraw_Next");
        }

        // Scanning for an 8 m x 3 m outline (x -1..7, z -1..2): tiles 0, 1, 2 centred at x 3, -1, 7 (z 0.5).
        private void Scanning()
        {
            Guardian();
            // The outline is set directly instead of drawn; the scanning screen is then pushed and
            // started.
            Main.RefreshGroundPosList(new List<Vector3> { new Vector3(-1, 0, -1), new Vector3(7, 0, -1), new Vector3(7, 0, 2), new Vector3(-1, 0, 2) });
            Main.SwitchViewWithPush(Main.canvas_big_zone_spatial_scanning);
            Click("Button_BigZoneSpatialScanning_Start");
        }

        private void PressB() => Lines("press right b", "frames 2", "release right b", "frames 2");

        private static void AssertBoundary(pvrVector2f[] expected)
        {
            // Boundary holds what the last send passed to the runtime. The lengths must match, and
            // each point must match within three decimals.
            var got = PVRInterface.Boundary;
            Assert.Equal(expected.Length, got.Length);
            for (int i = 0; i < got.Length; i++)
            {
                Assert.Equal(expected[i].x, got[i].x, 3);
                Assert.Equal(expected[i].y, got[i].y, 3);
            }
        }

        private static void AssertSent(float x, float y, float z, float yawDegrees)
        {
            Assert.Equal(x, PVRInterface.LastFloorCenter.x, 3);
            Assert.Equal(y, PVRInterface.LastFloorCenter.y, 3);
            Assert.Equal(z, PVRInterface.LastFloorCenter.z, 3);
            // The yaw is given in degrees and compared in radians.
            Assert.Equal(yawDegrees * Mathf.Deg2Rad, PVRInterface.LastYaw, 3);
        }

        [Fact]
        public void ScanningWalkFillsEveryTileThenFinish()
        {
            Guardian();
            ToVertexDraw("head 0 1.6 0");
            // From the middle, each corner is within the 5 m a vertex may be drawn at.
            Lines("hand right 3 1.2 0.5 0 0");
            // The corners are scene (x, z) pairs forming the same 8 m x 3 m box that Scanning
            // sets.
            DrawOutline(-1, -1, 7, -1, 7, 2, -1, 2);
            Assert.Equal("Canvas_big_zone_spatial_scanning", Screen);
            Click("Button_BigZoneSpatialScanning_Start");
            // Start hides the panel, and three tiles cover the 8 m box.
            Assert.False(PanelShown);
            Assert.Equal(3, Tiles().Count);
            // Standing 185 frames at a tile's centre completes it. After two tiles the screen
            // stays on scanning; the third moves on to the finish screen.
            Lines("head 3 1.6 0.5", "frames 185", "head -1 1.6 0.5", "frames 185");
            Assert.Equal("Canvas_big_zone_spatial_scanning", Screen);
            Lines("head 7 1.6 0.5", "frames 185");
            Assert.Equal("Canvas_big_zone_create_finish", Screen);
        }

        [Fact]
        public void BStopsScanningIntoSkipPromptWhoseStepsResumeRestartOrFinish()
        {
            Scanning();
            // The head leaves the tiles before B, so no tile gathers progress while the prompt is
            // open.
            Lines("head 3 1.6 0.5", "frames 185", "head 0 1.6 0");
            PressB();
            Assert.True(PanelShown);
            Assert.True(Find("SkipNode").activeSelf);
            Assert.False(Find("ScanningNode").activeSelf);
            // Skip_Next shows the confirm node, and its Back resumes scanning with the panel
            // hidden again.
            Click("Button_BigZoneSpatialScanning_Skip_Next");
            Assert.True(Find("ConfirmNode").activeSelf);
            Click("Button_BigZoneSpatialScanning_Skip_Child_Back");
            Assert.False(PanelShown);
            Lines("head 7 1.6 0.5", "frames 185", "head 0 1.6 0");
            Assert.True(Tile(0).GetScanningFinished() && Tile(2).GetScanningFinished());
            PressB();
            // Skip_Back restarts the scan: the same three tiles return with their progress
            // cleared, and the skip node is hidden.
            Click("Button_BigZoneSpatialScanning_Skip_Back");
            Assert.Equal(3, Tiles().Count);
            Assert.False(Tile(0).GetScanningFinished());
            Assert.False(Find("SkipNode").activeSelf);
            Click("Button_BigZoneSpatialScanning_Start");
            PressB();
            Click("Button_BigZoneSpatialScanning_Skip_Next");
            // Confirming the skip goes to the finish screen and removes every tile.
            Click("Button_BigZoneSpatialScanning_Skip_Child_Confirm");
            Assert.Equal("Canvas_big_zone_create_finish", Screen);
            Assert.Empty(Tiles());
        }

        [Fact]
        public void TilesSpanOutlineBoxOrTwentyMetresAroundCross()
        {
            Guardian();
            Click("Button_BigZoneCreateGround_Next");
            // The head at scene (1, -2) sets the cross, which the tiles fall back to when no
            // outline is given.
            Lines("head 1 1.6 -2", "frames 2");
            Click("Canvas_big_zone_create_forward");
            string Centres() => string.Join(" ", Tiles().Select(t => t.localPosition.x.ToString("0.#") + "," + t.localPosition.z.ToString("0.#")));
            // 13 m x 5 m centred at (1, 2): rings out to ceil(13/4) / 2 = 2; tiles wholly past the box are dropped,
            // and the rest reach its edges.
            Main.RefreshGroundPosList(new List<Vector3> { new Vector3(-5.5f, 0, -0.5f), new Vector3(7.5f, 0, -0.5f), new Vector3(7.5f, 0, 4.5f), new Vector3(-5.5f, 0, 4.5f) });
            Main.SwitchViewWithPush(Main.canvas_big_zone_spatial_scanning);
            // Centres are 4 m apart: the centre tile first, then ring 1's eight tiles, then the
            // ring-2 tiles that remain. The box spans x -5.5..7.5 and z -0.5..4.5. Rows at z -6
            // and 10 lie wholly outside it, while the columns at x -7 to 9 all touch it, so 5
            // columns x 3 rows = 15 tiles.
            Assert.Equal("1,2 -3,-2 -3,2 -3,6 1,-2 1,6 5,-2 5,2 5,6 -7,-2 -7,2 -7,6 9,-2 9,2 9,6", Centres());
            // Back, one frame and an empty outline make the next scan fall back to the cross.
            Main.onBack();
            Lines("frames 1");
            Main.RefreshGroundPosList(new List<Vector3>());
            Main.SwitchViewWithPush(Main.canvas_big_zone_spatial_scanning);
            var tiles = Tiles();
            // A full 5 x 5 block of 25 tiles is centred on the cross at (1, -2). Its centres run x
            // -7..9 and z -10..6, which is 16 m between outer centres and 20 m edge to edge.
            Assert.Equal(25, tiles.Count);
            Assert.Equal("Scanning_Big_0", tiles.Single(t => t.localPosition.x == 1 && t.localPosition.z == -2).name);
            Assert.Equal(-7, tiles.Min(t => t.localPosition.x), 3);
            Assert.Equal(9, tiles.Max(t => t.localPosition.x), 3);
            Assert.Equal(-10, tiles.Min(t => t.localPosition.z), 3);
            Assert.Equal(6, tiles.Max(t => t.localPosition.z), 3);
        }

        [Fact]
        public void LeftTileKeepsProgressAndStoppedTileGathersNothing()
        {
            Scanning();
            // Tile 0 gets 120 frames, then 70 more after 30 frames away, 190 in all. That passes
            // the 185 a full scan needs, so the progress made before leaving is kept.
            Lines("head 3 1.6 0.5", "frames 120", "head -1 1.6 0.5", "frames 30", "head 3 1.6 0.5", "frames 70");
            Assert.True(Tile(0).GetScanningFinished());
            // No screen keeps scanning a stopped tile (B also stops the screen's scan), so the tile is stopped directly.
            Tile(2).StopScanning();
            Lines("head 7 1.6 0.5", "frames 200");
            // Two hundred frames on the stopped tile add nothing. After ContinueScanning, 185
            // frames complete it.
            Assert.False(Tile(2).GetScanningFinished());
            Tile(2).ContinueScanning();
            Lines("frames 185");
            Assert.True(Tile(2).GetScanningFinished());
        }

        [Fact]
        public void FinishSendsOutlineFromFixedCrossAndQuits()
        {
            GuardianOnFloor("-0.2");
            ToVertexDraw("head 0.5 1.6 -0.8 30");
            DrawOutline(-0.5f, -0.5f, 1, -0.5f, 1, 1, -0.5f, 1);
            Assert.Equal("Canvas_big_zone_create_finish", Screen);
            Click("Button_BigZoneCreateFinish_Finish");
            Assert.True(runner.Quit);
            Assert.Equal(2, PVRInterface.IntConfigs["slam_tracking_mode"]);
            // The head at scene (0.5, -0.8) with yaw 30 is sent as centre (0.5, -0.2, 0.8) on the
            // suggested floor with yaw 330. Finishing changes the tracking mode from 1 to 2.
            AssertSent(0.5f, -0.2f, 0.8f, 330);
            // Each drawn corner (x, z) arrives as (x, -z), in drawing order.
            AssertBoundary(new[] { P(-0.5f, 0.5f), P(1, 0.5f), P(1, -1), P(-0.5f, -1) });
        }

        [Fact]
        public void ResetForwardFromAScriptDrawsTheBoundaryLineAndNextSendsItBackWithTheNewYaw()
        {
            string output = RunStart("guardian -ResetFroward", string.Join("\n", ForwardOnlySetup.Concat(new[] {
                "show ForwardBoundaryLine", "head 0.5 1.6 -0.8 30", "frames 2",
                "aim right Canvas_big_zone_create_forward", "frames 1", "press right trigger", "frames 2", "release right trigger", "frames 2",
                "aim right Button_BigZoneCreateForward_Next", "frames 1", "press right trigger", "frames 2", "release right trigger", "frames 2" })));
            // The line is drawn in scene coordinates. Each stored (x, y) shows as (x, -1.5, -y),
            // and the line closes back to the first point.
            Assert.Contains("line=[(-1,-1.5,1) (2,-1.5,1) (2,-1.5,-1.5) (-1,-1.5,-1.5) (-1,-1.5,1)]", output);
            // The program quits while still on the forward screen.
            Assert.Contains("[start] the program quit\nscreen=Canvas_big_zone_create_forward", output.Replace("\r", ""));
            // Next sends the stored points unchanged with the head's new pose: centre (0.5, -1.5,
            // 0.8) and yaw 5.76, which is 330 degrees in radians.
            Assert.Contains("centre=(0.5,-1.5,0.8) yaw=5.76 points=(-1,-1) (2,-1) (2,1.5) (-1,1.5)", output);
        }

        // Forward-only with the stored boundary in the runtime, the head tracked from the first frame.
        private void ForwardOnly()
        {
            Start("guardian");
            // Stands for the -ResetFroward command-line flag, which MainScript reads from Environment.GetCommandLineArgs.
            typeof(MainScript).GetField("onlyResetForward", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Main, true);
            Lines(ForwardOnlySetup);
        }

        [Fact]
        public void ForwardOnlyBackQuitsWithoutSending()
        {
            ForwardOnly();
            Assert.Equal("Canvas_big_zone_create_forward", Screen);
            Click("Button_BigZoneCreateForward_Back");
            Assert.True(runner.Quit);
            // Back quits without sending, so the tracking mode stays at 1.
            Assert.Equal(1, PVRInterface.IntConfigs["slam_tracking_mode"]);
        }

        [Fact]
        public void ForwardOnlyTrimBackNextStillSendsStoredBoundary()
        {
            ForwardOnly();
            Click("Canvas_big_zone_create_forward");
            // Trim and its Back return to the forward screen. Next then sends the stored boundary
            // as it was.
            Click("Button_BigZoneCreateForward_Trim");
            Click("Button_BigZoneTrimForward_Back");
            Assert.Equal("Canvas_big_zone_create_forward", Screen);
            Click("Canvas_big_zone_create_forward");
            Click("Button_BigZoneCreateForward_Next");
            Assert.True(runner.Quit);
            AssertBoundary(Stored);
        }

        [Fact]
        public void QuickModePathToDoneSendsRingAroundHead()
        {
            GuardianOnFloor("0");
            Lines("head 0.4 1.6 -0.6 20", "frames 2");
            Main.SwitchViewWithPush("Canvas_choose_mode");
            Click("Button_ChooseMode_Quick");
            Assert.Equal("Canvas_quick_mode", Screen);
            Click("Button_Quick_Sit");
            Click("Button_Quick_Big");
            // With the floor suggested at 0, Sit and Big lift the ground to 0.3.
            Assert.Equal(0.3f, Main.currentGroundY, 3);
            var grid = Find("SafeAreaGrid").transform.Cast<Transform>().ToList();
            // The grid holds one mesh and 12 pillars, each 1.5 m from its centre.
            Assert.Single(grid, t => t.GetComponent<MeshFilter>() != null);
            var pillars = grid.Where(t => t.GetComponent<MeshFilter>() == null).ToList();
            Assert.Equal(12, pillars.Count);
            Assert.All(pillars, t => Assert.Equal(1.5f, new Vector2(t.localPosition.x, t.localPosition.z).magnitude, 3));
            Click("Button_QuickMode_AdjustHeight");
            Assert.Equal("Canvas_quick_create_ground", Screen);
            Click("Canvas_quick_create_ground");
            // A click on the height screen sets the ground to 1.16, and Back restores 0.3.
            Assert.Equal(1.16f, Main.currentGroundY, 3);
            Click("Button_QuickCreateGround_Back");
            Assert.Equal("Canvas_quick_mode", Screen);
            Assert.Equal(0.3f, Main.currentGroundY, 3);
            Click("Button_QuickMode_Start");
            Assert.Equal("Canvas_custom_done", Screen);
            Click("Button_CustomDone_Start");
            Assert.True(runner.Quit);
            // The head at scene (0.4, -0.6) with yaw 20 is sent as (0.4, 0.3, 0.6) and 340
            // degrees. The boundary is a ring of 72 points, each 1.5 m from (0.4, 0.6) in runtime
            // coordinates.
            AssertSent(0.4f, 0.3f, 0.6f, 340);
            var points = PVRInterface.Boundary;
            Assert.Equal(72, points.Length);
            Assert.All(points, p => Assert.Equal(1.5f, new Vector2(p.x - 0.4f, p.y - 0.6f).magnitude, 3));
        }

        [Fact]
        public void CustomGroundFollowsLowestControllerFixesOnReleaseAndBackRestores()
        {
            GuardianOnFloor("-0.1");
            Main.SwitchViewWithPush("Canvas_choose_mode");
            Click("Button_ChooseMode_Custom");
            Assert.Equal("Canvas_custom_create_ground", Screen);
            Lines("hand left 0 -0.3 0.2 0 0", "frames 2");
            // The ground follows the lower controller: -0.3 from the left hand, then -0.4 once the
            // right hand is lower.
            Assert.Equal(-0.3f, Main.currentGroundY, 3);
            Lines("hand right 0.2 -0.4 0.3 0 0", "frames 2");
            Assert.Equal(-0.4f, Main.currentGroundY, 3);
            Click("Canvas_custom_create_ground");
            // The click sets the ground 0.04 below the lowest controller.
            Assert.Equal(-0.44f, Main.currentGroundY, 3);
            Click("Button_CustomCreateGround_Next");
            Assert.Equal("Canvas_custom_create_border", Screen);
            Click("Button_CustomCreateBorder_Back");
            Click("Button_CustomCreateGround_Back");
            Assert.Equal("Canvas_choose_mode", Screen);
            // Going back from both custom screens restores the suggested floor, -0.1.
            Assert.Equal(-0.1f, Main.currentGroundY, 3);
        }
    }
}
