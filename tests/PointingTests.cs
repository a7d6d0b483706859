/*
 * Checks how pointing reaches the scene: a controller ray or the head with a volume key drives
 * button and toggle sprites and clicks. Held presses, presses on greyed buttons and releases away
 * from a button are ignored. Other tests cover the canvas turning after the head, the controller
 * shown or hidden by dashboard, tracking and connection state, the no-controller toast, toast
 * timing, the editor camera turned by mouse drags, and controller images that follow the registry
 * language. Each test starts from Guardian or Start and reads sprites, active flags, yaw angles
 * and MainScript values.
 */
using System.Linq;
using PVR;
using PVR.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class PointingTests : SceneTest
    {
        private const string Next = "Button_BigZoneCreateGround_Next";

        private static Sprite SpriteOf(string name) => Find(name).GetComponent<Image>().sprite;

        private static bool Active(string name) => Find(name).activeSelf;

        /// <summary>
        /// World yaw comes as 0..360, so anything above 180 is shifted down: 350 reads as -10.
        /// </summary>
        private static float Yaw(string name)
        {
            float y = Find(name).transform.eulerAngles.y;
            return y > 180 ? y - 360 : y;
        }

        [Fact]
        public void ButtonShowsHoverThenPressWhileTheTriggerIsHeld()
        {
            Guardian();
            // The normal sprite is read before aiming, so it can be checked again once the ray
            // leaves the button.
            var normal = SpriteOf(Next);
            var sprites = Find(Next).GetComponent<Button>().spriteState;
            Lines("aim right " + Next, "frames 1");
            Assert.Same(sprites.highlightedSprite, SpriteOf(Next));
            Lines("press right trigger", "frames 2");
            Assert.Same(sprites.pressedSprite, SpriteOf(Next));
            // The aim moves to the floor while the trigger is still held, and the button goes back
            // to its normal sprite.
            AimAt(new Vector3(0.2f, 0, 2));
            Lines("frames 1");
            Assert.Same(normal, SpriteOf(Next));
        }

        [Fact]
        public void ToggleHoverAndClickSetsSitGroundAndASecondClickSwitchesTheSetBack()
        {
            // 200 frames: the floor's pending moves, which would lower the ground again, are over.
            Guardian(200);
            MainScript.Instance.SwitchViewWithPush("Canvas_quick_mode");
            Lines("frames 1", "aim right Button_Quick_Sit", "frames 1");
            Assert.Same(Find("Button_Quick_Sit").GetComponent<Toggle>().spriteState.highlightedSprite, SpriteOf("Button_Quick_Sit"));
            Assert.Equal(0f, MainScript.Instance.currentGroundY, 3);
            // Clicking Sit raises the ground from 0 to 0.3, and Stand sets it back to 0.
            Trigger();
            Assert.True(Find("Button_Quick_Sit").GetComponent<Toggle>().isOn);
            Assert.Equal(0.3f, MainScript.Instance.currentGroundY, 3);
            Click("Button_Quick_Stand");
            Assert.False(Find("Button_Quick_Sit").GetComponent<Toggle>().isOn);
            Assert.Equal(0f, MainScript.Instance.currentGroundY, 3);
            Click("Button_Quick_Small");
            // Picking Middle turns Small off.
            Click("Button_Quick_Middle");
            Assert.False(Find("Button_Quick_Small").GetComponent<Toggle>().isOn);
            // The first grid child without a MeshFilter is used as a pillar; its horizontal
            // distance from the grid origin must equal the Middle size distance to three decimals.
            var pillar = Find("SafeAreaGrid").transform.Cast<Transform>().First(t => t.GetComponent<MeshFilter>() == null).localPosition;
            Assert.Equal(PvrGuardian.getDistanceFromSize(PvrGuardian.SizeType.Middle), new Vector2(pillar.x, pillar.z).magnitude, 3);
        }

        [Fact]
        public void LongPressClicksNothing()
        {
            Guardian();
            Lines("aim right " + Next, "frames 1");
            // Held for 91 frames the trigger clicks nothing, but held for 88 it clicks, so the
            // long-press limit lies between the two.
            Trigger(held: 91);
            Assert.Equal("Canvas_big_zone_create_ground", Screen);
            Trigger(held: 88);
            Assert.Equal("Canvas_big_zone_create_forward", Screen);
        }

        [Fact]
        public void GreyedButtonIsNotClicked()
        {
            // After only 10 frames Next is still locked, so the click neither changes the screen
            // nor shows the pressed sprite.
            Guardian(10);
            var normal = SpriteOf(Next);
            Click(Next);
            Assert.Equal("Canvas_big_zone_create_ground", Screen);
            Assert.Same(normal, SpriteOf(Next));
        }

        [Fact]
        public void MenusTurnAfterHeadTurnsOver45Degrees()
        {
            Guardian();
            // Turns of -12 and 40 degrees stay under 45, so the canvas keeps its yaw of 0.
            Lines("head 0 1.6 0 -12", "frames 30");
            Assert.Equal(0f, Yaw("CanvasRoot"), 1);
            Lines("head 0 1.6 0 40", "frames 30");
            Assert.Equal(0f, Yaw("CanvasRoot"), 1);
            // Past 45 the canvas turns gradually: partway after 5 frames and fully at 50 degrees
            // after 25.
            Lines("head 0 1.6 0 50", "frames 5");
            Assert.InRange(Yaw("CanvasRoot"), 1f, 49f);
            Lines("frames 20");
            Assert.Equal(50f, Yaw("CanvasRoot"), 1);
        }

        [Fact]
        public void ControllerHiddenWhileDashboardOnOrDisconnected()
        {
            Guardian();
            Assert.True(Active("ControllerRight"));
            Lines("config dashboard_on 1", "frames 1");
            Assert.False(Active("ControllerRight"));
            Lines("config dashboard_on 0", "frames 1");
            Assert.True(Active("ControllerRight"));
            Lines("hand right off", "frames 1");
            Assert.False(Active("ControllerRight"));
        }

        [Fact]
        public void ControllerModelShownOnlyWhileTrackedAndConnected()
        {
            Guardian();
            Assert.True(Active("ControllerModelRight"));
            // A pose with only w = 1 is an identity orientation at the origin; set for the right
            // controller, it hides the model until a hand line gives it a pose again.
            var pose = new pvrPosef();
            pose.Orientation.w = 1;
            PVRInterface.SetPose(pvrTrackedDeviceType.RightController, pose, 0);
            Lines("frames 1");
            Assert.False(Active("ControllerModelRight"));
            Lines("hand right 0.2 1.2 0.3 0 0", "frames 1");
            Assert.True(Active("ControllerModelRight"));
            Lines("hand right off", "frames 1");
            Assert.False(Active("ControllerModelRight"));
        }

        [Fact]
        public void HeadAimClicksWithVolumeKeyWithoutController()
        {
            Start("guardian");
            Lines("frames 1");
            MainScript.Instance.SwitchViewWithPush("Canvas_choose_mode");
            var head = Find("Head").transform;
            // LookRotation points the head's forward at the button, so the head gaze hits it with
            // no controller.
            head.localRotation = Quaternion.LookRotation(Find("Button_ChooseMode_Quick").transform.position - head.position);
            // The key's press shows the press sprite in its frame; its release clicks.
            Lines("frames 1", "hmd volup", "frames 1");
            Assert.Same(Find("Button_ChooseMode_Quick").GetComponent<Button>().spriteState.pressedSprite, SpriteOf("Button_ChooseMode_Quick"));
            Lines("frames 1", "hmd none", "frames 2");
            Assert.Equal("Canvas_quick_mode", Screen);
        }

        [Fact]
        public void NoControllerToastOnlyInTrackingModeZero()
        {
            Start("guardian");
            // Before tracking mode 1 is set, the no-controller toast shows its localised text.
            Lines("frames 2");
            Assert.True(Active("Toast"));
            Assert.Equal(LocalizationManager.Instance.GetLocalizationData("tip_no_controller"), Find("Toast").GetComponent<Text>().text);
            Lines("config slam_tracking_mode 1", "head 0 1.6 0", "hand right 0.2 1.2 0.3 0 0", "frames 2");
            MainScript.Instance.HideToast();
            // In mode 1, after the toast is hidden, disconnecting the controller does not bring it
            // back.
            Lines("hand right off", "frames 2");
            Assert.False(Active("Toast"));
        }

        [Fact]
        public void MouseDragTurnsEditorCamera()
        {
            Guardian(1);
            var camera = Find("EditorCamera").transform;
            // A 20 px drag to the right turns the yaw by -2 degrees, and a 10 px drag down pitches
            // by 1 degree, which is 0.1 degree per pixel.
            Lines("mouse 100 100 down", "frames 1", "mouse 120 100", "frames 1");
            Assert.Equal(-2f, Yaw("EditorCamera"), 3);
            Lines("mouse 120 110", "frames 1");
            Assert.Equal(1f, camera.localEulerAngles.x, 3);
            var turned = camera.rotation;
            // After the button goes up, neither a move nor a new press at another spot turns the
            // camera.
            Lines("mouse 120 110 up", "frames 1", "mouse 200 150", "frames 1", "mouse 300 150 down", "frames 1");
            Assert.Equal(turned, camera.rotation);
        }

        [Fact]
        public void ToastShowsTextThenHidesAfterItsTime()
        {
            Guardian();
            MainScript.Instance.ShowToast("hello", 1000);
            // The toast is still shown at frame 57 and is gone by frame 62.
            Lines("frames 57");
            Assert.True(Active("Toast"));
            Assert.Equal("hello", Find("Toast").GetComponent<Text>().text);
            Lines("frames 5");
            Assert.False(Active("Toast"));
        }

        [Fact]
        public void ControllerImagesFollowTheRegistryLanguageAtStartAndOnResume()
        {
            using (var language = new LanguageSetting())
            {
                // Value 0 gives the Zh images at start.
                language.Set(0);
                Guardian();
                var input = runner.guardian.input;
                Assert.Same(input.spriteControllerImageLeftZh, SpriteOf("ControllerImageLeft"));
                Assert.Same(input.spriteControllerImageRightZh, SpriteOf("ControllerImageRight"));
                language.Set(1);
                // The new value 1 is not applied on pause; the images change to En only on resume.
                Lines("pause");
                Assert.Same(input.spriteControllerImageRightZh, SpriteOf("ControllerImageRight"));
                Lines("resume");
                Assert.Same(input.spriteControllerImageLeftEn, SpriteOf("ControllerImageLeft"));
                Assert.Same(input.spriteControllerImageRightEn, SpriteOf("ControllerImageRight"));
                // Value 2 gives the Zh images again after the next pause and resume.
                language.Set(2);
                Lines("pause", "resume");
                Assert.Same(input.spriteControllerImageRightZh, SpriteOf("ControllerImageRight"));
            }
        }

        [Fact]
        public void ReleaseOffTheButtonOrWithoutPressDoesNothing()
        {
            // 200 frames: the floor's pending moves, which set Create ground back to Free, are over.
            Guardian(200);
            var floor = new Vector3(0.2f, 0, 2);
            // The trigger is pressed on Next and released over the floor, so Next is not clicked.
            Lines("aim right " + Next, "frames 1", "press right trigger", "frames 2");
            AimAt(floor);
            Lines("frames 1", "release right trigger", "frames 2");
            Assert.Equal("Canvas_big_zone_create_ground", Screen);
            // Redo locks Next again until the ground is set.
            Click("Button_BigZoneCreateGround_Redo");
            AimAt(floor);
            Lines("frames 1");
            // A release the runtime reports with no press before it (e.g. held at start-up).
            runner.guardian.input.OnButtonRelease(new PVRButtonEventData { hand = 1, btn = pvrButton.Trigger });
            Lines("frames 2");
            // The stray release did not set the ground, so Next stays locked; a full trigger press
            // and release on the floor unlocks it.
            Assert.False(Find(Next).GetComponent<Button>().interactable);
            Trigger();
            Assert.True(Find(Next).GetComponent<Button>().interactable);
        }
    }
}
