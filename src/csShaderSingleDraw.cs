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

    //--------------------------------------------------------
    private void Update()
    {
        if (m_myImage == null)
            m_myImage = GetComponent<RawImage>();

        print("csShaderSingleDraw::Update m_ImgTexture = " + m_myImage);
        if (m_myImage != null)
        {
            // A new 512×512 texture is made every frame and then replaced by the shader result, so
            // the shader always works on a fresh texture.
            m_myImage.texture = new Texture2D(512, 512);
            m_myImage.texture = BlurTexture(m_myImage.texture);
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
