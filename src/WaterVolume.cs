/*
 * Holds a water tint colour and fog multiplier for each volume.
 */
using UnityEngine;
public class WaterVolume : MonoBehaviour
{
    [SerializeField] public Color WaterColor = new Color(0.4f, 0.5f, 0.75f, 255f/255f);
    [SerializeField] public float WaterFogMult = 1;
}
