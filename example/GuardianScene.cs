/*
 * Builds the boundary setup scene in code and returns a handle to its main pieces. The local Root
 * helper records each root it makes, and the final loop sets the active state of those roots only;
 * children and canvases made through Make keep whatever state Make gives them. The build runs in
 * dependency order: session and tracked objects, floor and scanning parents, prefabs and crosses,
 * the toast, the line objects and MainScript, then each screen canvas, each one stored in a
 * MainScript field. After that come MainScript's scene references, pointing, the controller models
 * and the editor camera.
 */
using System.Collections.Generic;
using PVR.Unity;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Example
{
    /// <summary>
    /// The boundary setup's scene, built in code: every object, component and reference that
    /// MainScript, InputSystem and the screens use, with each button wired to its handler.
    /// </summary>
    public class GuardianScene
    {
        /// <summary>
        /// Handles for the caller; canvases holds only the screen canvases, collected after all of
        /// them are made.
        /// </summary>
        public PVRSession session;
        public MainScript main;
        public InputSystem input;
        public GameObject head;
        public GameObject controllerLeft;
        public GameObject controllerRight;
        public GameObject editorCamera;
        public readonly List<GameObject> canvases = new List<GameObject>();

        public static GuardianScene Build()
        {
            var scene = new GuardianScene();
            var roots = new List<GameObject>();
            // Wraps Make.Root so that the object is also added to roots, which the final loop
            // activates or hides.
            GameObject Root(string name, Vector3 position = default(Vector3))
            {
                var go = Make.Root(name, position);
                roots.Add(go);
                return go;
            }

            // The session comes first, so its Update reads the headset before every other script.
            var sessionGo = Root("PVRSession");
            var session = scene.session = sessionGo.AddComponent<PVRSession>();

            var head = scene.head = Root("Head");
            // The cursor sits 1 unit ahead of the head as its child, so it moves with the head
            // pose. HeadAimScript receives it as currentAim below.
            var headAimCursor = Make.Child("HeadAimCursor", head, new Vector3(0, 0, 1), false);
            var left = scene.controllerLeft = Root("ControllerLeft");
            var leftRay = Make.Child("ControllerLeftRay", left);
            var leftModel = Make.Child("ControllerModelLeft", left);
            var right = scene.controllerRight = Root("ControllerRight");
            var rightRay = Make.Child("ControllerRightRay", right);
            var rightModel = Make.Child("ControllerModelRight", right);
            // PVRSession writes the tracked pose into these three objects each frame. Because they
            // are roots, their children (rays, models, cursor) follow with no further wiring.
            session.head = head;
            session.leftController = left;
            session.rightController = right;

            var safeAreaGrid = Root("SafeAreaGrid");
            var safeAreaFloor = Root("SafeAreaFloor");
            // Vertices and the forward crosses sit on the visible floor, at local height 0 under it;
            // the crosses start hidden.
            var vertexParent = Make.Child("VertexParent", safeAreaFloor);
            // A root of its own rather than a child of the floor; the scanning screen receives it
            // as scanningParentNode.
            var scanningParent = Root("ScanningParent");

            // These prefabs are passed to the screens below. The vertex prefab gets a 0.2 box
            // collider, and the scan tile gets a ScanningMode that carries the default
            // scanningTime of 3 s.
            var basePointer = Engine.CreatePrefab("BasePointer");
            var vertexPrefab = Engine.CreatePrefab("Vertex");
            vertexPrefab.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.2f, 0.2f);
            var squarePrefab = Engine.CreatePrefab("ScanTile");
            squarePrefab.AddComponent<ScanningMode>();

            // Both crosses hang under SafeAreaFloor. Only the stationary one is built with
            // colliders, which the Trim step switches on and off; the follow cross gets plain
            // children at the same offsets.
            var crossFollow = Cross(Make.Child("ForwardCross_Follow", safeAreaFloor, default(Vector3), false), false);
            var crossStationary = Cross(Make.Child("ForwardCross_Stationary", safeAreaFloor, default(Vector3), false), true);

            var canvasRoot = Root("CanvasRoot");
            // The toast sits 1.4 ahead and 0.35 below CanvasRoot's origin. Its Text and
            // ToastController share this object because ToastController hides by deactivating its
            // own object and counts down only while it is active.
            var toastGo = Make.Rect("Toast", canvasRoot, new Vector3(0, -0.35f, 1.4f), 600, 80);
            var toastText = toastGo.AddComponent<Text>();
            var toast = toastGo.AddComponent<ToastController>();
            toast.toastText = toastText;

            // Four separate line objects, so each drawing screen has its own: the forward line for
            // CreateForward, the vertex line for VertexDraw and the two border lines for the free
            // outline.
            var forwardLine = Make.Line("ForwardBoundaryLine");
            var vertexLine = Make.Line("VertexLine");
            var borderLine = Make.Line("BorderLine");
            var borderLine2 = Make.Line("BorderLine2");
            // Ground-point markers for the free outline screen; as roots, the final loop leaves
            // them inactive.
            var drawPointHead = Root("DrawGroundPointHead");
            var drawPointLeft = Root("DrawGroundPointLeft");
            var drawPointRight = Root("DrawGroundPointRight");

            var mainGo = Root("Main");
            // MainScript exists before any screen, so each screen can be stored in its fields as
            // soon as it is built.
            var main = scene.main = mainGo.AddComponent<MainScript>();
            // Looks up MainScript.Instance when clicked instead of capturing main; screens without
            // a back handler of their own share this one.
            UnityEngine.Events.UnityAction back = () => MainScript.Instance.onBack();

            // Boundary screens of this version.
            var c = Make.Canvas("Canvas_big_zone_create_ground", canvasRoot);
            var createGround = c.AddComponent<BigZoneCreateGroundController>();
            createGround.bgImage = Make.Image("BgImage", c, Vector3.zero, 1600, 1000);
            // Screens share one button layout: x -400 left, 0 centre, 400 right, with y -350 as
            // the bottom row. Next and Redo are kept on the controller; Quit is not.
            createGround.btnNext = Make.Button("BigZoneCreateGround_Next", c, 400, -350, createGround.On_BigZoneCreateGround_Next);
            createGround.btnRedo = Make.Button("BigZoneCreateGround_Redo", c, 0, -350, createGround.On_BigZoneCreateGround_Redo);
            Make.Button("BigZoneCreateGround_Quit", c, -400, -350, createGround.On_BigZoneCreateGround_Quit);
            main.canvas_big_zone_create_ground = c;

            c = Make.Canvas("Canvas_big_zone_create_forward", canvasRoot);
            var createForward = c.AddComponent<BigZoneCreateForwardController>();
            createForward.bgImage = Make.Image("BgImage", c, Vector3.zero, 1600, 1000);
            // This Back uses the screen's own handler rather than the shared back.
            Make.Button("BigZoneCreateForward_Back", c, -400, -350, createForward.On_BigZoneCreateForward_Back);
            createForward.btnTrim = Make.Button("BigZoneCreateForward_Trim", c, 0, -350, createForward.On_BigZoneCreateForward_Trim);
            createForward.btnNext = Make.Button("BigZoneCreateForward_Next", c, 400, -350, createForward.On_BigZoneCreateForward_Next);
            createForward.lineRenderer = forwardLine;
            main.canvas_big_zone_create_forward = c;

            c = Make.Canvas("Canvas_big_zone_trim_forward", canvasRoot);
            var trim = c.AddComponent<BigZoneTrimForwardController>();
            trim.bgImage = Make.Image("BgImage", c, Vector3.zero, 1600, 1000);
            Make.Button("BigZoneTrimForward_Back", c, -400, -350, back);
            Make.Button("BigZoneTrimForward_Next", c, 400, -350, trim.On_BigZoneTrimForward_Next);
            main.canvas_big_zone_trim_forward = c;

            c = Make.Canvas("Canvas_big_zone_choose_mode", canvasRoot);
            var chooseMode = c.AddComponent<BigZoneChooseModeController>();
            chooseMode.bgImage = Make.Image("BgImage", c, Vector3.zero, 1600, 1000);
            // The three mode buttons sit on the middle row, at y 0.
            Make.Button("BigZoneChooseMode_Vertex", c, -400, 0, chooseMode.On_BigZoneChooseMode_Vertex);
            Make.Button("BigZoneChooseMode_Freedom", c, 0, 0, chooseMode.On_BigZoneChooseMode_Freedom);
            Make.Button("BigZoneChooseMode_Skip", c, 400, 0, chooseMode.On_BigZoneChooseMode_Skip);
            Make.Button("BigZoneChooseMode_Back", c, -400, -350, back);
            main.canvas_big_zone_choose_mode = c;

            c = Make.Canvas("Canvas_big_zone_vertex_draw", canvasRoot);
            var vertexDraw = c.AddComponent<BigZoneVertexDrawController>();
            vertexDraw.bgImage = Make.Image("BgImage", c, Vector3.zero, 1600, 1000);
            Make.Button("BigZoneVertexDraw_Back", c, -400, -350, back);
            vertexDraw.btnRedraw = Make.Button("BigZoneVertexDraw_Redraw", c, 0, -350, vertexDraw.On_BigZoneVertexDraw_Redraw);
            vertexDraw.btnNext = Make.Button("BigZoneVertexDraw_Next", c, 400, -350, vertexDraw.On_BigZoneVertexDraw_Next);
            vertexDraw.vertexPrefab = vertexPrefab;
            vertexDraw.lineRenderer = vertexLine;
            // VertexParent is the floor's child made above, so anything placed under it moves with
            // SafeAreaFloor.
            vertexDraw.vertexParentNode = vertexParent.transform;
            main.canvas_big_zone_vertex_draw = c;

            c = Make.Canvas("Canvas_big_zone_safe_tips", canvasRoot);
            // The safe-tips canvas is served by BigZoneSkipCreateBorderController, whose Back and
            // Skip have their own handlers.
            var safeTips = c.AddComponent<BigZoneSkipCreateBorderController>();
            safeTips.bgImage = Make.Image("BgImage", c, Vector3.zero, 1600, 1000);
            Make.Button("BigZoneSkipCreate_Back", c, -400, -350, safeTips.On_BigZoneSkipCreate_Back);
            Make.Button("BigZoneSkipCreate_Skip", c, 400, -350, safeTips.On_BigZoneSkipCreate_Skip);
            main.canvas_big_zone_safe_tips = c;

            c = Make.Canvas("Canvas_big_zone_spatial_scanning", canvasRoot);
            var scanning = c.AddComponent<BigZoneSpatialScanningController>();
            scanning.bgImage = Make.Image("BgImage", c, Vector3.zero, 1600, 1000);
            scanning.squarePrefab = squarePrefab;
            scanning.scanningParentNode = scanningParent.transform;
            // The scanning screen has three groups: ScanningNode with Start, SkipNode holding Next
            // and Back, and ConfirmNode nested inside SkipNode. ConfirmNode can therefore only
            // show while SkipNode is active.
            scanning.scanningNode = Make.Rect("ScanningNode", c, Vector3.zero, 1600, 1000);
            Make.Button("BigZoneSpatialScanning_Start", scanning.scanningNode, 0, -350, scanning.On_BigZoneSpatialScanning_Start);
            scanning.skipNode = Make.Rect("SkipNode", c, Vector3.zero, 1600, 1000, false);
            scanning.nextButton = Make.Button("BigZoneSpatialScanning_Skip_Next", scanning.skipNode, 400, -350, scanning.On_BigZoneSpatialScanning_Skip_Next);
            Make.Button("BigZoneSpatialScanning_Skip_Back", scanning.skipNode, -400, -350, scanning.On_BigZoneSpatialScanning_Skip_Back);
            scanning.confirmNode = Make.Rect("ConfirmNode", scanning.skipNode, Vector3.zero, 1600, 1000, false);
            // The confirm buttons sit at y 150, above SkipNode's own bottom-row buttons.
            Make.Button("BigZoneSpatialScanning_Skip_Child_Back", scanning.confirmNode, -400, 150, scanning.On_BigZoneSpatialScanning_Skip_Child_Back);
            Make.Button("BigZoneSpatialScanning_Skip_Child_Confirm", scanning.confirmNode, 400, 150, scanning.On_BigZoneSpatialScanning_Skip_Child_Confirm);
            main.canvas_big_zone_spatial_scanning = c;

            c = Make.Canvas("Canvas_big_zone_create_finish", canvasRoot);
            var finish = c.AddComponent<BigZoneCreateFinishController>();
            // Finish has no background image and a single centred button.
            Make.Button("BigZoneCreateFinish_Finish", c, 0, -350, finish.On_BigZoneCreateFinish_Finish);
            main.canvas_big_zone_create_finish = c;

            // The free outline screen (reached from Choose mode's Freedom).
            c = Make.Canvas("Canvas_custom_create_border", canvasRoot);
            var border = c.AddComponent<CustomCreateBorderController>();
            border.bgImage = Make.Image("BgImage", c, Vector3.zero, 1600, 1000);
            // Fields typed as GameObject get the label's gameObject. titleText keeps the label
            // itself, and explainText is made through LocalizedLabel.
            border.text1 = Make.Label("Text1", c, new Vector3(0, 300, 0)).gameObject;
            border.imageLogo = Make.Image("ImageLogo", c, new Vector3(-700, 420, 0), 100, 100);
            border.titleText = Make.Label("TitleText", c, new Vector3(0, 420, 0));
            border.textDrawTip = Make.Label("TextDrawTip", c, new Vector3(0, 200, 0)).gameObject;
            // TextDrawTip and TextReDrawTip share one position, y 200.
            border.textReDrawTip = Make.Label("TextReDrawTip", c, new Vector3(0, 200, 0)).gameObject;
            border.drawDoneTip = Make.Label("DrawDoneTip", c, new Vector3(0, 100, 0)).gameObject;
            border.explainText = Make.LocalizedLabel("ExplainText", c, new Vector3(0, 0, 0));
            Make.Button("CustomCreateBorder_Back", c, -400, -350, back);
            border.btnRedraw = Make.Button("CustomCreateBorder_Redraw", c, 0, -350, border.onCustomCreateBorder_Redraw);
            border.btnNext = Make.Button("CustomCreateBorder_Next", c, 400, -350, border.onCustomCreateBorder_Next);
            border.lineRender = borderLine;
            border.lineRender2 = borderLine2;
            border.drawGroundPointHead = drawPointHead;
            border.drawGroundPointLeft = drawPointLeft;
            border.drawGroundPointRight = drawPointRight;
            main.canvas_custom_create_border = c;

            // Earlier screens: nothing in this version pushes them.
            c = Make.Canvas("Canvas_choose_mode", canvasRoot);
            var choose = c.AddComponent<ChooseModeController>();
            // The two mode buttons are stored as their Button components.
            choose.buttonImageLeft = Make.Button("ChooseMode_Quick", c, -300, 0, choose.onChooseMode_QuickModeClicked).GetComponent<Button>();
            choose.buttonImageRight = Make.Button("ChooseMode_Custom", c, 300, 0, choose.onChooseMode_CustomModeClicked).GetComponent<Button>();
            choose.imageLeftAlps1 = Make.Sprite("LeftAlps1");
            choose.imageLeftAlps2 = Make.Sprite("LeftAlps2");
            choose.imageRightAlps1 = Make.Sprite("RightAlps1");
            choose.imageRightAlps2 = Make.Sprite("RightAlps2");
            main.canvas_choose_mode = c;

            c = Make.Canvas("Canvas_quick_mode", canvasRoot);
            var quick = c.AddComponent<QuickModelController>();
            // Two toggle groups: one posture and one size are on at a time.
            var postures = Make.Child("Postures", c).AddComponent<ToggleGroup>();
            var sizes = Make.Child("Sizes", c).AddComponent<ToggleGroup>();
            quick.posToggleStand = Make.Toggle("Quick_Stand", c, -300, 250, postures);
            // Only the posture toggles have their background Image stored; the size toggles are
            // kept as toggles alone.
            quick.posBackgroundStand = quick.posToggleStand.GetComponent<Image>();
            quick.posToggleSit = Make.Toggle("Quick_Sit", c, 300, 250, postures);
            quick.posBackgroundSit = quick.posToggleSit.GetComponent<Image>();
            quick.sizeToggleSmall = Make.Toggle("Quick_Small", c, -400, 50, sizes);
            quick.sizeToggleMiddle = Make.Toggle("Quick_Middle", c, 0, 50, sizes);
            quick.sizeToggleBig = Make.Toggle("Quick_Big", c, 400, 50, sizes);
            Make.Button("QuickMode_Back", c, -400, -350, quick.onQuickMode_BackClicked);
            Make.Button("QuickMode_AdjustHeight", c, 0, -350, quick.onQuickMode_AdjustHeight);
            Make.Button("QuickMode_Start", c, 400, -350, quick.onQuickMode_StartClicked);
            main.canvas_quick_mode = c;

            c = Make.Canvas("Canvas_quick_create_ground", canvasRoot);
            var quickGround = c.AddComponent<QuickCreateGroundController>();
            quickGround.bgImage = Make.Image("BgImage", c, Vector3.zero, 1600, 1000);
            quickGround.imageLogo = Make.Image("ImageLogo", c, new Vector3(-700, 420, 0), 100, 100);
            quickGround.explainText = Make.LocalizedLabel("ExplainText", c, new Vector3(0, 300, 0));
            quickGround.videoPlayer = Make.Child("Video", c).AddComponent<VideoPlayer>();
            // The clips are created in code with only a name set.
            quickGround.videoAlps = new VideoClip { name = "alps" };
            quickGround.videoFuji = new VideoClip { name = "fuji" };
            Make.Button("QuickCreateGround_Back", c, -400, -350, back);
            quickGround.btnNext = Make.Button("QuickCreateGround_Next", c, 400, -350, quickGround.onQuickCreateGround_Next);
            main.canvas_quick_create_ground = c;

            c = Make.Canvas("Canvas_custom_create_ground", canvasRoot);
            var customGround = c.AddComponent<CustomCreateGroundController>();
            customGround.bgImage = Make.Image("BgImage", c, Vector3.zero, 1600, 1000);
            customGround.imageLogo = Make.Image("ImageLogo", c, new Vector3(-700, 420, 0), 100, 100);
            customGround.explainText = Make.LocalizedLabel("ExplainText", c, new Vector3(0, 300, 0));
            customGround.videoPlayer = Make.Child("Video", c).AddComponent<VideoPlayer>();
            customGround.videoAlps = new VideoClip { name = "alps" };
            customGround.videoFuji = new VideoClip { name = "fuji" };
            Make.Button("CustomCreateGround_Back", c, -400, -350, customGround.onCustomCreateGround_Back);
            customGround.btnNext = Make.Button("CustomCreateGround_Next", c, 400, -350, customGround.onCustomCreateGround_Next);
            main.canvas_custom_create_ground = c;

            c = Make.Canvas("Canvas_custom_done", canvasRoot);
            var done = c.AddComponent<CustomDoneController>();
            Make.Button("CustomDone_Back", c, -400, -350, back);
            Make.Button("CustomDone_Start", c, 400, -350, done.onCustomDone_Start);
            main.canvas_custom_done = c;

            // Only direct children of CanvasRoot are visited, and the Canvas_ prefix leaves the
            // Toast child out of the list.
            foreach (Transform t in canvasRoot.transform)
            {
                if (t.name.StartsWith("Canvas_"))
                {
                    scene.canvases.Add(t.gameObject);
                }
            }

            // Set after every screen exists. The head and controller objects are the same ones
            // PVRSession moves.
            main.headObj = head;
            main.canvasRoot = canvasRoot;
            main.safeAreaGrid = safeAreaGrid;
            main.safeAreaFloor = safeAreaFloor;
            main.controllerLeft = left;
            main.controllerRight = right;
            main.toastController = toast;
            main.basePointer = basePointer;
            main.forwardCross_follow = crossFollow;
            main.forwardCross_stationary = crossStationary;

            // Pointing: controller images, aim helpers and head aim.
            var inputGo = Root("InputSystem");
            var input = scene.input = inputGo.AddComponent<InputSystem>();
            // HeadAimScript casts from the head using the cursor made under it. HeadAimScript and
            // InputSystem receive the same MainScript.
            var headAim = Root("HeadAim").AddComponent<HeadAimScript>();
            headAim.currentAim = headAimCursor;
            headAim.primaryRayFrom = head;
            headAim.mainScript = main;
            input.headAimScript = headAim;
            input.mainScript = main;
            input.controllerLeftGo = left;
            input.controllerRightGo = right;
            input.controllerLeftRay = leftRay;
            input.controllerRightRay = rightRay;
            // The controller image roots get a bare Image, and the four En and Zh sprites are
            // handed to InputSystem alongside them.
            input.controllerLeftImage = Root("ControllerImageLeft");
            input.controllerLeftImage.AddComponent<Image>();
            input.controllerRightImage = Root("ControllerImageRight");
            input.controllerRightImage.AddComponent<Image>();
            input.spriteControllerImageLeftEn = Make.Sprite("ControllerLeftEn");
            input.spriteControllerImageLeftZh = Make.Sprite("ControllerLeftZh");
            input.spriteControllerImageRightEn = Make.Sprite("ControllerRightEn");
            input.spriteControllerImageRightZh = Make.Sprite("ControllerRightZh");
            // Each aim helper is a root with one point child; the three ground points are plain
            // roots with no child.
            input.aimHelperLeftEntity = Root("AimHelperLeft");
            input.aimHelperLeftPoint = Make.Child("AimHelperLeftPoint", input.aimHelperLeftEntity);
            input.aimHelperRightEntity = Root("AimHelperRight");
            input.aimHelperRightPoint = Make.Child("AimHelperRightPoint", input.aimHelperRightEntity);
            input.aimHelperHeadEntity = Root("AimHelperHead");
            input.aimHelperHeadPoint = Make.Child("AimHelperHeadPoint", input.aimHelperHeadEntity);
            input.aimGroundPointHeadEntity = Root("AimGroundPointHead");
            input.aimGroundPointLeftEntity = Root("AimGroundPointLeft");
            input.aimGroundPointRightEntity = Root("AimGroundPointRight");

            // The model children made under each controller go to PVRControllerManager, separate
            // from the rays that InputSystem receives.
            var models = Root("ControllerManager").AddComponent<PVRControllerManager>();
            models.left = leftModel;
            models.right = rightModel;

            // The editor camera sits at height 1.6 and carries EditTestScript.
            var editorCamera = scene.editorCamera = Root("EditorCamera", new Vector3(0, 1.6f, 0));
            editorCamera.AddComponent<EditTestScript>();

            // Authored state: markers start hidden.
            foreach (var go in roots)
            {
                // Every other root, the session included, is activated here, so all roots switch
                // on together once the wiring is complete.
                bool hidden = go == drawPointHead || go == drawPointLeft || go == drawPointRight;
                go.SetActive(!hidden);
            }
            return scene;
        }

        /// <summary>
        /// The forward cross: four arms named ..._Line and a centre named Cross_Origin, each with a
        /// collider that Trim switches on and off (off as authored).
        /// </summary>
        private static GameObject Cross(GameObject cross, bool withColliders)
        {
            // Each arm's centre sits 0.5 from the cross centre. For example, Front_Line is 0.9
            // long in z and spans z 0.05 to 0.95, clear of the 0.2 origin box, which spans -0.1 to
            // 0.1.
            var parts = new[]
            {
                ("Front_Line", new Vector3(0, 0, 0.5f), new Vector3(0.1f, 0.1f, 0.9f)),
                ("Back_Line", new Vector3(0, 0, -0.5f), new Vector3(0.1f, 0.1f, 0.9f)),
                ("Left_Line", new Vector3(-0.5f, 0, 0), new Vector3(0.9f, 0.1f, 0.1f)),
                ("Right_Line", new Vector3(0.5f, 0, 0), new Vector3(0.9f, 0.1f, 0.1f)),
                ("Cross_Origin", Vector3.zero, new Vector3(0.2f, 0.2f, 0.2f)),
            };
            foreach (var (name, position, size) in parts)
            {
                // Sizes are used only for the collider parts; without colliders, the parts get the
                // same positions but no size.
                if (withColliders)
                {
                    Make.Box(name, cross, position, size, false);
                }
                else
                {
                    Make.Child(name, cross, position);
                }
            }
            // Returns the object passed in, so the call can wrap the Make.Child call that created
            // it.
            return cross;
        }
    }
}
