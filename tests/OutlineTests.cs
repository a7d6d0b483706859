/*
 * Tests the outline screens reached from Choose mode: vertex drawing, free border strokes and the
 * skip path, and it also calls the hull routine directly. Choose walks a fresh run to the given
 * choice. Vertices places points with one trigger click each at the vision ground height, while
 * Draw and Stroke hold the trigger and sweep across points at the ground height. XZ, Ring and
 * Closed turn points into text rounded to two decimals, so outlines can be compared as strings
 * without regard to where a ring starts. VertexNames, Usable and ToastText read the resulting
 * scene state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PVR.PXR_Utils;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class OutlineTests : SceneTest
    {
        /// <summary>
        /// Vertex clicks aim at the vision ground height, and free strokes aim at the ground
        /// height.
        /// </summary>
        private static float Vision => MainScript.Instance.currentVisionGroundY;

        private static float Ground => MainScript.Instance.currentGroundY;

        /// <summary>Floor, forward (pins the cross), Choose mode, then the given choice.</summary>
        private void Choose(string mode)
        {
            Guardian();
            Click("Button_BigZoneCreateGround_Next");
            Click("Canvas_big_zone_create_forward");
            Click("Button_BigZoneCreateForward_Next");
            Click("Button_BigZoneChooseMode_" + mode);
        }

        /// <summary>A trigger release on each floor point (x, z pairs).</summary>
        private void Vertices(params float[] xz)
        {
            // The arguments are x, z pairs, so the array must have an even length or xz[i + 1]
            // throws.
            for (int i = 0; i < xz.Length; i += 2)
            {
                AimAt(new Vector3(xz[i], Vision, xz[i + 1]));
                Lines("frames 1");
                // Each point gets one frame to settle the aim before its trigger click.
                Trigger();
            }
        }

        /// <summary>Presses the trigger on the first floor point (x, z pairs) and moves over all, two frames at each.</summary>
        private void Draw(params float[] xz)
        {
            // The trigger goes down on the first point, and the loop then visits that point again,
            // so it is held there for two more frames.
            AimAt(new Vector3(xz[0], Ground, xz[1]));
            Lines("frames 1", "press right trigger", "frames 1");
            for (int i = 0; i < xz.Length; i += 2)
            {
                AimAt(new Vector3(xz[i], Ground, xz[i + 1]));
                Lines("frames 2");
            }
        }

        private void Stroke(params float[] xz)
        {
            Draw(xz);
            // Stroke is Draw plus a release, which ends the stroke; Draw alone leaves the line
            // open.
            Lines("release right trigger", "frames 2");
        }

        private static string XZ(IEnumerable<Vector3> points)
        {
            // Adding 0.0 turns a rounded -0 into +0, so a value such as -0.001 prints as "0" and
            // not "-0".
            return string.Join(" ", points.Select(p => "(" + (Math.Round(p.x, 2) + 0.0) + "," + (Math.Round(p.z, 2) + 0.0) + ")"));
        }

        /// <summary>An outline as a ring from its lowest (x, z) corner, keeping its turn.</summary>
        private static string Ring(IList<Vector3> ring)
        {
            // The start is the first point with the lowest rounded x, ties broken by z; IndexOf
            // finds it by Vector3 equality. For (2,0) (0,0) (0,2) (2,2) the ring starts at (0,0)
            // and keeps its order.
            int start = ring.IndexOf(ring.OrderBy(p => Math.Round(p.x, 2)).ThenBy(p => Math.Round(p.z, 2)).First());
            return XZ(ring.Skip(start).Concat(ring.Take(start)));
        }

        /// <summary>A closed line (its last point repeats the first) as a ring.</summary>
        private static string Closed(Vector3[] line)
        {
            // The first and last points must print the same; the repeat is then dropped so the
            // ring can be rotated.
            Assert.Equal(XZ(line.Take(1)), XZ(line.Skip(line.Length - 1)));
            return Ring(line.Take(line.Length - 1).ToList());
        }

        private static Vector3[] Line(string name)
        {
            var line = Find(name).GetComponent<LineRenderer>();
            // Reads every position of the renderer; a cleared line has positionCount 0 and gives
            // an empty array.
            return Enumerable.Range(0, line.positionCount).Select(line.GetPosition).ToArray();
        }

        private static string[] VertexNames()
        {
            var parent = Find("VertexParent").transform;
            // Only children whose names start with Vertex_ count, so any other child under
            // VertexParent is ignored.
            return Enumerable.Range(0, parent.childCount).Select(i => parent.GetChild(i).name).Where(n => n.StartsWith("Vertex_")).ToArray();
        }

        private static bool Usable(string button)
        {
            var b = Find(button).GetComponent<Button>();
            // Stricter than an enabled check: the button must also be active in the hierarchy and
            // interactable.
            return Find(button).activeInHierarchy && b.enabled && b.interactable;
        }

        /// <summary>
        /// Null while the toast is hidden, so a test can assert that no toast is showing.
        /// </summary>
        private static string ToastText => Find("Toast").activeSelf ? Find("Toast").GetComponent<Text>().text : null;

        private static string TooSmall => LocalizationManager.Instance.GetLocalizationData("tip_safearea_too_small");

        [Fact]
        public void VertexOutlineClosesRedrawsAndGoesToScanning()
        {
            Choose("Vertex");
            Assert.Equal("Canvas_big_zone_vertex_draw", Screen);
            // Three vertices leave Next unusable while the outline is still open.
            Vertices(-1.5f, 1, 1.5f, 1, 1.5f, 4);
            Assert.Equal(new[] { "Vertex_1", "Vertex_2", "Vertex_3" }, VertexNames());
            Assert.Equal("(1.5,4)", XZ(new[] { Find("Vertex_3").transform.position }));
            Assert.False(Usable("Button_BigZoneVertexDraw_Next"));
            // Clicking the first vertex closes the line by repeating that vertex at its end.
            Click("Vertex_1");
            Assert.Equal("(-1.5,1) (1.5,1) (1.5,4) (-1.5,1)", XZ(Line("VertexLine")));
            Assert.True(Usable("Button_BigZoneVertexDraw_Redraw"));
            // Redraw removes every vertex and empties the line.
            Click("Button_BigZoneVertexDraw_Redraw");
            Assert.Empty(VertexNames());
            Assert.Empty(Line("VertexLine"));
            Assert.False(Usable("Button_BigZoneVertexDraw_Next"));

            Vertices(-1.5f, 1, 1.5f, 1, 1.5f, 4, -1.5f, 4);
            Click("Vertex_1");
            Assert.Equal("(-1.5,1) (1.5,1) (1.5,4) (-1.5,4) (-1.5,1)", XZ(Line("VertexLine")));
            Assert.True(Usable("Button_BigZoneVertexDraw_Next"));
            // With the 3 by 3 m square closed, Next goes to scanning, and the ground list holds
            // the four corners once each, without the closing repeat, at the vision height.
            Click("Button_BigZoneVertexDraw_Next");
            Assert.Equal("Canvas_big_zone_spatial_scanning", Screen);
            Assert.Equal("(-1.5,1) (1.5,1) (1.5,4) (-1.5,4)", XZ(MainScript.Instance.GetGroundPosList()));
            Assert.All(MainScript.Instance.GetGroundPosList(), p => Assert.Equal(Vision, p.y, 4));
        }

        [Fact]
        public void VertexIsTakenOnlyWithinFiveMetresAlongTheRay()
        {
            Choose("Vertex");
            // From the hand at (0.2, 1.2, 0.3): 4.9 m across the floor is over 5 m along the ray.
            Vertices(0.2f, 5.2f);
            Assert.Empty(VertexNames());
            // A point 4.5 m across the floor is taken and becomes Vertex_1.
            Vertices(0.2f, 4.8f);
            Assert.Equal(new[] { "Vertex_1" }, VertexNames());
        }

        [Fact]
        public void VertexGripDragsAndHeldBDeletesEveryHalfSecond()
        {
            Choose("Vertex");
            Vertices(-1, 1, 1, 1, 1, 3);
            // The grip held on Vertex_2 drags it; after the grip is released, the trailing end of
            // the line follows the aim to (0, 2) while the vertex stays at (1.5, 1.5).
            Lines("aim right Vertex_2", "frames 1", "press right grip", "frames 2");
            AimAt(new Vector3(1.5f, Vision, 1.5f));
            Lines("frames 3", "release right grip", "frames 2");
            AimAt(new Vector3(0, Vision, 2));
            Lines("frames 3");
            Assert.Equal("(1.5,1.5)", XZ(new[] { Find("Vertex_2").transform.position }));
            Assert.Equal("(-1,1) (1.5,1.5) (1,3) (0,2)", XZ(Line("VertexLine")));

            // Holding B removes the last vertex in its first frame, another after about half a
            // second (still two at frame 26, one by frame 36), and none after B is released.
            Lines("press right b", "frames 1");
            Assert.Equal(new[] { "Vertex_1", "Vertex_2" }, VertexNames());
            Lines("frames 25");
            Assert.Equal(2, VertexNames().Length);
            Lines("frames 10");
            Assert.Equal(new[] { "Vertex_1" }, VertexNames());
            Lines("release right b", "frames 60");
            Assert.Equal(new[] { "Vertex_1" }, VertexNames());
            // A new point after the deletions takes the name Vertex_2 again.
            Vertices(1, 1);
            Assert.Equal(new[] { "Vertex_1", "Vertex_2" }, VertexNames());
        }

        [Fact]
        public void OutlinesUnderOnePointFiveSquareMetresAreRejected()
        {
            Choose("Vertex");
            // The 1.2 by 1.2 m square is 1.44 m², under 1.5, so closing it shows the too-small
            // toast and clears the outline.
            Vertices(0, 1, 1.2f, 1, 1.2f, 2.2f, 0, 2.2f);
            Click("Vertex_1");
            Assert.Equal(TooSmall, ToastText);
            Assert.Empty(VertexNames());
            Assert.Empty(Line("VertexLine"));
            Assert.False(Usable("Button_BigZoneVertexDraw_Next"));
            // The 1.3 by 1.3 m square is 1.69 m², and it is given in the opposite turn; it is kept
            // with all four vertices.
            Vertices(0, 1, 0, 2.3f, 1.3f, 2.3f, 1.3f, 1);
            Click("Vertex_1");
            Assert.Equal(4, VertexNames().Length);
            Click("Button_BigZoneVertexDraw_Next");
            Assert.Equal("Canvas_big_zone_create_finish", Screen);

            // Two pops go back past the finish screen and the vertex screen to Choose mode.
            MainScript.Instance.PopView();
            MainScript.Instance.PopView();
            Click("Button_BigZoneChooseMode_Freedom");
            // The 200 frames let the earlier toast run out, so the next toast check sees a new
            // one.
            Lines("frames 200");
            Assert.Null(ToastText);
            Stroke(0, 1, 1.2f, 1, 1.2f, 2.2f, 0, 2.2f);
            Assert.Equal(TooSmall, ToastText);
            Assert.Empty(Line("BorderLine"));
            Assert.False(Usable("Button_CustomCreateBorder_Next"));
            Stroke(0, 1, 1.3f, 1, 1.3f, 2.3f, 0, 2.3f);
            // An accepted stroke gives a closed line: four corners plus the repeated first point.
            Assert.Equal(5, Line("BorderLine").Length);
            Click("Button_CustomCreateBorder_Next");
            Assert.Equal("Canvas_big_zone_create_finish", Screen);
        }

        [Fact]
        public void FreeStrokeBecomesItsHullAndASecondStrokeExtendsIt()
        {
            Choose("Freedom");
            Assert.Equal("Canvas_custom_create_border", Screen);
            // The hull drops (0, 2) inside and (0, 3) on the top edge, leaving the four corners,
            // read clockwise from (-1, 1).
            Stroke(-1, 1, 0, 2, 1, 1, 1, 3, 0, 3, -1, 3);
            Assert.Equal("(-1,1) (-1,3) (1,3) (1,1)", Closed(Line("BorderLine")));
            Assert.Equal(Ground, Line("BorderLine")[0].y, 4);
            Click("Button_CustomCreateBorder_Redraw");
            Assert.Empty(Line("BorderLine"));
            Assert.False(Usable("Button_CustomCreateBorder_Next"));

            Stroke(-1, 1, 1, 1, 1, 3, -1, 3);
            // The second stroke joins the first: (2, 2) becomes a corner, (1, 2) lies inside, and
            // (1.5, 2.5) lies on the edge x + z = 4 between (1, 3) and (2, 2), so it is dropped.
            Stroke(1, 2, 2, 2, 1.5f, 2.5f);
            Assert.Equal("(-1,1) (-1,3) (1,3) (2,2) (1,1)", Closed(Line("BorderLine")));
            Click("Button_CustomCreateBorder_Next");
            Assert.Equal("Canvas_big_zone_create_finish", Screen);
            Assert.Equal("(-1,1) (-1,3) (1,3) (2,2) (1,1)", Ring(MainScript.Instance.GetGroundPosList()));
        }

        [Fact]
        public void FreeStrokeKeepsPointsFiveCentimetresApartWithinFiveMetres()
        {
            Choose("Freedom");
            // Without a release the line stays open and is not turned into a hull. Points 4 cm
            // from the last kept point are skipped: 1.04 and 1.12 go, 1.08 and 1.16 stay. The far
            // aim at (0, 8) is recorded as (0, 5).
            Draw(1, 1, 1.04f, 1, 1.08f, 1, 1.12f, 1, 1.16f, 1, 0, 8);
            Assert.Equal("(1,1) (1.08,1) (1.16,1) (0,5)", XZ(Line("BorderLine")));
        }

        [Fact]
        public void SafeTipsBackAndSkipToScanning()
        {
            Choose("Skip");
            Assert.Equal("Canvas_big_zone_safe_tips", Screen);
            Click("Button_BigZoneSkipCreate_Back");
            Assert.Equal("Canvas_big_zone_choose_mode", Screen);
            Click("Button_BigZoneChooseMode_Skip");
            Click("Button_BigZoneSkipCreate_Skip");
            Assert.Equal("Canvas_big_zone_spatial_scanning", Screen);
            // Back from scanning returns to Choose mode, not to the safe tips screen.
            MainScript.Instance.onBack();
            Assert.Equal("Canvas_big_zone_choose_mode", Screen);
        }

        [Fact]
        public void GrahamScanGivesTheClockwiseHull()
        {
            // In x, z: (2,0) comes twice, (1,1) is inside, and (1,0) and (2,1) lie on edges, so
            // only the four corners should stay.
            var points = new List<Vector3>
            {
                new Vector3(2, 0, 0), new Vector3(1, 0, 1), new Vector3(0, 1, 0), new Vector3(1, 0, 0),
                new Vector3(2, 2, 2), new Vector3(2, 0, 1), new Vector3(0, 3, 2), new Vector3(2, 0, 0),
            };
            var hull = new GrahamScan().Aritmetic(points);
            // Clockwise seen from above (x right, z forward); each corner keeps its own y.
            Assert.Equal("(0,0) (0,2) (2,2) (2,0)", Ring(hull));
            // Each hull point must be one of the inputs, so (0, 2) keeps its y of 3, and no corner
            // is flattened.
            Assert.All(hull, p => Assert.Contains(p, points));
        }

        /// <summary>
        /// The buttons' own colours are kept before the screen's first willAppear greys them, so
        /// the enabled Next and Redraw do not still look greyed.
        /// </summary>
        [Fact]
        public void VertexNextAndRedrawLookEnabledOnceTheOutlineCloses()
        {
            Choose("Vertex");
            Vertices(-1, 1, 1, 1, 1, 3, -1, 3);
            Click("Vertex_1");
            Assert.NotEqual(Color.gray, Find("Button_BigZoneVertexDraw_Next").GetComponent<Image>().color);
            Assert.NotEqual(Color.gray, Find("Button_BigZoneVertexDraw_Redraw").GetComponent<Image>().color);
        }
    }
}
