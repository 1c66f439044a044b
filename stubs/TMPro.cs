// Stand-in for TextMesh Pro: a text graphic whose mesh info is built from its text, a character
// a char (visible unless white space), four vertex colours each. Nothing is drawn. Not TMP's code.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : Object { }

    public enum TMP_VertexDataUpdateFlags { None = 0, Colors32 = 16, All = 255 }

    public struct TMP_CharacterInfo
    {
        public bool isVisible;
        public int materialReferenceIndex;
        public int vertexIndex;
    }

    public struct TMP_MeshInfo
    {
        public Color32[] colors32;
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[] { new TMP_MeshInfo { colors32 = new Color32[0] } };
    }

    public class TMP_Text : Graphic
    {
        private string m_strText = "";
        private bool m_bMeshDirty = true;
        public virtual string text
        {
            get { return m_strText; }
            set
            {
                if (m_strText == (value ?? "")) return;
                m_strText = value ?? "";
                m_bMeshDirty = true;
            }
        }
        public TMP_FontAsset font;
        public TMP_TextInfo textInfo { get; } = new TMP_TextInfo();

        /// <summary>Builds the mesh info from the text, in place, every vertex opaque. As TextMesh
        /// Pro's, the arrays grow to a power of two past the count and never shrink: past a shorter
        /// text the old entries stay.</summary>
        public void ForceMeshUpdate()
        {
            string str = m_strText;
            textInfo.characterCount = str.Length;
            if (textInfo.characterInfo.Length <= str.Length)
            {
                int iSize = 8;
                while (iSize <= str.Length) iSize *= 2;
                textInfo.characterInfo = new TMP_CharacterInfo[iSize];
                textInfo.meshInfo[0].colors32 = new Color32[iSize * 4];
            }
            Color32[] arrColors = textInfo.meshInfo[0].colors32;
            for (int i = 0; i < str.Length; i++)
            {
                textInfo.characterInfo[i] = new TMP_CharacterInfo { isVisible = !char.IsWhiteSpace(str[i]), vertexIndex = i * 4 };
            }
            for (int i = 0; i < str.Length * 4; i++) arrColors[i] = new Color32(255, 255, 255, 255);
            m_bMeshDirty = false;
        }

        /// <summary>The text as the mesh shows it: characters whose vertex alpha is 0 are left out.</summary>
        public string VisibleText()
        {
            if (m_bMeshDirty || textInfo.characterCount != m_strText.Length) return m_strText;
            char[] arr = new char[m_strText.Length];
            int n = 0;
            for (int i = 0; i < m_strText.Length; i++)
            {
                if (textInfo.meshInfo[0].colors32[i * 4].a > 0 || !textInfo.characterInfo[i].isVisible) arr[n++] = m_strText[i];
            }
            return new string(arr, 0, n);
        }

        public void UpdateVertexData(TMP_VertexDataUpdateFlags flags) { }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
