/*
 * Bakes the gradient into a 256x16 texture, one colour per column, and assigns it to the flames'
 * spectrum_map each time GenNewTex is set, then clears the flag.
 */
using UnityEngine;

public class GradientToTexture : MonoBehaviour
{
    public Gradient gradient;
    public draw_flames flames;
    public bool GenNewTex;

    void Update()
    {
        if (GenNewTex)
        {
            GenerateGradientTexture();
        }
    }

    void GenerateGradientTexture()
    {
        int width = 256;
        int height = 16;
        Texture2D texture = new Texture2D(Mathf.CeilToInt(width), Mathf.CeilToInt(height));

        // Columns sample 0 to 255/256, so the gradient end at 1.0 is never read.
        float increment = 1.0f / width;
        for (int i = 0; i < width; i++)
        {
            Color color = gradient.Evaluate(i * increment);

            for (int j = 0; j < height; j++)
            {
                texture.SetPixel(Mathf.CeilToInt(i), Mathf.CeilToInt(j), color);
            }
        }

        texture.Apply();

        flames.spectrum_map = texture;
        GenNewTex = false;
    }
}
