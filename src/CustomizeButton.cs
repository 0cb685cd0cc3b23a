/*
 * A key-binding entry that passes left clicks to InputManager with its input type and ID, unless
 * it is disabled for now or locked for good.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CustomizeButton : MonoBehaviour, IPointerClickHandler, IPointerDownHandler
{
    private bool locked, isEnabled;
    private InputManager.InputType type;
    private int inputID;

    private Text myText;
    private Image myImage;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (isEnabled && !locked && eventData.button == PointerEventData.InputButton.Left)
        {
            InputManager.CustomButtonPressed(this, type, inputID);
        }
    }

    public void Initialize(InputManager.InputType type, int id, bool enabled)
    {
        // The button always starts enabled; the enabled argument sets the permanent lock instead,
        // which greys the button and pins its text to <Disabled>.
        isEnabled = true;
        locked = !enabled;
        this.type = type;
        inputID = id;

        myText = GetComponentInChildren<Text>();
        myImage = GetComponent<Image>();

        if (locked)
        {
            myText.text = "<Disabled>";
            myImage.color = Color.grey;
        }
    }

    public void SetEnabled(bool enabled)
    {
        isEnabled = enabled;
    }

    public void SetText(string text)
    {
        // Locked buttons ignore new text, so the disabled label cannot be overwritten.
        if (locked)
        {
            myText.text = "<Disabled>";
        }

        else
        {
            myText.text = text;
        }

    }

    public void SetColor(Color color)
    {
        myImage.color = color;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!isEnabled)
        {
            // Blocks the click when it is pressed, so OnPointerClick is not raised for a disabled
            // button.
            eventData.eligibleForClick = false;
        }
    }
}
