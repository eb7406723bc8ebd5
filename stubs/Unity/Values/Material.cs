// Stand-in for UnityEngine's Material and Shader (Unity engine): named placeholders; Shader.Find returns one shared Shader per name.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> Shaders = new Dictionary<string, Shader>();

        private Shader()
        {
        }

        /// <summary>
        /// Unity returns null for a name it has no shader for; this stub makes a shader for any
        /// non-null name.
        /// </summary>
        public static Shader Find(string name)
        {
            if (name == null)
            {
                return null;
            }
            lock (Shaders)
            {
                Shader shader;
                if (!Shaders.TryGetValue(name, out shader))
                {
                    shader = new Shader();
                    shader.name = name;
                    Shaders[name] = shader;
                }
                return shader;
            }
        }
    }

    public class Material : Object
    {
        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
        }

        public Shader shader { get; set; }
    }
}
