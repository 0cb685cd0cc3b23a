using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A liquid source for NavGrid's liquid volume. It puts itself in NavGrid.LiquidEmmitters when it
/// starts (after NavGrid's Awake has made the list, and after whoever added it has set its fields)
/// and takes itself out when disabled or destroyed. NavGrid seeds a lake once from a CreateLake
/// emitter and then drops it from the list; other emitters pour EmissionPerSecond every frame. A
/// Dynamic emitter asks NavGrid to rebuild the emitter data whenever it moves, resizes or changes
/// its settings.
/// </summary>
public class LiquidEmmitter : MonoBehaviour
{
    public bool CreateLake;
    public Color ColorClarity = new Color(0.2f, 0.35f, 0.45f, 0.3f);
    public Vector2 LakeDimmensions;
    public Transform DrainTransfer;
    public float MinimiumDrainLevel;
    public float EmissionPerSecond = 1f;
    public bool UseScale;
    public int Radius = 4;
    public bool Dynamic;

    bool started;
    Vector3 lastPosition;
    Vector3 lastScale;
    Color lastColor;
    float lastEmission;
    float lastDrainLevel;
    int lastRadius;

    void Start()
    {
        started = true;
        // A lake with no size set covers the emitter's own footprint, e.g. a water volume cube
        // scaled 40 x 4 x 60 floods 40 x 60 cells.
        if (CreateLake && LakeDimmensions == Vector2.zero)
        {
            LakeDimmensions = new Vector2(transform.lossyScale.x, transform.lossyScale.z);
        }
        Register();
    }

    void OnEnable()
    {
        if (started)
        {
            Register();
        }
    }

    void OnDisable()
    {
        Unregister();
    }

    void OnDestroy()
    {
        Unregister();
    }

    void Register()
    {
        if (NavGrid.LiquidEmmitters == null)
        {
            NavGrid.LiquidEmmitters = new List<LiquidEmmitter>();
        }
        if (!NavGrid.LiquidEmmitters.Contains(this))
        {
            NavGrid.LiquidEmmitters.Add(this);
            NavGrid.UpdateEmitters = true;
        }
        Remember();
    }

    void Unregister()
    {
        if (NavGrid.LiquidEmmitters != null && NavGrid.LiquidEmmitters.Remove(this))
        {
            NavGrid.UpdateEmitters = true;
        }
    }

    void Remember()
    {
        lastPosition = transform.position;
        lastScale = transform.localScale;
        lastColor = ColorClarity;
        lastEmission = EmissionPerSecond;
        lastDrainLevel = MinimiumDrainLevel;
        lastRadius = Radius;
    }

    void Update()
    {
        if (!Dynamic || NavGrid.LiquidEmmitters == null || !NavGrid.LiquidEmmitters.Contains(this))
        {
            return;
        }
        if (transform.position != lastPosition || transform.localScale != lastScale || ColorClarity != lastColor
            || EmissionPerSecond != lastEmission || MinimiumDrainLevel != lastDrainLevel || Radius != lastRadius)
        {
            NavGrid.UpdateEmitters = true;
            Remember();
        }
    }
}
