using UnityEngine;

public class TweenFragment : MonoBehaviour
{
    public Transform TargetPos;
    public float LerpTime;

    private Vector3 initPos;
    private float time;
    // Start is called before the first frame update
    void Start()
    {
        initPos = transform.position;
        time = 0f;
    }

    // Update is called once per frame
    void Update()
    {
        // The random factor averages one, so arrival takes roughly LerpTime seconds, and Lerp
        // clamps after that.
        time += Time.deltaTime*Random.value*2f;
        transform.position = Vector3.Lerp(initPos, TargetPos.position, time / LerpTime);
    }
}
