/*
 * Adds each enabled instance to BGGISettings.PointLights and removes it on disable, in edit mode
 * too, so the settings component can pack its position, colour times intensity, range and scale
 * each frame. In play mode Start can also randomise the colour and tint the renderer.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BgPointLight : MonoBehaviour {
    
    public bool RandomColor;
    public bool AutoCreateGlowMat;
    public Color Color;
    public float Intensity=1;
    public float Range = 10;

    void Start()
    {
        if (Application.isPlaying)
        {
            if (RandomColor)
            {
                Vector4 val = new Vector4(Random.value, Random.value, Random.value, 1).normalized;
                Color = val;
            }
            if (AutoCreateGlowMat)
            {
                this.gameObject.GetComponent<Renderer>().material.color = Color;
                // After .material has been read, sharedMaterial returns that same instance, so the
                // emission change affects only this renderer.
                this.gameObject.GetComponent<Renderer>().sharedMaterial.SetColor("_EmissionColor",Color*2);
            }
        }
    }

    void OnEnable()
    {
        if (BGGISettings.PointLights == null)
        {
            BGGISettings.PointLights = new System.Collections.Generic.List<BgPointLight>();
        }
        BGGISettings.PointLights.Add(this);
    }


    void OnDisable()
    {
        if (BGGISettings.PointLights == null)
        {
            BGGISettings.PointLights = new System.Collections.Generic.List<BgPointLight>();
        }
        BGGISettings.PointLights.Remove(this);
    }

}
