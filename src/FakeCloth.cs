/*
 * Previews cloth bones being pushed out of legs in the editor and switches itself off in play
 * mode. Turning TestCollision on snapshots every cloth bone's local position into Last. After
 * that, each edit-mode update pushes the bones along the object's horizontal forward axis, and
 * turning it off writes the snapshot back. LastTestCollision detects the frame when the toggle
 * turns on.
 */
using UnityEngine;
[ExecuteInEditMode]
public class FakeCloth : MonoBehaviour
{
    public Transform[] Legs;
    [HideInInspector]
    public Vector3[] Last;
    public Transform[] ClothBones;

    public float ColliderSize = 0.2f;

    public bool TestCollision;
    [HideInInspector]
    public bool LastTestCollision;


    void Update()
    {
        if (Application.isPlaying)
        {
            enabled = false;
        }
        if (TestCollision)
        {
            // Taking the snapshot only on that edge keeps the accumulated pushes from overwriting
            // the rest positions.
            if (LastTestCollision != TestCollision) {
                Last = new Vector3[ClothBones.Length];
                for (int f = 0; f < ClothBones.Length; f++)
                {
                    Last[f] = ClothBones[f].localPosition;
                }
            }
            LastTestCollision = TestCollision;
            UpdateCloth();
        }
        else
        {
            LastTestCollision = false;
            if (Last != null && Last.Length>0)
            {
                for (int f = 0; f < Last.Length; f++)
                {
                    ClothBones[f].localPosition = Last[f];
                }
                Last = new Vector3[0];
            }
           
        }
    }
    public void UpdateCloth()
    {
        Vector3 forward = transform.forward;

        Vector2 p;
        Vector2 start;
        Vector2 dir = new Vector2(transform.forward.x, transform.forward.z);
       
            // A bone less than ColliderSize behind a leg along dir is moved back to ColliderSize
            // behind it, by at most 0.6 per call: with ColliderSize 0.2, a dist of 0.05 shifts it
            // by -0.15, and a dist of -1 gives -1.2, clamped to -0.6.
            for (int f = 0; f < Legs.Length; f++)
            {
                start = new Vector2(Legs[f].position.x, Legs[f].position.z);
                for (int i = 0; i < ClothBones.Length; i++)
                {
                    p = new Vector2(ClothBones[i].position.x, ClothBones[i].position.z);
                    float dist = GetForwardDist(p, start, dir);
                    if (dist < ColliderSize)
                    {
                        dist = Mathf.Max(-0.6f, Mathf.Min(0, dist - ColliderSize));

                        Vector3 movep = new Vector3(dir.x, 0, dir.y) * dist;
                        ClothBones[i].position += movep;
                    }
                }


            }
    }
    private float GetForwardDist(Vector2 destination, Vector2 start, Vector2 dir)
    {
        // The result is positive when the leg at start lies ahead of the bone along dir; dir is
        // forward's unnormalized x and z, so it shrinks as the object pitches.
        return Vector2.Dot(dir, start - destination);
    }
}
