// Stand-in for the Unity engine: the UI graphics (Canvas, Graphic, Image, RawImage, Text, Outline) and RectMask2D. They
// hold their state and draw nothing.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour { }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        /// <summary>
        /// A plain field, null until set; Unity's Graphic.material falls back to the default UI
        /// material.
        /// </summary>
        public Material material;

        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";
        public int fontSize = 14;

        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }

        /// <summary>A line of about 60 characters, each line fontSize * 1.2 high.</summary>
        public float preferredHeight
        {
            get
            {
                int lines = 0;
                foreach (string line in m_Text.Split('\n')) lines += 1 + line.Length / 60;
                return lines * fontSize * 1.2f;
            }
        }
    }

    /// <summary>Clips its children to its rect: a child lying wholly outside it is not drawn and takes no tap (the
    /// engine loop's scene print, find and click skip it).</summary>
    public class RectMask2D : UIBehaviour { }

    public class Shadow : UIBehaviour { }

    public class Outline : Shadow { }
}
