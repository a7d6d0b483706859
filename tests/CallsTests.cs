/*
 * Exercises guardian settings and the runtime client through their public calls, without running
 * scene frames: PvrGuardian's text export and import and its ring of ground points, ConfigReader's
 * load and save, LocalizationManager's language lookup, and PVRClient's configs, room boundary and
 * disposal. Tests that change process-wide state undo it in finally blocks so later tests see it
 * unchanged; that state is the current culture, a registered callback and a temporary folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using PVR;
using UnityEngine;
using Xunit;
using Size = PvrGuardian.SizeType;

namespace Tests
{
    public class CallsTests : SceneTest
    {
        /// <summary>
        /// Every key exportContent is expected to write, one per line, in this order. The test
        /// splits this on spaces and compares it with the text before " = " on each exported line.
        /// </summary>
        private const string Keys = "gGeometry gUVScale gTriggerDistance cSizeType cGroundY gBoundaryType gMeshColor_R gMeshColor_G "
            + "gMeshColor_B gMeshColor_A gPoseType gOriginPoint_Position_X gOriginPoint_Position_Y gOriginPoint_Position_Z "
            + "gOriginPoint_Rotation_X gOriginPoint_Rotation_Y gOriginPoint_Rotation_Z gOriginPoint_Rotation_W "
            + "gPositiveDirectionX_X gPositiveDirectionX_Y gPositiveDirectionX_Z gPositiveDirectionY_X gPositiveDirectionY_Y "
            + "gPositiveDirectionY_Z gPositiveDirectionZ_X gPositiveDirectionZ_Y gPositiveDirectionZ_Z showDebugHub";

        [Fact]
        public void GuardianExportImportKeepsKeyOrderAndValues()
        {
            var guardian = new PvrGuardian
            {
                gGeometry = new List<float> { 1.5f, -1.6f, 0.25f },
                cSizeType = Size.Big,
                cGroundY = -1.4f,
                gMeshColor_A = 0.5f,
                gOriginPoint_Rotation_W = 1,
                showDebugHub = 1,
            };
            string text = guardian.exportContent();
            string[] lines = text.Split('\n');
            // Compares both the count and the order of the keys, so a missing, extra or reordered
            // key fails here.
            Assert.Equal(Keys.Split(' '), lines.Select(l => l.Substring(0, l.IndexOf(" = "))));
            // The list is joined with commas and no spaces.
            Assert.Equal("gGeometry = 1.5,-1.6,0.25", lines[0]);
            // Big is written as its number, 3.
            Assert.Equal("cSizeType = 3", lines[3]);

            var back = new PvrGuardian();
            foreach (string line in lines)
            {
                back.importLine(line);
            }
            // A line starting with a comment marker and a line with two separators must leave the
            // values as they were, so the export still matches the original text.
            back.importLine("// cSizeType = 1");
            back.importLine("gUVScale = 2 = 3");
            Assert.Equal(text, back.exportContent());

            // Under a comma-decimal culture the list keeps its points.
            var culture = CultureInfo.CurrentCulture;
            // de-DE writes decimals with a comma, so a culture-aware format would turn 1.5 into
            // 1,5 and clash with the list's comma separator.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(lines[0], guardian.exportContent().Split('\n')[0]);
                back.importLine(lines[0]);
                Assert.Equal(guardian.gGeometry, back.gGeometry);
            }
            finally
            {
                // Restores the culture even when an assertion fails, since CurrentCulture is
                // shared with the rest of the run.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void GroundPointsCircleTheHeadBySize()
        {
            var head = new Vector3(1, 1.6f, 2);
            var guardian = new PvrGuardian { cSizeType = Size.Big };
            // A spacing of 30 degrees gives 360 / 30 = 12 points. Each lies at the ground height
            // passed in and, for Big, 1.5 m across the floor from the head.
            var points = guardian.getGroundPointBySizeTypeWithAngleSpacing(30, -1.5f, head);
            Assert.Equal(12, points.Count);
            Assert.All(points, p =>
            {
                Assert.Equal(-1.5f, p.y);
                Assert.Equal(1.5f, new Vector2(p.x - head.x, p.z - head.z).magnitude, 4);
            });
            foreach (var (size, radius) in new[] { (Size.Small, 1.0f), (Size.Middle, 1.2f) })
            {
                guardian.cSizeType = size;
                // With 90-degree spacing, the first point is expected straight along +x from the
                // head. Its x is head.x plus the size's radius: 1 + 1.0 for Small and 1 + 1.2 for
                // Middle.
                Assert.Equal(head.x + radius, guardian.getGroundPointBySizeTypeWithAngleSpacing(90, 0, head)[0].x, 4);
            }
        }

        [Fact]
        public void ConfigReaderLoadsDefaultsAndSavesWithoutBom()
        {
            var reader = ConfigReader.getInstance();
            var loaded = reader.loadContent("gGeometry = 1,0,1\r\ncSizeType = 3\r\ncGroundY = 0\r\n");
            Assert.Equal(Size.Big, loaded.cSizeType);
            // A ground height of 0 in the file is expected to load as initGroundY rather than 0.
            Assert.Equal(PvrGuardian.initGroundY, loaded.cGroundY);
            Assert.Equal(new List<float> { 1, 0, 1 }, loaded.gGeometry);
            var defaults = reader.loadContent("cGroundY = -1.2");
            // A file with no cSizeType line is expected to load as Middle.
            Assert.Equal(Size.Middle, defaults.cSizeType);
            Assert.Equal(-1.2f, defaults.cGroundY);

            string dir = Path.Combine(Path.GetTempPath(), "calls-" + Guid.NewGuid().ToString("N"));
            // Neither folder exists yet, so the test relies on saveConfig creating them.
            string path = Path.Combine(dir, "Text", "pxr_guardian.txt");
            try
            {
                loaded.gGeometry = Enumerable.Repeat(0.123f, 30).ToList();
                reader.saveConfig(loaded, path);
                loaded.gGeometry = new List<float> { 2 };
                // The second save writes far fewer values than the first. Comparing the whole file
                // with the shorter export shows that none of the longer content is left at its
                // end.
                reader.saveConfig(loaded, path);
                byte[] bytes = File.ReadAllBytes(path);
                // The file starting with the first key's letter shows that no byte-order mark is
                // written before the text.
                Assert.Equal((byte)'g', bytes[0]);
                Assert.Equal(loaded.exportContent(), File.ReadAllText(path));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void LocalizationReadsChosenLanguageAndChecksIds()
        {
            const string json = "{\"list\":[{\"id\":\"title\",\"zh\":\"标题\",\"en\":\"Title\",\"ja\":\"タイトル\"}]}";
            var manager = LocalizationManager.Instance;
            int calls = 0;
            Action callback = () => calls++;
            using (var language = new LanguageSetting())
            {
                manager.Register(callback);
                try
                {
                    // Index 2 picks the third language column, so Japanese is expected.
                    language.Set(2);
                    manager.Init(json);
                    manager.LoadLanguage();
                    // LoadLanguage is expected to call the registered callback once.
                    Assert.Equal(1, calls);
                    Assert.Equal("タイトル", manager.GetLocalizationData("title"));
                    Assert.Throws<Exception>(() => manager.GetLocalizationData("subtitle"));
                    // Substring(9) skips {"list":[ and leaves the entry plus the closing ]}.
                    // Putting that after a comma in place of the first ]} makes a list holding the
                    // same id twice, which Init is expected to reject.
                    Assert.Throws<Exception>(() => manager.Init(json.Replace("]}", "," + json.Substring(9))));
                }
                finally
                {
                    // The manager is a shared instance, so the callback is removed even if an
                    // assertion fails.
                    manager.Unregister(callback);
                }
            }
        }

        [Fact]
        public void ClientConfigsBoundaryAndDispose()
        {
            // Resets PVRInterface before the client is created; the destroyed-session count
            // checked below is expected to start at 0.
            PVRInterface.Reset();
            var client = new PVRClient();
            Assert.True(client.init());
            client.setIntConfig("slam_tracking_mode", 2);
            Assert.Equal(2, client.getIntConfig("slam_tracking_mode", 0));
            client.setFloatConfig("floor_height", -1.5f);
            Assert.Equal(-1.5f, client.getFloatConfig("floor_height", 0));
            // A 300-character value checks that long strings come back whole.
            string serial = new string('7', 300);
            client.setStringConfig("serial", serial);
            Assert.Equal(serial, client.getStringConfig("serial"));
            // A key that was never set reads back as an empty string.
            Assert.Equal("", client.getStringConfig("unset"));

            var points = new[] { new pvrVector2f { x = 1, y = 2 }, new pvrVector2f { x = -1, y = 2 }, new pvrVector2f { x = 0, y = -2 } };
            client.calibrateRoomSpace(new pvrVector3f { y = -1.6f }, 90, points, 3);
            uint count = 0;
            // The boundary is read in two calls: a null array asks only for the count, then an
            // array of that size is filled.
            client.getRoomSpaceBoundary(null, ref count);
            Assert.Equal(3u, count);
            var read = new pvrVector2f[count];
            client.getRoomSpaceBoundary(read, ref count);
            Assert.Equal(points, read);

            Assert.Equal(0, PVRInterface.DestroyedSessions);
            // The first Dispose destroys the session; the second must not destroy it again.
            client.Dispose();
            Assert.Equal(1, PVRInterface.DestroyedSessions);
            client.Dispose();
            Assert.Equal(1, PVRInterface.DestroyedSessions);
        }
    }
}
