// Stand-in for the Unity engine: TextAsset, a text or binary file under Resources.
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] content;

        public TextAsset() : this(new byte[0]) { }

        public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text)) { }

        internal TextAsset(byte[] content) { this.content = content; }

        public string text { get { return new UTF8Encoding(false).GetString(content).TrimStart('\uFEFF'); } }

        public byte[] bytes { get { return content; } }
    }
}
