using UnityEngine;

public class LightFlash : MonoBehaviour
{
    public float FlashSpeed = 20f;
    public float FlashRange = 0.3f;

    private Light MyLight;
    private float OriInd;
    private float Target;
    // Start is called before the first frame update
    void Start()
    {
        MyLight = GetComponent<Light>();
        OriInd = MyLight.intensity;
        Target = OriInd;
    }

    // Update is called once per frame
    void Update()
    {
        // MoveTowards lands exactly on Target, so equality means arrival and a new target is
        // picked.
        if (Target == MyLight.intensity)
        {
            // FlashRange 0.3 keeps targets within 30% of the start intensity.
            Target = OriInd + Random.Range(-OriInd * FlashRange, OriInd * FlashRange);
        }
        else
        {
            MyLight.intensity = Mathf.MoveTowards(MyLight.intensity, Target, Time.deltaTime * FlashSpeed);
        }
    }
}
