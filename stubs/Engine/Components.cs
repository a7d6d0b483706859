// Stand-in for the engine (UnityEngine and its UI, Video, Events, EventSystems, InputSystem,
// Assertions and SceneManagement namespaces, plus AOT): plain components and assets that keep what
// is set. Nothing is rendered. Written from the project's callers; the engine itself is not here.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 center { get; set; } = Vector3.zero;
    }

    public class Sprite : Object { }
    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        HashSet<string> m_keywords = new HashSet<string>();
        Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
        public Material(Shader shader) { this.shader = shader; }
        public Shader shader { get; set; }
        public void EnableKeyword(string keyword) => m_keywords.Add(keyword);
        public void SetColor(string property, Color value) => m_colors[property] = value;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; }
    }

    public class MeshFilter : Component
    {
        Mesh m_mesh;
        public Mesh mesh { get => m_mesh ?? (m_mesh = new Mesh()); set => m_mesh = value; }
    }

    public class Renderer : Component
    {
        public Material material { get; set; }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] m_positions = new Vector3[0];
        public int positionCount
        {
            get => m_positions.Length;
            set { var p = new Vector3[Math.Max(0, value)]; Array.Copy(m_positions, p, Math.Min(p.Length, m_positions.Length)); m_positions = p; }
        }
        /// <summary>Sets the first min(positionCount, positions.Length) points.</summary>
        public void SetPositions(Vector3[] positions) => Array.Copy(positions, m_positions, Math.Min(positions.Length, m_positions.Length));
        public void SetPosition(int index, Vector3 position) => m_positions[index] = position;
        public Vector3 GetPosition(int index) => m_positions[index];
    }

    public class Canvas : Behaviour { }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
    }

    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }
        public Sprite pressedSprite { get; set; }
        public Sprite selectedSprite { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
        public SpriteState spriteState { get; set; }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    /// <summary>A set of toggles of which one is on: a toggle turning on turns the others off.</summary>
    public class ToggleGroup : MonoBehaviour
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        bool m_isOn;
        ToggleGroup m_group;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public ToggleGroup group
        {
            get => m_group;
            set { m_group?.toggles.Remove(this); m_group = value; m_group?.toggles.Add(this); }
        }
        /// <summary>Setting a different value raises onValueChanged(value); turning on first turns the group's others off.</summary>
        public bool isOn
        {
            get => m_isOn;
            set
            {
                if (m_isOn == value) return;
                m_isOn = value;
                if (value && m_group != null) foreach (var other in m_group.toggles) if (other != this) other.isOn = false;
                onValueChanged.Invoke(value);
            }
        }
    }
}

namespace UnityEngine.Video
{
    public class VideoClip : Object { }

    public class VideoPlayer : Behaviour
    {
        public VideoClip clip { get; set; }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> m_calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => m_calls.Add(call);
        public void Invoke() { foreach (var c in m_calls.ToArray()) c(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> m_calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => m_calls.Add(call);
        public void Invoke(T0 arg0) { foreach (var c in m_calls.ToArray()) c(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    // The project imports this namespace but calls nothing in it.
    public interface IEventSystemHandler { }
}

namespace UnityEngine.SceneManagement
{
    // The project imports this namespace but calls nothing in it.
    public static class SceneManager { }
}

namespace UnityEngine.Assertions
{
    // The project imports this namespace but calls nothing in it.
    public static class Assert { }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        readonly string m_key;
        internal ButtonControl(string key) { m_key = key; }
        /// <summary>True during the frame after Engine.PressKey(key).</summary>
        public bool wasPressedThisFrame => Engine.KeyPressedThisFrame(m_key);
    }

    public class KeyControl : ButtonControl
    {
        internal KeyControl(string key) : base(key) { }
    }
}

namespace UnityEngine.InputSystem
{
    using UnityEngine.InputSystem.Controls;

    /// <summary>Its keys read the state Engine.PressKey sets; a test sets current to null for a machine with no keyboard (Engine.Reset attaches one again).</summary>
    public class Keyboard
    {
        public static Keyboard current { get; set; } = new Keyboard();
        public KeyControl enterKey { get; } = new KeyControl("enter");
        public KeyControl escapeKey { get; } = new KeyControl("escape");
    }
}

namespace AOT
{
    /// <summary>Marks a static method handed to native code as a callback.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }
}
