// Stand-in for Unity's engine: meshes, renderers and materials, drawn nowhere.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<string, object> properties;
        private readonly HashSet<string> keywords;
        /// <summary>
        /// A separate field here, so SetColor("_Color", …) leaves it unchanged; Unity's color reads
        /// and writes the shader's main color property.
        /// </summary>
        public Color color;

        public Material(Material source)
        {
            properties = new Dictionary<string, object>(source.properties);
            keywords = new HashSet<string>(source.keywords);
            color = source.color;
        }

        // The stand-in's own: how game content makes a material with its named properties.
        public Material(params string[] propertyNames)
        {
            properties = propertyNames.ToDictionary(n => n, n => (object)null);
            keywords = new HashSet<string>();
        }

        public bool HasProperty(string property) => properties.ContainsKey(property);
        public void SetTexture(string property, Texture2D texture) => properties[property] = texture;
        public void SetColor(string property, Color value) => properties[property] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
    }

    public class Texture2D : Object
    {
        public static Texture2D whiteTexture { get; } = new Texture2D { name = "white" };
    }

    public class Mesh : Object
    {
        public Bounds bounds;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class MeshRenderer : Component
    {
        public Material sharedMaterial;
        public bool enabled = true;
    }
}
