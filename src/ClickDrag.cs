/*
 * Lets a UI element be moved by dragging with the left mouse button and rotated by dragging with
 * the right one.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ClickDrag : MonoBehaviour
{
    public void DragOff()
    {

    }
    float lastrot;
    Vector3 lastmouse;

	void Start()
	{
        lastrot = transform.eulerAngles.z;
	}
    /// <summary>
    /// Must be called when a rotation drag begins, since rotation is measured from the angle and
    /// mouse position stored here.
    /// </summary>
    public void SaveRot()
    {
        lastrot = transform.eulerAngles.z;
        lastmouse = Input.mousePosition;
    }
	public void OnMouseDrag()
    {
        if (Input.GetKey(KeyCode.Mouse0))
        {
            Vector2 rect = Vector2.zero;
            RectTransform comp = this.gameObject.GetComponent<RectTransform>();
            RectTransformUtility.ScreenPointToLocalPointInRectangle(comp, Input.mousePosition, null, out rect);
            comp.position = comp.TransformPoint(rect);
        }
        if (Input.GetKey(KeyCode.Mouse1))
        {
            Vector3 dir = transform.eulerAngles;
            // Turns 0.5 degrees per pixel of vertical mouse travel, e.g. moving up 40 pixels turns
            // 20 degrees clockwise from the saved angle.
            dir.z = lastrot - (Input.mousePosition.y - lastmouse.y) * 0.5f;
            transform.eulerAngles = dir;
        }
    }
}
