// A plain stand-in for the Unity engine's renderers, materials and UI text: they hold what the scripts
// set, for the host to show, and draw nothing.
namespace UnityEngine
{
    public class Shader
    {
        public static Shader Find(string name) => new Shader();
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Material(Shader shader) { }
    }

    public class Renderer : Component
    {
        public Material material;
        public bool enabled = true;
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        private Vector3[] m_Positions = new Vector3[0];

        public bool loop;
        public float startWidth, endWidth;
        public Color startColor, endColor;

        public int positionCount
        {
            get => m_Positions.Length;
            set => m_Positions = new Vector3[value];
        }

        public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
        public Vector3 GetPosition(int index) => m_Positions[index];
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = "";
        public Color color = Color.white;
    }
}

namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessVolume : Component { }
}
