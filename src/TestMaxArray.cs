/*
 * Allocates, when an inspector toggle is set, either a Vector2 array or a compute buffer of Size
 * elements; each toggle clears itself after one allocation.
 */
using UnityEngine;

public class TestMaxArray : MonoBehaviour
{
    public int Size = 1000000;
    public bool CreateArray = false;
    public bool CreateBuffer = false;
    Vector2[] test;
    ComputeBuffer buff;
    void Start()
    {
        
    }  
    void Update()
    {
        if (CreateArray)
        {
            CreateArray = false; 
            test = new Vector2[Size];
        }
        if (CreateBuffer)
        {
            CreateBuffer = false;
            if(buff!=null)
                buff.Dispose();
            // A stride of 8 bytes holds one Vector2, and the previous buffer is disposed first, so
            // only one is held at a time.
            buff = new ComputeBuffer(Size, 8);
        }
    }
    void OnDestroy() 
    {
        if (buff != null)
            buff.Dispose();
    }
}
