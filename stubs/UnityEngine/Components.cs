// Stand-in for the Unity engine's renderers, physics, audio and assets (namespace UnityEngine):
// no drawing and no sound, only the state the game's scripts set and read. Not Unity's code.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>Placeholder art: a name and a size in world units.</summary>
    public class Sprite : Object
    {
        public Vector2 size;
        public Sprite(string name, float width, float height) { this.name = name; size = new Vector2(width, height); }
    }

    /// <summary>Placeholder sound: a name and a length in seconds.</summary>
    public class AudioClip : Object
    {
        public float length { get; private set; }
        public AudioClip(string name, float length) { this.name = name; this.length = length; }
    }

    public class TextAsset : Object
    {
        public string text { get; private set; }
        public TextAsset(string text) { this.text = text; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public string sortingLayerName = "Default";
        public int sortingOrder;
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public override Bounds bounds
        {
            get { return new Bounds(transform.position, sprite == null ? Vector3.zero : (Vector3)sprite.size); }
        }
    }

    /// <summary>Stands in for TextMesh and its renderer together.</summary>
    public class TextMesh : Renderer
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class GUIText : Renderer
    {
        public string text = "";
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public float aspect = 16f / 9;
        public Rect pixelRect = new Rect(0, 0, Screen.width, Screen.height);
        public static Camera main
        {
            get { return World.Objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null); }
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public void Play() { }
        public void Stop() { }
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime;
    }

    /// <summary>Every state lasts one second, so normalizedTime rises by 1 each second.</summary>
    public class Animator : Behaviour
    {
        double startTime;
        public void Play(string stateName) { startTime = World.time; }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { normalizedTime = (float)(World.time - startTime) };
        }
    }

    public class Rigidbody2D : Component
    {
        public bool isKinematic;
        public float gravityScale = 1;
        public Vector2 velocity;
        public float angularVelocity;
    }

    public class Collider2D : Component
    {
        public bool enabled = true;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
    }

    public static class Physics2D
    {
        static HashSet<(int, int)> ignored = new HashSet<(int, int)>();

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore) { ignored.Add((layer1, layer2)); ignored.Add((layer2, layer1)); }
            else { ignored.Remove((layer1, layer2)); ignored.Remove((layer2, layer1)); }
        }

        internal static bool Ignores(int layer1, int layer2) { return ignored.Contains((layer1, layer2)); }

        /// <summary>Bodies that are not kinematic fall with gravity, move and spin.</summary>
        internal static void Simulate()
        {
            foreach (var body in World.Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<Rigidbody2D>()).Where(b => !b.isKinematic))
            {
                body.velocity.y -= 9.81f * body.gravityScale * World.frameTime;
                body.transform.position += (Vector3)body.velocity * World.frameTime;
                body.transform.Rotate(Vector3.forward, body.angularVelocity * World.frameTime);
            }
        }
    }

    /// <summary>Layer numbers are handed out by name as they are first asked for.</summary>
    public static class LayerMask
    {
        static List<string> names = new List<string> { "Default" };

        public static int NameToLayer(string layerName)
        {
            if (!names.Contains(layerName)) { names.Add(layerName); }
            return names.IndexOf(layerName);
        }
    }
}
