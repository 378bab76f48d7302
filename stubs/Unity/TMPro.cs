// Stand-in for the Unity engine (TMPro, TextMesh Pro): text components keep their text and colour; nothing is
// laid out, so the text bounds are empty.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] string m_text = "";
        [SerializeField] bool m_isOrthographic;

        public virtual string text { get { return m_text; } set { m_text = value ?? ""; } }
        public bool isOrthographic { get { return m_isOrthographic; } set { m_isOrthographic = value; } }
        public Bounds bounds { get { return new Bounds(Vector3.zero, Vector3.zero); } }
        public void ForceMeshUpdate() { }
    }

    public sealed class TextContainer
    {
        public Vector2 pivot { get { return new Vector2(0.5f, 0.5f); } }
    }

    public class TextMeshPro : TMP_Text
    {
        [NonSerialized] readonly TextContainer m_textContainer = new TextContainer();
        public TextContainer textContainer { get { return m_textContainer; } }
    }
}
