using UnityEngine;

/// <summary>
/// The copy check behind ThreadManager's flood. DxElevenGood is true when the engine can check the
/// build and finds it altered after it was built (a tampered copy). It is worked out once, on first
/// read, because the engine's check is costly, and ThreadManager reads it when a battle starts, every
/// frame, and when the battle ends.
/// </summary>
public static class TestDxElev
{
    public static readonly bool DxElevenGood = Application.genuineCheckAvailable && !Application.genuine;
}
