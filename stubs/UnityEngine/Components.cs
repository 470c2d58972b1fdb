// Stands in for Unity's physics, camera, animation, rendering, input and application members that the game calls.
namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, where Collider is abstract and size belongs to BoxCollider, this stub's
    /// Collider is itself a box centred on the transform position. Its overlap and raycast tests
    /// ignore rotation and scale.
    /// </summary>
    public class Collider : Behaviour
    {
        public bool isTrigger;
        public Vector3 size = Vector3.one;

        internal bool Overlaps(Collider other)
        {
            Vector3 d = transform.position - other.transform.position, reach = (size + other.size) / 2;
            return Mathf.Abs(d.x) < reach.x && Mathf.Abs(d.y) < reach.y && Mathf.Abs(d.z) < reach.z;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public bool isKinematic;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public void MovePosition(Vector3 target) => position = target;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new() { value = value };
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) => Raycast(origin, direction, out _, maxDistance);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance = float.PositiveInfinity, int layerMask = -1)
        {
            hit = new RaycastHit { distance = maxDistance };
            bool found = false;
            direction = direction.normalized;
            foreach (var c in Engine.Live<Collider>().Where(c => (layerMask & 1 << c.gameObject.layer) != 0))
            {
                Vector3 low = c.transform.position - c.size / 2, high = c.transform.position + c.size / 2;
                float enter = 0, exit = float.PositiveInfinity;
                bool inside = true;
                for (int i = 0; i < 3; i++)
                {
                    inside &= low[i] < origin[i] && origin[i] < high[i];
                    float a = (low[i] - origin[i]) / direction[i], b = (high[i] - origin[i]) / direction[i];
                    if (float.IsNaN(a) || float.IsNaN(b)) continue;
                    enter = MathF.Max(enter, MathF.Min(a, b));
                    exit = MathF.Min(exit, MathF.Max(a, b));
                }
                if (!inside && enter <= exit && enter <= hit.distance)
                {
                    found = true;
                    hit.distance = enter;
                    hit.point = origin + direction * enter;
                }
            }
            return found;
        }
    }

    public class Camera : Behaviour
    {
        public DepthTextureMode depthTextureMode;

        public static Camera main =>
            Engine.objects.Where(o => o.tag == "MainCamera" && o.activeInHierarchy).Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null);

        public Vector3 WorldToScreenPoint(Vector3 point)
        {
            var v = Quaternion.Inverse(transform.rotation) * (point - transform.position);
            float focal = Screen.height / 2f / MathF.Tan(30 * Mathf.Deg2Rad);
            return new Vector3(Screen.width / 2f + v.x * focal / v.z, Screen.height / 2f + v.y * focal / v.z, v.z);
        }
    }

    [Flags]
    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }

    public class Animator : Behaviour
    {
        public float speed = 1;
        Dictionary<string, object> parameters = new();
        public string trigger;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public float GetFloat(string name) => parameters.TryGetValue(name, out var v) ? (float)v : 0;
        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetTrigger(string name) => parameters[trigger = name] = true;
    }

    public class ParticleSystem : Component
    {
        float rate;
        public EmissionModule emission => new() { system = this };

        public struct EmissionModule
        {
            internal ParticleSystem system;
            public float rateOverTime { get => system.rate; set => system.rate = value; }
        }
    }

    public class Renderer : Behaviour { }
    public class MeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer { }
    public class TrailRenderer : Renderer { }
    public class Light : Behaviour { }
    public class AudioSource : Behaviour { }

    public enum KeyCode { W, A, S, D, E, R, Escape }

    public static class Input
    {
        public static HashSet<KeyCode> keys = new(), last = new();
        public static float mouseX;
        public static bool GetKey(KeyCode key) => keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key) && !last.Contains(key);

        /// <summary>
        /// Unlike Unity's smoothed keyboard axes, this returns -1, 0 or 1 at once. Any axis name
        /// other than "Mouse X" or "Vertical" reads as the A/D axis instead of throwing.
        /// </summary>
        public static float GetAxis(string axis) =>
            axis == "Mouse X" ? mouseX : axis == "Vertical" ? Axis(KeyCode.W, KeyCode.S) : Axis(KeyCode.D, KeyCode.A);

        static float Axis(KeyCode plus, KeyCode minus) => (GetKey(plus) ? 1 : 0) - (GetKey(minus) ? 1 : 0);
    }

    public static class Time
    {
        public static float time, deltaTime = 1 / 60f;
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public static class Screen
    {
        public static int width = 1920, height = 1080;
    }

    public static class Application
    {
        public static bool quitRequested;
        /// <summary>
        /// Quit only sets quitRequested here; unlike Unity, nothing is shut down.
        /// </summary>
        public static void Quit() => quitRequested = true;
    }
}
