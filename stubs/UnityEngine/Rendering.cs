// Stand-in for the Unity engine's rendering types (Camera, renderers, meshes, materials, textures,
// GUIText, ParticleSystem): they keep their state and draw nothing; the camera's projections compute for real.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum MeshTopology
    {
        Triangles = 0,
    }

    public enum RenderTextureFormat
    {
        Default = 7,
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public RenderTexture targetTexture { get; set; }

        // Unity 4 name of orthographic.
        public bool isOrthoGraphic
        {
            get { return orthographic; }
            set { orthographic = value; }
        }

        // The first enabled camera on an active object.
        public static Camera main
        {
            // Unlike Unity, which returns the first enabled camera tagged MainCamera, this looks
            // at no tag. Any enabled camera on an active object can be returned, in the order of
            // Engine.AllObjects.
            get
            {
                foreach (GameObject go in Engine.AllObjects)
                {
                    if (!go.activeInHierarchy)
                    {
                        continue;
                    }
                    foreach (Camera c in go.GetComponents<Camera>())
                    {
                        if (c.enabled)
                        {
                            return c;
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Unity's Camera has public pixelRect and aspect properties; here they are private and
        /// derived from rect and Screen.
        /// </summary>
        private Rect PixelRect
        {
            get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
        }

        private float Aspect
        {
            get
            {
                Rect p = PixelRect;
                return p.height > 0f ? p.width / p.height : 1f;
            }
        }

        // The camera looks along its transform's forward (+z), y up; screen pixels have their origin bottom left.
        public Ray ScreenPointToRay(Vector3 position)
        {
            Rect p = PixelRect;
            float nx = (position.x - p.x) / p.width * 2f - 1f;
            float ny = (position.y - p.y) / p.height * 2f - 1f;
            Quaternion rotation = transform.WorldRotation;
            Vector3 origin = transform.position;
            if (orthographic)
            {
                Vector3 offset = new Vector3(nx * orthographicSize * Aspect, ny * orthographicSize, nearClipPlane);
                return new Ray(origin + rotation * offset, rotation * Vector3.forward);
            }
            float tanHalf = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 onNearPlane = new Vector3(nx * tanHalf * Aspect, ny * tanHalf, 1f) * nearClipPlane;
            return new Ray(origin + rotation * onNearPlane, rotation * onNearPlane);
        }

        // x, y in screen pixels; z is the distance in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Rect p = PixelRect;
            Vector3 local = Quaternion.Inverse(transform.WorldRotation) * (position - transform.position);
            float nx;
            float ny;
            if (orthographic)
            {
                nx = local.x / (orthographicSize * Aspect);
                ny = local.y / orthographicSize;
            }
            else
            {
                float tanHalf = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
                float depth = local.z != 0f ? local.z : 1e-6f;
                nx = local.x / (depth * tanHalf * Aspect);
                ny = local.y / (depth * tanHalf);
            }
            return new Vector3(p.x + (nx + 1f) * 0.5f * p.width, p.y + (ny + 1f) * 0.5f * p.height, local.z);
        }
    }

    public class Renderer : Component
    {
        private Material mSharedMaterial;

        public bool enabled { get; set; } = true;

        // Missing art is a blank placeholder material.
        public Material sharedMaterial
        {
            get
            {
                // Unity gives null when a renderer has no material.
                if (mSharedMaterial == null)
                {
                    mSharedMaterial = new Material();
                }
                return mSharedMaterial;
            }
            set { mSharedMaterial = value; }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public class Mesh : Object
    {
        private int[] mIndices = new int[0];

        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color32[] colors32 { get; set; } = new Color32[0];

        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            // The topology and submesh arguments are ignored. Unity keeps indices per submesh,
            // each with its own topology; here one list is kept, and each call replaces it.
            mIndices = indices;
        }
    }

    public class Shader : Object
    {
    }

    public class Material : Object
    {
        private Dictionary<string, Vector4> mVectors = new Dictionary<string, Vector4>();
        private Dictionary<string, float> mFloats = new Dictionary<string, float>();

        public Material()
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 3000;

        /// <summary>
        /// Values are stored but cannot be read back, unlike Unity, which has GetVector and
        /// GetFloat.
        /// </summary>
        public void SetVector(string propertyName, Vector4 vector)
        {
            mVectors[propertyName] = vector;
        }

        public void SetFloat(string propertyName, float value)
        {
            mFloats[propertyName] = value;
        }
    }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class RenderTexture : Texture
    {
        public RenderTexture()
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            // Depth and format are dropped here; Unity keeps them as the texture's depth and
            // format.
            this.width = width;
            this.height = height;
        }

        public bool generateMips { get; set; } = true;

        public void Release()
        {
        }
    }

    public static class Graphics
    {
        /// <summary>
        /// Unity draws source into dest through the material's shader; here nothing is drawn and
        /// dest is left unchanged.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
        }
    }

    public class GUIText : Behaviour
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
        public int fontSize { get; set; }
    }

    public class ParticleSystem : Component
    {
        public float duration { get; set; } = 5f;
        public float startSize { get; set; } = 1f;
        public bool isPlaying { get; private set; }

        // Every particle system has a renderer, as in Unity; it is added when first asked for.
        public new Renderer renderer
        {
            get
            {
                Renderer r = GetComponent<Renderer>();
                return r != null ? r : gameObject.AddComponent<ParticleSystemRenderer>();
            }
        }

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem ps in withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new ParticleSystem[] { this })
            {
                // isPlaying never goes back to false here, since this stub has no Stop and no
                // clock. In Unity, a system that does not loop stops playing after its duration.
                ps.isPlaying = true;
            }
        }
    }
}
