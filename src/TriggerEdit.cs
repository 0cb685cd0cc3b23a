/*
 * Runs in the editor too and gives each spawn object of the trigger a sphere marker. The marker is
 * placed at the saved position and rotation, parented to this object and stored back as
 * CopyTransform. The trigger's enter radius is drawn as a gizmo.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class TriggerEdit : MonoBehaviour {
    public CampaignLevel.Trigger trigger;

    public List<Transform> Spawns;

    void Start () {
        if(trigger.ResultOutcome.SpawnObjects.Length > 0)
        {
            for(int i = 0; i < trigger.ResultOutcome.SpawnObjects.Length;i++)
            {
                // A marker saved with the scene is kept, so every copy of this trigger still points
                // at it.
                Transform old = trigger.ResultOutcome.SpawnObjects[i].CopyTransform;
                // Markers parented elsewhere are replaced with a new sphere.
                if(old != null && old.parent == this.transform)
                {
                    continue;
                }

                GameObject obj = GameObject.CreatePrimitive(PrimitiveType.Sphere);

                obj.transform.position = trigger.ResultOutcome.SpawnObjects[i].Position;
                obj.transform.rotation = trigger.ResultOutcome.SpawnObjects[i].Rotation;

                trigger.ResultOutcome.SpawnObjects[i].CopyTransform = obj.transform;

                obj.transform.parent = this.transform;
            }
        }
    }

    void OnDrawGizmos()
    {
        // Nothing is drawn when the enter trigger is off or its radius is zero.
        if(trigger.OnTriggerEnter.Enable && trigger.OnTriggerEnter.AreaRadius > 0)
        {
            Gizmos.DrawSphere(trigger.TriggerPosition, trigger.OnTriggerEnter.AreaRadius);
        }
    }
}
