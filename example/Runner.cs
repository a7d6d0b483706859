using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using PVR;
using PVR.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The start's loop: builds the chosen scene, creates the stand-in devices, then reads the
    /// wearer's actions one a line and runs frames. Tests drive the same class.
    /// </summary>
    public class Runner
    {
        public readonly string sceneName;
        public GuardianScene guardian;
        public EyeTrackingScene eyeTracking;
        public IpdService.IpdServer ipdService;
        public readonly TextWriter output;

        public Runner(string sceneName, TextWriter output = null)
        {
            this.sceneName = sceneName;
            this.output = output ?? Console.Out;
            Engine.Reset();
            PVRInterface.Reset();
            Tobii.StreamEngine.Interop.Reset();
            if (sceneName == "guardian")
            {
                guardian = GuardianScene.Build();
            }
            else if (sceneName == "eyetracking")
            {
                // The IPD service runs beside the eye-tracking scene, on loopback.
                ipdService = new IpdService.IpdServer(0, 63);
                ipdService.Start();
                // The port is read after Start and assigned before the scene is built, so it is
                // already set when the scene's objects are created.
                ConnectToServer.Port = ipdService.Port;
                eyeTracking = EyeTrackingScene.Build();
            }
            else
            {
                throw new ArgumentException("unknown scene: " + sceneName);
            }
        }

        public bool Quit => Engine.QuitRequested;

        /// <summary>Runs every line of the script, stopping after the frame in which the program quits.</summary>
        public void Run(TextReader script)
        {
            string line;
            // Quit is tested before each read, so lines after the frame that quit are left unread
            // in the reader.
            while (!Quit && (line = script.ReadLine()) != null)
            {
                Execute(line);
            }
        }

        /// <summary>Ends the program as the engine does: every object is destroyed.</summary>
        public void End()
        {
            Engine.Shutdown();
            ipdService?.Stop();
        }

        public void Lines(params string[] lines)
        {
            // A quit part way through stops the remaining lines, exactly as in Run.
            Run(new StringReader(string.Join("\n", lines)));
        }

        public void Frames(int count)
        {
            // Stops early once a frame has asked to quit, so fewer than count frames may run.
            for (int i = 0; i < count && !Quit; i++)
            {
                Engine.RunFrame();
            }
        }

        public void Execute(string line)
        {
            int hash = line.IndexOf('#');
            // Anything after '#' is dropped and the rest is split on whitespace; for example
            // "frames 10 # wait" gives ["frames","10"], and a blank or comment-only line does
            // nothing.
            var words = (hash >= 0 ? line.Substring(0, hash) : line).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }
            // Parsing is culture-invariant, so "1.5" always means one and a half; a missing word
            // throws an index exception.
            float F(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
            switch (words[0])
            {
                case "head":
                    // "head x y z [yaw [pitch]]": yaw and pitch default to 0 when left out.
                    SetPose(pvrTrackedDeviceType.HMD, new Vector3(F(1), F(2), F(3)), words.Length > 4 ? F(4) : 0, words.Length > 5 ? F(5) : 0);
                    break;
                case "hand":
                    var hand = Hand(words[1]);
                    // "off" only disconnects and leaves the last pose in place; otherwise the
                    // controller is connected and needs all five numbers.
                    if (words[2] == "off")
                    {
                        PVRInterface.SetConnected(hand, false);
                    }
                    else
                    {
                        PVRInterface.SetConnected(hand, true);
                        SetPose(hand, new Vector3(F(2), F(3), F(4)), F(5), F(6));
                    }
                    break;
                case "aim":
                    // Uses the position last given to SetPose for that hand, so aiming a hand
                    // never placed throws.
                    Aim(Hand(words[1]), Find(words[2]).transform.position);
                    break;
                case "press":
                case "release":
                    // Any side word other than "left" selects controller index 1.
                    PVRInterface.SetButton(words[1] == "left" ? 0 : 1, Button(words[2]), words[0] == "press");
                    break;
                case "hmd":
                    // The headset's own keys: bit 1 is volume up.
                    Client.setIntConfig("hmd_buttons", words[1] == "volup" ? 2 : 0);
                    break;
                case "config":
                    // An integer value is stored both as int and as float config; "config x 3"
                    // sets both, "config x 0.5" only the float.
                    if (int.TryParse(words[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out int intValue))
                    {
                        Client.setIntConfig(words[1], intValue);
                    }
                    Client.setFloatConfig(words[1], F(2));
                    break;
                case "key":
                    Engine.PressKey(words[1]);
                    break;
                case "mouse":
                    // With a third word, "down" means pressed and any other word released; without
                    // it the button state is passed as null.
                    Engine.SetMouse(F(1), F(2), words.Length > 3 ? words[3] == "down" : (bool?)null);
                    break;
                case "pause":
                    Engine.Pause(true);
                    break;
                case "resume":
                    Engine.Pause(false);
                    break;
                case "boundary":
                    // The runtime's stored room boundary, points X,Y as state prints them.
                    PVRInterface.SetBoundary(words.Skip(1).Select(w => w.Trim('(', ')').Split(','))
                        .Select(xy => new pvrVector2f { x = float.Parse(xy[0], CultureInfo.InvariantCulture), y = float.Parse(xy[1], CultureInfo.InvariantCulture) }).ToArray());
                    break;
                case "eyetracker":
                    Tobii.StreamEngine.Interop.PlugIn("tobii-stand-in://eyetracker");
                    break;
                case "frames":
                    Frames(int.Parse(words[1]));
                    break;
                case "show":
                    output.WriteLine(Show(words[1]));
                    break;
                case "state":
                    output.WriteLine(State());
                    break;
                default:
                    // An unknown command throws, which also ends Run.
                    throw new ArgumentException("unknown line: " + line);
            }
        }

        /// <summary>
        /// Static, so it is shared by every Runner and the constructor does not clear it.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<pvrTrackedDeviceType, Vector3> positions = new System.Collections.Generic.Dictionary<pvrTrackedDeviceType, Vector3>();

        private static PVRClient Client => PVRSession.instance.client;

        public static GameObject Find(string name)
        {
            var go = Engine.Find(name);
            if (go == null)
            {
                throw new ArgumentException("no object named " + name);
            }
            return go;
        }

        private static pvrTrackedDeviceType Hand(string name)
        {
            // Every name other than "left" gives the right controller.
            return name == "left" ? pvrTrackedDeviceType.LeftController : pvrTrackedDeviceType.RightController;
        }

        private static pvrButton Button(string name)
        {
            switch (name)
            {
                case "trigger": return pvrButton.Trigger;
                case "grip": return pvrButton.GripTrigger;
                case "a": return pvrButton.A;
                case "b": return pvrButton.HomeTrigger;
            }
            throw new ArgumentException("unknown button: " + name);
        }

        /// <summary>
        /// Places a device, tracked, from engine coordinates (metres; yaw and pitch in degrees,
        /// positive pitch looks down). The runtime's Z is opposite to the engine's.
        /// </summary>
        public static void SetPose(pvrTrackedDeviceType device, Vector3 position, float yaw, float pitch)
        {
            // Stored in engine coordinates before conversion, so Aim can work in engine space.
            positions[device] = position;
            // Pitch turns about X and yaw about Y, with no roll.
            var rotation = Quaternion.Euler(pitch, yaw, 0);
            pvrPosef pose;
            pose.Position.x = position.x;
            pose.Position.y = position.y;
            // Mirroring the Z axis also flips handedness, so the rotation's x and y parts change
            // sign while z and w stay.
            pose.Position.z = -position.z;
            pose.Orientation.x = -rotation.x;
            pose.Orientation.y = -rotation.y;
            pose.Orientation.z = rotation.z;
            pose.Orientation.w = rotation.w;
            PVRInterface.SetPose(device, pose, 3);
        }

        /// <summary>Turns a connected controller, where it stands, toward a point.</summary>
        public static void Aim(pvrTrackedDeviceType device, Vector3 target)
        {
            var from = positions[device];
            var dir = target - from;
            // A target straight ahead along +Z gives yaw 0 and one along +X gives 90; a direction
            // of (0,-1,1) gives pitch 45, since below is positive pitch.
            float yaw = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
            float pitch = -Mathf.Atan2(dir.y, Mathf.Sqrt(dir.x * dir.x + dir.z * dir.z)) * Mathf.Rad2Deg;
            // Only the orientation changes; the controller stays where it was placed.
            SetPose(device, from, yaw, pitch);
        }

        public string Show(string name)
        {
            // Engine.Find is used directly rather than Find, so an unknown name prints "none"
            // instead of throwing.
            var go = Engine.Find(name);
            if (go == null)
            {
                return name + ": none";
            }
            var sb = new StringBuilder();
            sb.Append(name).Append(" active=").Append(go.activeInHierarchy);
            sb.Append(" position=").Append(V(go.transform.position));
            sb.Append(" rotation=").Append(V(go.transform.rotation.eulerAngles));
            var text = go.GetComponent<Text>();
            if (text != null)
            {
                sb.Append(" text=\"").Append(text.text).Append('"');
            }
            var image = go.GetComponent<Image>();
            if (image != null)
            {
                sb.Append(" color=").Append(string.Format(CultureInfo.InvariantCulture, "({0:0.##},{1:0.##},{2:0.##})", image.color.r, image.color.g, image.color.b));
                sb.Append(" sprite=").Append(image.sprite != null ? image.sprite.name : "none");
            }
            var button = go.GetComponent<UnityEngine.UI.Button>();
            if (button != null)
            {
                // "greyed" covers both a disabled component and a non-interactable button.
                sb.Append(" button=").Append(button.enabled && button.interactable ? "enabled" : "greyed");
            }
            var line = go.GetComponent<LineRenderer>();
            if (line != null)
            {
                sb.Append(" line=[");
                for (int i = 0; i < line.positionCount; i++)
                {
                    sb.Append(i > 0 ? " " : "").Append(V(line.GetPosition(i)));
                }
                sb.Append(']');
            }
            return sb.ToString();
        }

        public string State()
        {
            var sb = new StringBuilder();
            sb.Append("screen=").Append(CurrentScreen());
            // The ground height is printed only for the guardian scene and only once MainScript
            // has an instance.
            if (MainScript.Instance != null && guardian != null)
            {
                sb.Append(string.Format(CultureInfo.InvariantCulture, " ground={0:0.###}", MainScript.Instance.currentGroundY));
            }
            sb.Append(" quit=").Append(Quit);
            // Keys are sorted so the printed state does not depend on insertion order.
            sb.Append("\nconfigs: ").Append(string.Join(", ", PVRInterface.IntConfigs.OrderBy(kv => kv.Key).Select(kv => kv.Key + "=" + kv.Value)));
            sb.Append("\nfloat configs: ").Append(string.Join(", ", PVRInterface.FloatConfigs.OrderBy(kv => kv.Key).Select(kv => kv.Key + "=" + kv.Value.ToString(CultureInfo.InvariantCulture))));
            var c = PVRInterface.LastFloorCenter;
            sb.Append(string.Format(CultureInfo.InvariantCulture, "\nboundary: centre=({0:0.###},{1:0.###},{2:0.###}) yaw={3:0.###} points=", c.x, c.y, c.z, PVRInterface.LastYaw));
            sb.Append(string.Join(" ", PVRInterface.Boundary.Select(p => string.Format(CultureInfo.InvariantCulture, "({0:0.###},{1:0.###})", p.x, p.y))));
            if (ipdService != null)
            {
                sb.Append(string.Format(CultureInfo.InvariantCulture, "\nipd service: {0:0.#}", ipdService.Ipd));
            }
            return sb.ToString();
        }

        public string CurrentScreen()
        {
            // Reports the first panel that is itself active, going by activeSelf rather than
            // activeInHierarchy; "none" if none is.
            var list = guardian != null ? guardian.canvases : eyeTracking.panels;
            var active = list.FirstOrDefault(go => go.activeSelf);
            return active != null ? active.name : "none";
        }

        private static string V(Vector3 v)
        {
            // Three decimals with trailing zeros dropped, so (1.5, 0, -2) prints as (1.5,0,-2).
            return string.Format(CultureInfo.InvariantCulture, "({0:0.###},{1:0.###},{2:0.###})", v.x, v.y, v.z);
        }
    }
}
