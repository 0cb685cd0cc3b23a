/*
 * Builds direction tables by turning this object's own transform around Y and sampling
 * transform.forward, then copies them to static arrays so the static methods can turn a movement
 * vector into one byte and back. Awake must run before either static method is called, and it
 * leaves the transform at its last sampled angle. The input table stores Precision directions per
 * speed level, level after level.
 */
using UnityEngine;

public class DirectionCalc : MonoBehaviour
{
    public Vector3[] ByteDirections;
    public int precision = 32;
    public static int Precision = 32;
    public static Vector3[] byteDirections;

    public Vector3[] DirectionInputs;
    public static Vector3[] directionInputs;

    public float[] SpeedLevels;
    public static float[] speedLevels;

    void Awake()
    {
        transform.eulerAngles = Vector3.zero;
        Precision = precision;

        DirectionInputs = new Vector3[Precision * 4];
        Vector3 startingeuler = transform.eulerAngles;
        // With Precision 32 each step is 11.25 degrees.
        float StepAmount = 360f / Precision;
        startingeuler.y = 0;
        int counter = 0;
        for (int i = 0; i < Precision; i++)
        {
            transform.eulerAngles = startingeuler;
            DirectionInputs[i] = transform.forward * SpeedLevels[0];
            startingeuler.y += StepAmount;
            counter = i;
        }
        // Each extra level rescales the first Precision directions, so level i fills indices
        // i*Precision to i*Precision+Precision-1; with 32, level 2 starts at 64.
        for (int i = 1; i < SpeedLevels.Length; i++)
        {
            for (int j = 0; j < Precision; j++)
            {
                counter++;
                DirectionInputs[counter] = DirectionInputs[j].normalized * SpeedLevels[i];
            }   // now we have a list of the cardinal directions 
        }   // for x speeds. 

        //generate list of directions from bytes
        transform.eulerAngles = Vector3.zero;
        // byte.MaxValue is 255, so 255 headings about 1.41 degrees apart; startingeuler.y carries
        // on from 360, which gives the same headings as starting at 0.
        ByteDirections = new Vector3[byte.MaxValue];
        StepAmount = 360f / byte.MaxValue;            
        for (int i = 0; i < byte.MaxValue; i++)
        {
            transform.eulerAngles = startingeuler;
            ByteDirections[i] = transform.forward;
            startingeuler.y += StepAmount;
        }
        byteDirections = ByteDirections;
        directionInputs = DirectionInputs;
        speedLevels = SpeedLevels;
    }

    public static Vector3 GetInputDirection(int index)
    {
        return directionInputs[index - 1];
    }

    static float closest;
    static int sp, found;
    static float Speed, dst;
    public static byte CalculateInputDirection(Vector3 movedir)
    {
        Speed = movedir.magnitude;
        found = 0;
        // find closest direction angle
        movedir = movedir.normalized;
        closest = 99;
        // Only the first level's entries are compared; with a positive first speed level the
        // smallest distance is also the smallest angle.
        for (int i = 0; i < Precision; i++)
        {
            dst = Vector3.Distance(movedir, directionInputs[i]);
            if (dst < closest)
            {
                found = i;          // we want the precision closest
                closest = dst;
            }
        }
        closest = 9999;
        for (int i = 0; i < speedLevels.Length; i++)
        {
            if (Mathf.Abs(Speed - speedLevels[i]) < closest)
            {
                sp = i;
                closest = Mathf.Abs(Speed - speedLevels[i]);
            }
        }
        // Precision 32, direction 5 and speed level 2 give 5 + 64 + 1 = 70, and
        // GetInputDirection(70) reads entry 69; the added one keeps direction 0 at level 0 from
        // encoding as 0.
        found += (sp * Precision) + 1;
        return (byte)found;
    }
}
