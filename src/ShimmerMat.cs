using UnityEngine;

public class ShimmerMat : MonoBehaviour
{
    public float ShimmerSpeed=0.2f;
    Material mt;
    bool Found;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // The first frame only caches the material, so the shimmer starts on the next frame.
        if(mt==null)
        {
            // This is the shared material, so every renderer using it shimmers, and the value
            // builds up across plays.
            mt = gameObject.GetComponent<Renderer>().sharedMaterial;
        }
        else
        {
            float curshim = mt.GetFloat("shimmer");
            mt.SetFloat("shimmer", curshim + ShimmerSpeed * Time.deltaTime);
        }
    }
}
