/*
 * Checks two scripts against the engine loop: rotation measured in degrees per second, and a timed
 * destroy that takes effect at the end of a frame.
 */
using UnityEngine;
using Xunit;

// The engine loop's contract as the scripts rely on it, through scripts of src.
public class LoopTests : TestBase
{
    [Fact]
    public void SimpleRotateTurnsByDegreesPerSecond()
    {
        var go = new GameObject("spinner");
        go.AddComponent<SimpleRotate>().speed = 90;
        EngineLoop.Run(60);
        Assert.InRange(go.transform.eulerAngles.y, 89.5f, 90.5f);
    }

    [Fact]
    public void DestroyTimeRemovesItsObjectAtTheEndOfTheFrame()
    {
        var go = new GameObject("debris");
        go.AddComponent<DestroyTime>().TimeToDestroy = 0.5f;
        // If 60 frames make one second, 29 frames are about 0.483 s, short of 0.5 s, and two more
        // reach about 0.517 s.
        EngineLoop.Run(29);
        Assert.True(go != null);
        EngineLoop.Run(2);
        Assert.True(go == null);
        Assert.Null(GameObject.Find("debris"));
    }
}
