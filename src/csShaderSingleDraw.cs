using UnityEngine;
using UnityEngine.UI;

// Usage:
// 1)  Hook this on a gameobject with a RawImage
// 2)  Set its inpector shaderto the shader you want to effect 
//      the image's values
// 3)  On Update, the image's texture is run through the shader
public class csShaderSingleDraw : MonoBehaviour
{
    [SerializeField]
    private Shader m_Shader;

    private Material m_Material;

    RawImage m_myImage;
    Texture m_texSource;

    //--------------------------------------------------------
    private void Update()
    {
        if (m_myImage == null)
            m_myImage = GetComponent<RawImage>();

        print("csShaderSingleDraw::Update m_ImgTexture = " + m_myImage);
        if (m_myImage != null)
        {
            // The image's own texture (a new 512×512 one when it has none) is kept as the source,
            // so every frame runs the shader on it once; the previous frame's result is destroyed.
            if (m_texSource == null)
                m_texSource = m_myImage.texture != null ? m_myImage.texture : new Texture2D(512, 512);
            if (m_myImage.texture != m_texSource)
                Destroy(m_myImage.texture);
            m_myImage.texture = BlurTexture(m_texSource);
        }
    }

    //--------------------------------------------------------
    public Texture BlurTexture(Texture a_SourceTex)
    {
        if (m_Material == null)
        {
            m_Material = new Material(m_Shader);
        }

        // The temporary render texture must be released after reading, and the active target
        // restored, or other rendering loses its target.
        RenderTexture tempTex = RenderTexture.GetTemporary(a_SourceTex.width, a_SourceTex.height, 0);
        Graphics.Blit(a_SourceTex, tempTex, m_Material);     // For Blits

        RenderTexture oldTarget = RenderTexture.active;
        RenderTexture.active = tempTex;
        // Returns a new Texture2D on every call; the caller owns it.
        Texture2D ret = new Texture2D(tempTex.width, tempTex.height);
        ret.ReadPixels(new Rect(0, 0, tempTex.width, tempTex.height), 0, 0);
        ret.Apply();

        RenderTexture.active = oldTarget;
        RenderTexture.ReleaseTemporary(tempTex);

        return ret;
    }
}
