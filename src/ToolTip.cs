/*
 * Shows a tooltip box under the mouse once the pointer has rested over the element for 0.85
 * seconds. Pointer enter decides whether to show it, picks a font size for the screen height and
 * estimates the width. OnGUI runs the delay and draws the box. Pointer exit hides it and resets
 * the timer.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ToolTip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
    public string Tip;
    public string[] DropDownTips;
    public bool OnButtonDisable;
    public bool OnButtonEnable;
    bool IsOver = false;

    float overtime;

    int width = 0;
	void Start () {
        width = 10 + Tip.Length * 10;
        fcol = Color.white;

        if(DropDownTips.Length > 0)
        {
            drop = gameObject.GetComponent<Dropdown>();
        }

        if(OnButtonDisable || OnButtonEnable)
        {
            but = gameObject.GetComponent<Button>();
        }
	}

    int fnt = 14;
    int lstfnt = 0;
	void OnGUI()
    {
        if(IsOver)
        {
            ltimer += Time.deltaTime;
            if(ltimer > 0.85f)
            {
                
                lstfnt = GUI.skin.box.fontSize;
                GUI.skin.box.fontSize = fnt;

                if (drop != null) {
                    // x centres the box on the mouse, clamped to the screen; Screen.height -
                    // mpos.y + 30 puts it 30 pixels below the cursor in GUI's top-down space, and
                    // a dropdown shows the tip of its selected option.
                    GUI.Box(new Rect(Mathf.Min(Screen.width - width, Mathf.Max(0, mpos.x - width / 2)), Screen.height - mpos.y + 30, width, 40), DropDownTips[drop.value]);
                
                }else
                {
                    GUI.Box(new Rect(Mathf.Min(Screen.width - width, Mathf.Max(0, mpos.x - width / 2)), Screen.height - mpos.y + 30, width, 40), Tip);
                }

                // GUI.skin is shared by all OnGUI code, so the font size is restored right after
                // drawing.
                GUI.skin.box.fontSize = lstfnt;
            }
            else
            {
                // Before the delay passes, moving more than 5 pixels restarts it and re-anchors
                // the box; afterwards the box stays put.
                if(Vector3.Distance(mpos, Input.mousePosition) > 5)
                {
                    ltimer = 0;
                    mpos = Input.mousePosition;
                }
            }
            
        }
    }

    float ltimer = 0;
	Vector3 mpos;

    Color fcol;
    Color flast;

    Dropdown drop;
    Button but;
    public void OnPointerEnter(PointerEventData eventData)
    {
        none = false;
        if(but != null)
        {
            // OnButtonDisable shows the tip only on a non-interactable button, and OnButtonEnable
            // only on an interactable one.
            if(OnButtonDisable && but.interactable == true)
            {
                none = true;
            }
            if (OnButtonEnable && but.interactable == false)
            {
                none = true;
            }
        }

        if (none == false)
        {
            IsOver = true;
            fnt = 14;
            if (Screen.height > 1800)
            {
                fnt = 16;
            }

            if(Screen.height > 2500)
            {
                fnt = 18;
            }

            // Half the font size per character, e.g. 20 characters at size 14 gives 15 + 20 × 7 =
            // 155 pixels.
            width = 15 + Tip.Length * (fnt / 2);
            if (drop != null)
            {
                width = 15 + DropDownTips[drop.value].Length * (fnt / 2);
            }
            mpos = Input.mousePosition;
        }
    }

    bool none = false;

    public void OnPointerExit(PointerEventData eventData)
    {
        IsOver = false;
        ltimer = 0;
    }
}
