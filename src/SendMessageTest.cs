/*
 * Start calls TestSendMessage through reflection with a float, an int and a string, and the method
 * logs them.
 */
using UnityEngine;
using UnityEngine.Events;

public class SendMessageTest : MonoBehaviour
{
    public void TestSendMessage(float val, int yoyo, string hi)
    {
        Debug.Log("Values are" + val + "," + yoyo +","+ hi);
    }
    void Start()
    {
        object[] parameters = new object[3];
        parameters[0] = 15f;
        parameters[1] = 15;
        parameters[2] = "heheheh";
        if (this == this)
        {
            Debug.Log("they are the same");
        }
        else
           Debug.Log("they are different");
        // GetComponent supplies only the type; the method runs on this instance, with arguments
        // matched by position.
        gameObject.GetComponent<SendMessageTest>().GetType().GetMethod("TestSendMessage").Invoke(this, parameters);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
