// Stand-in for the Unity engine (UnityEngine): rendering, audio, animation and particles. Nothing is drawn or
// played; components keep the values they are given. Sprites and textures are blank, with a size.
using System;

namespace UnityEngine
{
    public class Texture : Object
    {
        [NonSerialized] internal int m_width, m_height;
        public int width { get { return m_width; } }
        public int height { get { return m_height; } }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) { m_width = width; m_height = height; }
    }

    public sealed class Sprite : Object
    {
        [NonSerialized] internal Texture2D m_texture;
        [NonSerialized] internal Rect m_rect;
        [NonSerialized] internal Vector2 m_pivot;
        [NonSerialized] internal float m_pixelsPerUnit;

        Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { m_texture = texture, m_rect = rect, m_pivot = pivot, m_pixelsPerUnit = pixelsPerUnit };
        }

        /// A blank 100x100 pixel sprite at 100 pixels per unit (1x1 world units).
        internal static Sprite Blank(string name)
        {
            var s = Create(new Texture2D(100, 100), new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f), 100);
            s.name = name;
            s.m_texture.name = name;
            return s;
        }

        public Bounds bounds
        {
            get
            {
                var size = new Vector3(m_rect.width / m_pixelsPerUnit, m_rect.height / m_pixelsPerUnit, 0);
                var center = new Vector3((0.5f - m_pivot.x) * size.x, (0.5f - m_pivot.y) * size.y, 0);
                return new Bounds(center, size);
            }
        }
    }

    public class Renderer : Component
    {
        bool m_enabled = true;
        int m_sortingOrder;
        public bool enabled { get { return m_enabled; } set { m_enabled = value; } }
        public int sortingOrder { get { return m_sortingOrder; } set { m_sortingOrder = value; } }
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public sealed class SpriteRenderer : Renderer
    {
        Sprite m_sprite;
        Color m_color = Color.white;
        public Sprite sprite { get { return m_sprite; } set { m_sprite = value; } }
        public Color color { get { return m_color; } set { m_color = value; } }

        /// The sprite's size times the world scale, around the object's position.
        public override Bounds bounds
        {
            get
            {
                if (m_sprite == null) return base.bounds;
                // Rotation is ignored here: only position and lossyScale are used, whereas Unity's
                // Renderer.bounds is the world-space box around the sprite after rotation as well
                // as scale.
                var b = m_sprite.bounds;
                var scale = transform.lossyScale;
                return new Bounds(transform.position + Vector3.Scale(b.center, scale),
                    new Vector3(Math.Abs(b.size.x * scale.x), Math.Abs(b.size.y * scale.y), 0));
            }
        }
    }

    public sealed class Camera : Behaviour
    {
        float m_orthographicSize = 5;
        public float orthographicSize { get { return m_orthographicSize; } set { m_orthographicSize = value; } }

        /// The first enabled camera on a live active object.
        public static Camera main
        {
            get
            {
                // Unity's Camera.main returns only an enabled camera tagged MainCamera; this stub
                // ignores tags and takes whichever enabled camera it meets first.
                foreach (var c in PlayerLoopHost.LiveObjects<Camera>())
                    if (c.enabled) return c;
                return null;
            }
        }

        /// Orthographic: the screen centre is the camera position, the screen height 2 * orthographicSize units.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float unitsPerPixel = 2 * m_orthographicSize / Screen.height;
            var cam = transform.position;
            return new Vector3(cam.x + (position.x - Screen.width / 2f) * unitsPerPixel,
                cam.y + (position.y - Screen.height / 2f) * unitsPerPixel, cam.z + position.z);
        }
    }

    public sealed class Canvas : Behaviour { }

    public sealed class CanvasGroup : Behaviour
    {
        float m_alpha = 1;
        bool m_blocksRaycasts = true;
        public float alpha { get { return m_alpha; } set { m_alpha = value; } }
        public bool blocksRaycasts { get { return m_blocksRaycasts; } set { m_blocksRaycasts = value; } }
    }

    public sealed class AudioClip : Object
    {
        AudioClip() { }
        internal static AudioClip Blank(string name) { return new AudioClip { name = name }; }
    }

    /// Plays nothing: isPlaying stays false.
    public sealed class AudioSource : Behaviour
    {
        AudioClip m_clip;
        float m_volume = 1;
        public AudioClip clip { get { return m_clip; } set { m_clip = value; } }
        public float volume { get { return m_volume; } set { m_volume = value; } }
        public bool isPlaying { get { return false; } }
        public void Play() { }
        public void PlayDelayed(float delay) { }
        public void PlayOneShot(AudioClip clip) { }
    }

    public sealed class AudioListener : Behaviour
    {
        static float s_volume = 1;
        public static float volume { get { return s_volume; } set { s_volume = value; } }
    }

    public sealed class Animator : Behaviour
    {
        /// <summary>
        /// Values passed to SetBool and SetFloat are discarded; Unity's Animator keeps them as
        /// parameters that GetBool and GetFloat read back and that drive state transitions.
        /// </summary>
        public void SetBool(string name, bool value) { }
        public void SetFloat(string name, float value) { }
    }

    public sealed class ParticleSystem : Component
    {
        bool m_enableEmission = true;
        Color m_startColor = Color.white;
        public bool enableEmission { get { return m_enableEmission; } set { m_enableEmission = value; } }
        public Color startColor { get { return m_startColor; } set { m_startColor = value; } }
    }
}
