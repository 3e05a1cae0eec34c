// Stand-in for the Unity engine's input, camera, physics (ray casts against box colliders),
// audio, texture, material/renderer/mesh and particle components (UnityEngine), written from
// the game's calls and the host contract. Input is set by the host; sound is silent (a source
// plays for its clip's length of game time); textures are blank placeholders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Imitates engine classes for a host that drives them. Key presses set by the host last one
    /// frame and are released by EndFrame. Cameras take their pixel size from the screen through
    /// SetPixelSize. Ray casts walk the objects from EngineHost and test their box colliders. Audio
    /// sources and particle systems keep only a play state timed by game time, and Texture2D keeps
    /// only a size read from the image header.
    /// </summary>
    public enum KeyCode
    {
        Return = 13,
        Escape = 27,
        V = 118,
        KeypadEnter = 271,
        RightControl = 305, LeftControl = 306, RightCommand = 309, LeftCommand = 310,
        Menu = 319,
    }

    // Set by the host: mouse position and buttons, keys. Down/up flags last one frame.
    public static class Input
    {
        static readonly bool[] mouseHeld = new bool[3];
        static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> keysToRelease = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta { get; set; }

        public static bool GetMouseButton(int button) => button >= 0 && button < 3 && mouseHeld[button];
        public static bool GetKey(KeyCode key) => keysHeld.Contains(key);
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        public static bool GetKeyUp(KeyCode key) => keysUp.Contains(key);

        // Host side.
        public static void SetMousePosition(Vector3 p) { mousePosition = p; }

        public static void SetMouseButton(int b, bool held)
        {
            mouseHeld[b] = held;
        }

        // Down (and held) this frame, up the next frame.
        public static void PressKey(KeyCode k)
        {
            keysDown.Add(k);
            keysHeld.Add(k);
            keysToRelease.Add(k);
        }

        internal static void EndFrame()
        {
            keysDown.Clear();
            keysUp.Clear();
            foreach (KeyCode k in keysToRelease)
            {
                keysHeld.Remove(k);
                keysUp.Add(k);
            }
            keysToRelease.Clear();
            mouseScrollDelta = Vector2.zero;
        }

        internal static void ResetAll()
        {
            Array.Clear(mouseHeld, 0, 3);
            keysHeld.Clear();
            keysDown.Clear();
            keysUp.Clear();
            keysToRelease.Clear();
            mousePosition = Vector3.zero;
            mouseScrollDelta = Vector2.zero;
        }
    }

    // Orthographic camera; its pixel size is the screen's (set by the host).
    public class Camera : Behaviour
    {
        int pixelW = Screen.width;
        int pixelH = Screen.height;

        public float orthographicSize = 5f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);

        public int pixelWidth => pixelW;
        public int pixelHeight => pixelH;
        public Rect pixelRect => new Rect(rect.x * pixelW, rect.y * pixelH, rect.width * pixelW, rect.height * pixelH);
        public float aspect => pixelH > 0 ? (float)pixelW / pixelH : 1f;

        internal static void SetPixelSize(int w, int h)
        {
            foreach (Camera c in AllCameraComponents())
            {
                c.pixelW = w;
                c.pixelH = h;
            }
        }

        static IEnumerable<Camera> AllCameraComponents()
        {
            foreach (GameObject go in EngineHost.AllObjects())
                foreach (Camera c in go.GetComponents<Camera>())
                    yield return c;
        }

        public static Camera main
        {
            get
            {
                foreach (Camera c in AllCameraComponents())
                    if (c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera")
                        return c;
                return null;
            }
        }

        /// <summary>
        /// This is always an orthographic projection. Unity's Camera is perspective unless its
        /// orthographic flag is set, and this stub has no such flag or field of view.
        /// </summary>
        public Matrix4x4 projectionMatrix
        {
            get
            {
                float h = orthographicSize, w = orthographicSize * aspect;
                return Matrix4x4.Ortho(-w, w, -h, h, nearClipPlane, farClipPlane);
            }
        }

        // Camera space looks down -z (scale of the camera's transform is not used).
        public Matrix4x4 cameraToWorldMatrix => Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one) * Matrix4x4.Scale(new Vector3(1f, 1f, -1f));
        public Matrix4x4 worldToCameraMatrix => cameraToWorldMatrix.inverse;

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            Rect pr = pixelRect;
            return new Vector3(pr.x + v.x * pr.width, pr.y + v.y * pr.height, v.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 cam = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector3 ndc = projectionMatrix.MultiplyPoint(cam);
            return new Vector3((ndc.x + 1f) * 0.5f, (ndc.y + 1f) * 0.5f, -cam.z);
        }

        // z of the screen point is the distance in front of the camera.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Rect pr = pixelRect;
            return ViewportToWorldPoint(new Vector3((position.x - pr.x) / pr.width, (position.y - pr.y) / pr.height, position.z));
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector3 ndc = new Vector3(position.x * 2f - 1f, position.y * 2f - 1f, 0f);
            Vector3 cam = projectionMatrix.inverse.MultiplyPoint(ndc);
            cam.z = -position.z;
            return cameraToWorldMatrix.MultiplyPoint3x4(cam);
        }
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        internal float m_Distance;

        public Collider collider => m_Collider;
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
        public float distance { get { return m_Distance; } set { m_Distance = value; } }
    }

    // Colliders are plain components with their own enabled flag, as in the engine.
    public class Collider : Component
    {
        public bool enabled = true;

        // World-space axis-aligned box.
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        // The box's eight corners through the transform, enclosed in an axis-aligned box.
        public override Bounds bounds
        {
            get
            {
                return new Bounds(center, size).Transformed(transform.localToWorldMatrix);
            }
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
                return new Bounds(transform.TransformPoint(center), new Vector3(r, r, r) * 2f);
            }
        }
    }

    // Ray casts against the world boxes of active, enabled BoxColliders.
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
            => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = hits.Length > 0 ? hits[0] : default(RaycastHit);
            return hits.Length > 0;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
            => RaycastAll(new Ray(origin, direction), maxDistance, layerMask);

        // Sorted nearest first.
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (GameObject go in EngineHost.AllObjects())
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0)
                    continue;
                // Only BoxColliders are tested, so a SphereCollider is never hit here, whereas
                // Unity's ray casts hit every enabled collider type.
                foreach (BoxCollider c in go.GetComponents<BoxCollider>())
                {
                    if (c.enabled && CastOne(c, ray, maxDistance, out RaycastHit hit))
                        hits.Add(hit);
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        // As in the engine, a ray that starts inside a box does not hit it.
        internal static bool CastOne(Collider c, Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            Bounds b = c.bounds;
            Vector3 o = ray.origin, lo = b.min, hi = b.max;
            if (o.x > lo.x && o.x < hi.x && o.y > lo.y && o.y < hi.y && o.z > lo.z && o.z < hi.z)
                return false;
            if (!b.IntersectRay(ray, out float distance) || distance > maxDistance)
                return false;
            hit.m_Collider = c;
            hit.m_Distance = distance;
            return true;
        }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        // Placeholder clip of the given length in seconds (for the host).
        public static AudioClip Create(string name, float seconds)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.length = seconds;
            return clip;
        }
    }

    // Silent source: plays for its clip's length of game time (forever when looping).
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public float spatialBlend;

        bool playing;
        float startTime;

        float Elapsed => Time.time - startTime;

        public bool isPlaying
        {
            get
            {
                if (!playing) return false;
                if (loop) return true;
                float len = clip != null ? clip.length : 0f;
                return Elapsed < len;
            }
        }

        /// <summary>
        /// No sound is produced, and volume and spatialBlend are never read, whereas Unity plays
        /// the clip through its audio system at that volume and blend.
        /// </summary>
        public void Play() { PlayDelayed(0f); }

        public void PlayDelayed(float delay)
        {
            playing = true;
            startTime = Time.time + delay;
        }
    }

    public enum TextAnchor { UpperLeft, UpperRight = 2, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerRight = 8 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    // Blank placeholder: holds only its size (read from a PNG or JPEG header by LoadImage).
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public bool LoadImage(byte[] data) => LoadImage(data, false);

        /// <summary>
        /// Pixels are not decoded and markNonReadable is ignored, so only width and height change,
        /// whereas Unity replaces the texture's contents with the decoded image.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (!ReadImageSize(data, out int w, out int h))
                return false;
            width = w;
            height = h;
            return true;
        }

        internal static bool ReadImageSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null) return false;
            // PNG: signature, then the IHDR chunk with big-endian width and height.
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
                return w > 0 && h > 0;
            }
            // JPEG: walk the segments to a start-of-frame marker.
            if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < d.Length)
                {
                    if (d[i] != 0xFF) { i++; continue; }
                    byte marker = d[i + 1];
                    if (marker == 0xFF) { i++; continue; }
                    if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { i += 2; continue; }
                    int len = (d[i + 2] << 8) | d[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        h = (d[i + 5] << 8) | d[i + 6];
                        w = (d[i + 7] << 8) | d[i + 8];
                        return w > 0 && h > 0;
                    }
                    i += 2 + len;
                }
            }
            return false;
        }
    }

    public class Shader : Object
    {
    }

    public class Material : Object
    {
        public Texture mainTexture;

        /// <summary>
        /// The shader argument is dropped and the material holds no shader, unlike Unity, which
        /// assigns it as the material's shader.
        /// </summary>
        public Material(Shader shader) { }
    }

    public class Mesh : Object
    {
        public Bounds bounds { get; set; }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Component
    {
        // World-space box of the MeshFilter's mesh on the same object (empty at the position without one).
        public Bounds bounds
        {
            get
            {
                MeshFilter mf = GetComponent<MeshFilter>();
                if (mf == null || mf.sharedMesh == null)
                    return new Bounds(transform.position, Vector3.zero);
                return mf.sharedMesh.bounds.Transformed(transform.localToWorldMatrix);
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    // No particles are drawn: the system only keeps its play state (it plays for `duration`
    // seconds of game time unless it loops).
    public class ParticleSystem : Component
    {
        public float duration = 1f;
        public bool loop;

        bool playing;
        float startTime;

        public bool isPlaying => playing && (loop || Time.time - startTime < duration);

        public void Play(bool withChildren)
        {
            if (!isPlaying)
            {
                playing = true;
                startTime = Time.time;
            }
            if (withChildren) foreach (ParticleSystem ps in ChildSystems()) ps.Play(false);
        }

        public void Stop(bool withChildren)
        {
            playing = false;
            if (withChildren) foreach (ParticleSystem ps in ChildSystems()) ps.Stop(false);
        }

        /// <summary>
        /// The body is empty, so nothing is removed and the play state stays as it was, whereas
        /// Unity removes the system's current particles and, when withChildren is set, those of its
        /// child systems.
        /// </summary>
        public void Clear(bool withChildren = true) { }

        IEnumerable<ParticleSystem> ChildSystems()
        {
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
                if (ps != this) yield return ps;
        }
    }
}
