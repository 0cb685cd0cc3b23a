/*
 * Clamps an InputField's number to MinValue and MaxValue when editing ends. Decimal fields are
 * parsed as float and all others as int, and an empty field becomes MinValue.
 */
using UnityEngine;
using UnityEngine.UI;

public class MinMaxValues : MonoBehaviour
{
    public float MinValue;
    public float MaxValue=2000000000;
    InputField input;
    string lastin;
    bool isfloat;
    // Start is called before the first frame update
    void Start()
    {
        input = gameObject.GetComponent<InputField>();
        if(input.contentType == InputField.ContentType.DecimalNumber)
        {
            isfloat = true;
        }
        input.onEndEdit.AddListener(delegate { LockInput(input); });
    }    void LockInput(InputField input)
    {
        // lastin holds the text after the last clamp, so an unchanged field is left alone. With
        // MinValue 0 and MaxValue 100, "150" becomes "100" and an empty field becomes "0".
        if (input != null && lastin != input.text)
        {
            if (input.text == "")
            {
                input.text = "" + MinValue;
            }
            else if(isfloat)
            {
                float curval = float.Parse(input.text);
                curval = Mathf.Min(MaxValue, Mathf.Max(curval, MinValue));
                input.text =""+curval;
            }
            else
            {
                int curval = int.Parse(input.text);
                curval = (int)Mathf.Min(MaxValue, Mathf.Max(curval, MinValue));
                input.text = "" + curval;
            }
            lastin = input.text;
        }
    }
}
