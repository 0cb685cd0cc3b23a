using System;
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class TimeOfDayUEBStwo : MonoBehaviour
{
    public int TodRenderOrder = 0;
    public static bool Present = false;
    [Range(0, 24)]
    public float CurrentTime;
    public int SetAllWeather = 0;
    public bool FreezeTime;
    public static GameObject tod;
    /// <summary>
    /// Registers itself as the scene's time-of-day object and marks lighting for initialization
    /// again.
    /// </summary>
    private void Awake() {
        UEBSTwoLighting.Awaked = false;
        tod = this.gameObject;
        Present = true;
    }
    private void OnDestroy() {
        UEBSTwoLighting.Awaked = false;
        Present = false;
        tod = null;
    }
}
