using UnityEngine;
using System;
/// <summary>
/// Shows the bytes of Check each frame in the inspector, in the machine's byte order.
/// </summary>
public class bytechecker : MonoBehaviour
{
    public float Check;
    public byte[] bytes;
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        bytes = BitConverter.GetBytes(Check);
    }
}
