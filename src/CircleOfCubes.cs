/*
 * Acts as a minimal chat responder: when Return is pressed it lower-cases the userinput field,
 * looks it up in a fixed phrase table and logs the matching reply or a fallback.
 */
using System.Collections.Generic;
using UnityEngine;

public class CircleOfCubes : MonoBehaviour
{
    public string userinput;
    private Dictionary<string, string> responses = new Dictionary<string, string>()
    {
        { "hello", "Hello there!" },
        { "how are you", "I'm just a computer program, so I don't have feelings." },
        { "what can you do", "I can respond to your input with pre-determined phrases. I'm a simple chat bot." },
        { "goodbye", "Goodbye! It was nice chatting with you." }
    };
    private string currentResponse = "";

    void Start()
    {
        Debug.Log("Hi there! I'm a chat bot. Ask me a question or say something to me and I'll try to respond.");
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Return))
        {
            string inputText = userinput;
            // Only an exact whole-string match counts after lower-casing, so added punctuation or
            // a trailing space falls through to the fallback.
            if (responses.ContainsKey(inputText.ToLower()))
            {
                currentResponse = responses[inputText.ToLower()];
            }
            else
            {
                currentResponse = "I'm sorry, I don't understand what you're trying to say.";
            }
            Debug.Log(currentResponse);
        }
    }
}
