/*
 * Builds the eye-tracking setup scene in code and returns a handle to the session, the manager,
 * the auto-tune panel and the panel list. The local Panel function appends each panel it makes, so
 * the order of its calls fixes each panel's index. The finished list goes to
 * TobiiManager.PanelList, and the three roots are activated only once all of that is wired.
 */
using System.Collections.Generic;
using PVR.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The eye-tracking setup's scene, built in code: the session, TobiiManager and its eight
    /// panels in TobiiManager.Panel order.
    /// </summary>
    public class EyeTrackingScene
    {
        public PVRSession session;
        public TobiiManager manager;
        public AutoTuneIPD autoTune;
        public readonly List<GameObject> panels = new List<GameObject>();

        public static EyeTrackingScene Build()
        {
            var scene = new EyeTrackingScene();
            var sessionGo = Make.Root("PVRSession");
            scene.session = sessionGo.AddComponent<PVRSession>();

            var managerGo = Make.Root("TobiiManager");
            var manager = scene.manager = managerGo.AddComponent<TobiiManager>();
            // With the 0.001 scale, a 1600 by 1000 panel spans 1.6 by 1.0 units and is centred at
            // (0, 1.6, 1.5).
            var canvas = Make.Root("PanelRoot", new Vector3(0, 1.6f, 1.5f));
            canvas.transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);
            canvas.AddComponent<Canvas>();
            // Every panel must be made through this function so that it lands in scene.panels.
            GameObject Panel(string name)
            {
                var panel = Make.Rect(name, canvas, Vector3.zero, 1600, 1000, false);
                scene.panels.Add(panel);
                return panel;
            }

            // Index 0. The order continues with 1 instruction, 2 Panel_Panel, 3 and 4 the anomaly
            // pages, 5 headset adjustment, 6 auto-tune and 7 Panel_EyetrackingOver; moving a call
            // shifts every later index.
            Panel("Panel_Calibration");

            var instructions = Panel("Panel_CalibrationInstruction").AddComponent<CalibrationInstructions>();
            // The A and PCA images sit left and right on the bottom row.
            instructions.buttonA = Make.Image("ButtonA", instructions.gameObject, new Vector3(-200, -350, 0), 240, 80);
            instructions.buttonPCA = Make.Image("ButtonPCA", instructions.gameObject, new Vector3(200, -350, 0), 240, 80);

            Panel("Panel_Panel");

            // The two anomaly panels, indices 3 and 4, share one layout and differ only in their
            // Page.
            foreach (var (name, page) in new[] { ("Panel_AutoRegulationAnomaly1", Page.one), ("Panel_AutoRegulationAnomaly2", Page.two) })
            {
                var anomaly = Panel(name).AddComponent<AutoregulationAnomaly>();
                anomaly.AutoregulationPage = page;
                anomaly.LeftImage = Make.Image("LeftImage", anomaly.gameObject, new Vector3(-200, -350, 0), 240, 80).GetComponent<Image>();
                anomaly.RightImage = Make.Image("RightImage", anomaly.gameObject, new Vector3(200, -350, 0), 240, 80).GetComponent<Image>();
                anomaly.NormalSprite = Make.Sprite("Normal");
                anomaly.HighSprite = Make.Sprite("High");
            }

            Panel("Panel_HeadsetPositionAdjustment");

            var tune = scene.autoTune = Panel("Panel_AutoTuneIPD").AddComponent<AutoTuneIPD>();
            // The eye, line and triangle markers all start at the panel centre.
            tune.LeftEye = Make.Image("LeftEye", tune.gameObject, Vector3.zero, 20, 20);
            tune.RightEye = Make.Image("RightEye", tune.gameObject, Vector3.zero, 20, 20);
            tune.LeftLine = Make.Image("LeftLine", tune.gameObject, Vector3.zero, 2, 40);
            tune.RightLine = Make.Image("RightLine", tune.gameObject, Vector3.zero, 2, 40);
            tune.LeftTriangle = Make.Image("LeftTriangle", tune.gameObject, Vector3.zero, 10, 10);
            tune.RightTriangle = Make.Image("RightTriangle", tune.gameObject, Vector3.zero, 10, 10);
            tune.IPDText = Make.Label("IPDText", tune.gameObject, new Vector3(0, 200, 0));
            // OverList holds a single image, placed on the bottom row.
            tune.OverList = new List<GameObject> { Make.Image("Over", tune.gameObject, new Vector3(0, -350, 0), 240, 80, false) };

            Panel("Panel_EyetrackingOver");

            // Assigned after the last Panel call, so the list is complete when the manager
            // receives it.
            manager.PanelList = scene.panels;
            // Activated last, once every reference above has been set.
            sessionGo.SetActive(true);
            managerGo.SetActive(true);
            canvas.SetActive(true);
            return scene;
        }
    }
}
