/*
 * Makes the object twitch around its starting rotation: it eases toward a target rotation, and
 * once there it either waits at its start pose or, after a random wait, picks a fresh target
 * tilted slightly on z and eases there.
 */
using UnityEngine;

public class FeatherWiggle : MonoBehaviour
{

    float startrot;
    public float RandRot;
    float speed;

    float waitt;
    float curwait;

    /// <summary>
    /// Current target rotation in Euler angles; the starting rotation is kept beside it so each new
    /// target is measured from the start.
    /// </summary>
    Vector3 rnd;
    Vector3 strtr;

    // Use this for initialization
    void Start()
    {
        strtr = transform.eulerAngles;
        startrot = transform.eulerAngles.y;
        RandRot = transform.eulerAngles.y + Random.value;
        rnd = new Vector3(transform.eulerAngles.x + Random.value, transform.eulerAngles.y + Random.value, transform.eulerAngles.z + Random.value);
        speed = 20 + Random.value * 40;
    }

    // Update is called once per frame
    void Update()
    {

        if (Quaternion.Angle(transform.rotation, Quaternion.Euler(rnd)) > 0.1f)
        {
            // The blend factor is deltaTime times speed, capped at 1; at 60 fps with speed 40 that
            // is about 0.67, so most of the remaining angle closes each frame.
            transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(rnd), Mathf.Min(1, Time.deltaTime * speed));
        }
        else
        {

            curwait += Time.deltaTime;
            if (curwait > waitt)
            {
                curwait = 0;
                RandRot = startrot + Random.value * 3;
                speed = 10 + Random.value * 30;
                // Multiplying two random values skews the wait toward short pauses, within 0 to
                // under 2 seconds.
                waitt = Random.value * 2 * Random.value;
                rnd = new Vector3(strtr.x, strtr.y+Random.value*0, strtr.z - Random.value*1.5f);

            }
            else
            {
                rnd = strtr;
            }

        }

    }
}
