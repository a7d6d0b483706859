using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Builds scene objects in code, as the engine's scene file would hold them. Top-level objects
    /// start inactive so that every reference is wired before any Awake runs; the scene activates
    /// them at the end.
    /// </summary>
    public static class Make
    {
        public const string HoverTag = "HoverControl";

        public static GameObject Root(string name, Vector3 position = default(Vector3))
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.transform.localPosition = position;
            return go;
        }

        public static GameObject Child(string name, GameObject parent, Vector3 localPosition = default(Vector3), bool active = true)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = localPosition;
            go.SetActive(active);
            return go;
        }

        public static GameObject Box(string name, GameObject parent, Vector3 localPosition, Vector3 size, bool colliderEnabled = true)
        {
            var go = Child(name, parent, localPosition);
            var box = go.AddComponent<BoxCollider>();
            box.size = size;
            box.enabled = colliderEnabled;
            return go;
        }

        /// <summary>A world-space canvas 1.6 m by 1 m, 1.5 m in front of the canvas root, with its ray collider.</summary>
        public static GameObject Canvas(string name, GameObject canvasRoot)
        {
            var go = Rect(name, canvasRoot, new Vector3(0, 0, 1.5f), 1600, 1000);
            go.transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);
            go.AddComponent<Canvas>();
            go.AddComponent<BoxCollider>().size = new Vector3(1600, 1000, 1);
            go.SetActive(false);
            return go;
        }

        public static GameObject Rect(string name, GameObject parent, Vector3 localPosition, float width, float height, bool active = true)
        {
            var go = Child(name, parent, localPosition, active);
            go.AddComponent<RectTransform>().sizeDelta = new Vector2(width, height);
            return go;
        }

        public static GameObject Image(string name, GameObject parent, Vector3 localPosition, float width, float height, bool active = true)
        {
            var go = Rect(name, parent, localPosition, width, height, active);
            go.AddComponent<Image>().sprite = Sprite(name);
            return go;
        }

        public static Text Label(string name, GameObject parent, Vector3 localPosition, string text = "", bool active = true)
        {
            var go = Rect(name, parent, localPosition, 1200, 80, active);
            var label = go.AddComponent<Text>();
            label.text = text;
            return label;
        }

        public static TextLocalization LocalizedLabel(string name, GameObject parent, Vector3 localPosition)
        {
            return Label(name, parent, localPosition).gameObject.AddComponent<TextLocalization>();
        }

        /// <summary>
        /// A button as the screens expect it: named Button_..., tagged for hover, with normal, hover
        /// and press sprites, the ray collider that ButtonScript adds, and its click handler.
        /// </summary>
        public static GameObject Button(string name, GameObject parent, float x, float y, UnityAction onClick, bool active = true)
        {
            var go = Image("Button_" + name, parent, new Vector3(x, y, -5), 240, 80, active);
            go.tag = HoverTag;
            var button = go.AddComponent<Button>();
            button.spriteState = new SpriteState { highlightedSprite = Sprite(name + "_hover"), pressedSprite = Sprite(name + "_press") };
            button.onClick.AddListener(onClick);
            go.AddComponent<ButtonScript>();
            return go;
        }

        public static Toggle Toggle(string name, GameObject parent, float x, float y, ToggleGroup group)
        {
            var go = Image("Button_" + name, parent, new Vector3(x, y, -5), 240, 80);
            go.tag = HoverTag;
            var toggle = go.AddComponent<Toggle>();
            toggle.spriteState = new SpriteState { highlightedSprite = Sprite(name + "_hover"), pressedSprite = Sprite(name + "_press") };
            go.AddComponent<ToggleScript>();
            toggle.group = group;
            return toggle;
        }

        public static LineRenderer Line(string name)
        {
            var go = new GameObject(name);
            return go.AddComponent<LineRenderer>();
        }

        /// <summary>Art is not shipped: every sprite is a blank placeholder that carries only its name.</summary>
        public static Sprite Sprite(string name)
        {
            return new Sprite { name = name };
        }
    }
}
