using UnityEngine;
using Exploder.Utils;

public class QuickStart : MonoBehaviour
{
    // Use this for initialization
    void Start ()
	{
	    // Runs once at start, handing this object to the shared exploder.
	    ExploderSingleton.Instance.ExplodeObject(gameObject);
	}
}
