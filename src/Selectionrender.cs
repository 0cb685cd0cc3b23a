using UnityEngine;

/// <summary>
/// Owns the selection id buffer: one int a screen pixel, holding the id of the unit drawn at that
/// pixel. The unit shaders write it through the global "SelectRender", and Army.SelectAi binds it
/// to its selection kernel, which picks the units inside the drag box with the same screen size
/// ("Dimension"). It sits on the RTS camera; the buffer follows the screen size and is released
/// with the component.
/// </summary>
public class Selectionrender : MonoBehaviour
{
    public static ComputeBuffer IdBuff;

    void OnEnable()
    {
        Allocate();
    }

    void Update()
    {
        if (IdBuff == null || IdBuff.count != PixelCount())
        {
            Allocate();
        }
    }

    void Allocate()
    {
        Release();
        IdBuff = new ComputeBuffer(PixelCount(), sizeof(int));
        Shader.SetGlobalBuffer("SelectRender", IdBuff);
    }

    static int PixelCount()
    {
        return Mathf.Max(1, Screen.width * Screen.height);
    }

    void Release()
    {
        if (IdBuff != null)
        {
            IdBuff.Release();
            IdBuff = null;
        }
    }

    void OnDisable()
    {
        Release();
    }
}
