/*
 * Prefixes the input field's text with "Map - " on start when the upload is a map.
 */
using UnityEngine;
using UnityEngine.UI;
public class UploadMapNameCorrect : MonoBehaviour {
    public InputField text;
	void Start () {
        if(UploadMod.IsMap)
        {
            text.text = "Map - " + text.text;
        }
	}
    public void CorrectText()
    {
    }
}
