/*
 * Fades a renderer in from a partly transparent state and then restores it. SetTransparent must
 * run first: it saves the originals, swaps every material to a transparent shader and sets alpha
 * to 0.3. Update then raises alpha each frame and, at 1, restores the saved shaders and colours
 * and removes this component.
 */
using UnityEngine;
using System.Collections.Generic;

public class AutoTransparency : MonoBehaviour
{
    private Material[] goMaterials;
    private List<Shader> originalShaders = new List<Shader>();
    private List<Color> originalColors = new List<Color>();
    private float transparency = 0.3f;
    private float targetTransparency = 0.3f;
    private float fallOff = 0.1f;

    public void SetTransparent()
    {
        goMaterials = GetComponent<Renderer>().materials;
        transparency = targetTransparency;
        // Originals are saved only on the first call, so a repeat call restarts the fade at 0.3
        // without saving the transparent shader as an original.
        if (originalShaders.Count == 0)
        {
            foreach (Material material in goMaterials)
            {
                originalShaders.Add(material.shader);
                originalColors.Add(material.color);
                material.shader = Shader.Find("Transparent/Diffuse");
            }
            GetComponent<Renderer>().materials = goMaterials;

        }
    }

    void Update()
    {
        if (transparency < 1)
        {
            foreach (Material material in goMaterials)
            {
                Color newColor = material.color;
                newColor.a = transparency;
                material.color = newColor;
            }
            GetComponent<Renderer>().materials = goMaterials;
        }
        else
        {
            int i = 0;
            foreach (Material material in goMaterials)
            {
                material.shader = originalShaders[i];
                material.color = originalColors[i];
                ++i;
            }
            GetComponent<Renderer>().materials = goMaterials;
            Destroy(this);
        }
        // Alpha gains 0.7 per fallOff seconds, so with fallOff 0.1 it goes from 0.3 to 1 in about
        // 0.1 s.
        transparency += (1 - targetTransparency) * Time.deltaTime / fallOff;
    }
}
