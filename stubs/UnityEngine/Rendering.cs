// Stand-in for Unity's renderer pieces, written for this project: colours, materials, renderers,
// meshes (CombineMeshes really combines vertices), cameras and GL flags; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// RGBA colour of floats 0..1; == is approximate as in Unity.
    /// </summary>
    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1, 1, 1);

        public static Color black => new Color(0, 0, 0);

        public static Color gray => new Color(0.5f, 0.5f, 0.5f);

        public static Color red => new Color(1, 0, 0);

        public static Color green => new Color(0, 1, 0);

        public static Color blue => new Color(0, 0, 1);

        public static Color yellow => new Color(1, 0.92f, 0.016f);

        public static bool operator ==(Color x, Color y)
        {
            float dr = x.r - y.r, dg = x.g - y.g, db = x.b - y.b, da = x.a - y.a;
            return dr * dr + dg * dg + db * db + da * da < 1e-10f;
        }

        public static bool operator !=(Color x, Color y) => !(x == y);

        public override bool Equals(object other) => other is Color c && r == c.r && g == c.g && b == c.b && a == c.a;

        public override int GetHashCode() => HashCode.Combine(r, g, b, a);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    /// <summary>
    /// RGBA colour of bytes; converts to and from Color.
    /// </summary>
    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);

        public static implicit operator Color32(Color c) => new Color32(Byte(c.r), Byte(c.g), Byte(c.b), Byte(c.a));

        private static byte Byte(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255);
    }

    public class Material : Object
    {
        public Color color = Color.white;

        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
        }
    }

    /// <summary>
    /// Holds materials, one by default. materials gives this renderer its own copies (made once)
    /// as Unity does.
    /// </summary>
    public class Renderer : Component
    {
        public bool enabled = true;
        [SerializeField]
        private Material[] mMaterials = { new Material() };
        private bool mOwnMaterials;

        public Material[] materials
        {
            get
            {
                if (!mOwnMaterials)
                {
                    mOwnMaterials = true;
                    mMaterials = Array.ConvertAll(mMaterials, m => null == m ? null : new Material(m));
                }
                return (Material[])mMaterials.Clone();
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];

        /// <summary>
        /// The vertices of every instance's mesh, moved by its matrix, one after another.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine)
        {
            var all = new List<Vector3>();
            foreach (CombineInstance c in combine)
            {
                if (null != c.mesh)
                {
                    all.AddRange(Array.ConvertAll(c.mesh.vertices, c.transform.MultiplyPoint3x4));
                }
            }
            vertices = all.ToArray();
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public Matrix4x4 transform;
    }

    /// <summary>
    /// mesh gives this filter its own copy of the shared mesh (or a new one) the first time.
    /// </summary>
    public class MeshFilter : Component
    {
        [SerializeField]
        private Mesh mMesh;
        private bool mOwnMesh;

        public Mesh sharedMesh
        {
            get => mMesh;
            set
            {
                mMesh = value;
                mOwnMesh = false;
            }
        }

        public Mesh mesh
        {
            get
            {
                if (!mOwnMesh)
                {
                    mMesh = new Mesh { name = mMesh?.name, vertices = (Vector3[])(mMesh?.vertices ?? new Vector3[0]).Clone() };
                    mOwnMesh = true;
                }
                return mMesh;
            }
            set
            {
                mMesh = value;
                mOwnMesh = true;
            }
        }
    }

    /// <summary>
    /// Matrices and flags only. The projection is a 60 degree perspective until set.
    /// </summary>
    public class Camera : Behaviour
    {
        public float nearClipPlane = 0.3f;
        public int cullingMask = -1;
        private Matrix4x4? mProjection;

        public Matrix4x4 projectionMatrix
        {
            get
            {
                const float far = 1000;
                float f = (float)(1 / Math.Tan(Math.PI / 6));
                return mProjection ?? new Matrix4x4
                {
                    m00 = f * Screen.height / Screen.width, m11 = f, m22 = (far + nearClipPlane) / (nearClipPlane - far),
                    m23 = 2 * far * nearClipPlane / (nearClipPlane - far), m32 = -1,
                };
            }
            set => mProjection = value;
        }

        public void ResetProjectionMatrix()
        {
            mProjection = null;
        }

        /// <summary>
        /// No world-to-camera matrix is ever set here, so there is nothing to reset.
        /// </summary>
        public void ResetWorldToCameraMatrix()
        {
        }
    }

    public static class GL
    {
        public static bool invertCulling { get; set; }
    }
}
