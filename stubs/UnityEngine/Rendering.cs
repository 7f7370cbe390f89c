// Stand-in for Unity's rendering (UnityEngine: Renderer, MeshRenderer, TrailRenderer, Material, Shader, ParticleSystem,
// Camera, GeometryUtility, Screen, Terrain, TerrainData, Canvas, Sprite). Nothing is drawn; sizes, colours and
// projections are computed as Unity would.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        /// <summary>
        /// Any name gives a shader, made on first ask and reused after, so this stub never returns
        /// null, unlike Unity, which returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            if (!shaders.TryGetValue(name, out Shader shader))
            {
                shader = shaders[name] = new Shader { name = name };
            }
            return shader;
        }
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Shader shader;

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            color = source.color;
            shader = source.shader;
            name = source.name;
        }
    }

    public class Renderer : Component
    {
        internal Vector3 size = Vector3.one;
        private Material[] materialList = { new Material(Shader.Find("Standard")) };
        public bool enabled { get; set; } = true;

        // The renderer's own materials.
        public Material[] materials
        {
            // Gives a copy of the array that holds the same Material objects, so editing one
            // changes it wherever else it is used, unlike Unity, which hands back instanced copies
            // for this renderer alone.
            get => (Material[])materialList.Clone();
            set => materialList = (Material[])value.Clone();
        }

        public Material material
        {
            // Gives the stored material itself, with no per-renderer copy made on first read as
            // Unity makes.
            get => materialList[0];
            set => materialList[0] = value;
        }

        /// <summary>
        /// The box is centred on the transform and sized by lossyScale times size, with rotation
        /// ignored, unlike Unity, which bounds the rotated mesh.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.Scale(transform.lossyScale, size));

        internal void OwnMaterials()
        {
            materialList = materialList.Select(m => new Material(m)).ToArray();
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class TrailRenderer : Renderer
    {
        public float startWidth;
        public bool emitting;
    }

    public class ParticleSystem : Component
    {
        private Color startColor = Color.white;
        private float duration = 1f;
        internal bool isPlaying;

        public struct MainModule
        {
            internal ParticleSystem system;

            public Color startColor
            {
                get => system.startColor;
                set => system.startColor = value;
            }

            public float duration => system.duration;
        }

        public MainModule main => new MainModule { system = this };

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// The screen is a fixed portrait size here, unlike Unity, which reports the real screen.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
    }

    // A perspective camera with Unity's default 60 degree vertical field of view.
    public class Camera : Behaviour
    {
        private const float near = 0.3f;
        private const float far = 1000f;
        public float[] layerCullDistances = new float[32];
        public bool layerCullSpherical;

        public static Camera main => Engine.cameras.FirstOrDefault(Engine.Live);

        private static float TanHalfFov => (float)Math.Tan(30.0 * Math.PI / 180.0);
        private static float Aspect => (float)Screen.width / Screen.height;

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float h = local.z * TanHalfFov;
            return new Vector3(0.5f + local.x / (h * Aspect) / 2f, 0.5f + local.y / h / 2f, local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = WorldToViewportPoint(p);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        internal Plane[] FrustumPlanes()
        {
            Vector3 f = transform.forward;
            Vector3 r = transform.right;
            Vector3 u = transform.up;
            Vector3 p = transform.position;
            float tanV = TanHalfFov;
            float tanH = tanV * Aspect;
            return new[]
            {
                new Plane(r + f * tanH, p),
                new Plane(-r + f * tanH, p),
                new Plane(u + f * tanV, p),
                new Plane(-u + f * tanV, p),
                new Plane(f, p + f * near),
                new Plane(-f, p + f * far),
            };
        }
    }

    public static class GeometryUtility
    {
        public static Plane[] CalculateFrustumPlanes(Camera camera) => camera.FrustumPlanes();

        // Outside as soon as the box's corner farthest along a plane's normal is behind that plane.
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds) => planes.All(plane =>
        {
            Vector3 n = plane.normal;
            Vector3 corner = new Vector3(n.x >= 0 ? bounds.max.x : bounds.min.x, n.y >= 0 ? bounds.max.y : bounds.min.y, n.z >= 0 ? bounds.max.z : bounds.min.z);
            return Vector3.Dot(n, corner) + plane.distance >= 0f;
        });
    }

    public class TerrainData : Object
    {
        private readonly float[,,] alphamaps;

        internal TerrainData(int resolution, int layers, Vector3 size)
        {
            alphamaps = new float[resolution, resolution, layers];
            this.size = size;
        }

        public Vector3 size { get; }
        public int alphamapWidth => alphamaps.GetLength(1);
        public int alphamapHeight => alphamaps.GetLength(0);
        public int alphamapLayers => alphamaps.GetLength(2);

        // Maps are indexed [y, x, layer]; a block past the edges is refused, as Unity refuses it.
        public float[,,] GetAlphamaps(int x, int y, int width, int height)
        {
            Check(x, y, width, height);
            float[,,] block = new float[height, width, alphamapLayers];
            Copy(block, 0, 0, alphamaps, y, x, height, width);
            return block;
        }

        public void SetAlphamaps(int x, int y, float[,,] map)
        {
            Check(x, y, map.GetLength(1), map.GetLength(0));
            Copy(alphamaps, y, x, map, 0, 0, map.GetLength(0), map.GetLength(1));
        }

        private void Copy(float[,,] to, int toY, int toX, float[,,] from, int fromY, int fromX, int height, int width)
        {
            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    for (int l = 0; l < Math.Min(alphamapLayers, from.GetLength(2)); l++)
                    {
                        to[toY + j, toX + i, l] = from[fromY + j, fromX + i, l];
                    }
                }
            }
        }

        private void Check(int x, int y, int width, int height)
        {
            if (x < 0 || y < 0 || x + width > alphamapWidth || y + height > alphamapHeight)
            {
                throw new ArgumentException("The alphamap block asked for lies partly off the terrain.");
            }
        }
    }

    public class Terrain : Behaviour
    {
        public TerrainData terrainData;

        public Vector3 GetPosition() => transform.position;
    }

    public class Canvas : Behaviour
    {
    }

    public class Sprite : Object
    {
    }
}
