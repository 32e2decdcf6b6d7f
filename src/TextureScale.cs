using UnityEngine;

/// <summary>
/// Resizes readable textures in place.
/// </summary>
public class TextureScale
{
    /// <summary>
    /// Bilinear resize: the same Texture2D object ends up newWidth x newHeight, each new pixel
    /// blended from the four old pixels around its centre.
    /// </summary>
    public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
    {
        int width = tex.width;
        int height = tex.height;
        Color[] source = tex.GetPixels();
        Color[] result = new Color[newWidth * newHeight];

        float ratioX = width / (float)newWidth;
        float ratioY = height / (float)newHeight;

        for (int y = 0; y < newHeight; y++)
        {
            float sourceY = Mathf.Clamp((y + 0.5f) * ratioY - 0.5f, 0f, height - 1);
            int y0 = (int)sourceY;
            int y1 = Mathf.Min(y0 + 1, height - 1);
            float fracY = sourceY - y0;

            for (int x = 0; x < newWidth; x++)
            {
                float sourceX = Mathf.Clamp((x + 0.5f) * ratioX - 0.5f, 0f, width - 1);
                int x0 = (int)sourceX;
                int x1 = Mathf.Min(x0 + 1, width - 1);
                float fracX = sourceX - x0;

                Color bottom = Color.Lerp(source[y0 * width + x0], source[y0 * width + x1], fracX);
                Color top = Color.Lerp(source[y1 * width + x0], source[y1 * width + x1], fracX);
                result[y * newWidth + x] = Color.Lerp(bottom, top, fracY);
            }
        }

        tex.Resize(newWidth, newHeight);
        tex.SetPixels(result);
        tex.Apply();
    }
}
