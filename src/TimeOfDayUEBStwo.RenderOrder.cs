/*
 * Adds a public integer render order, default 0, to this edit-mode component.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public partial class TimeOfDayUEBStwo : MonoBehaviour
{
    public int TodRenderOrder = 0;
}
