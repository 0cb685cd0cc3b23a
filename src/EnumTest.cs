/*
 * An edit-mode tool. When its inspector flag is ticked, it rewrites the AmmoType enum source from
 * the names in testArray, then tags each entry with its index as an AmmoType.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

[ExecuteInEditMode]
public class EnumTest : MonoBehaviour
{
    [Tooltip("This needs to be used any time the AmmoTypes \nnumber of entries or names are changed")]
    public bool buildTheEnum;

    [Space(10)]
    public EnumTestClass[] testArray;

    public Dictionary<string, int> test;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (buildTheEnum)
        {
            // Cleared first, so the file is written once per tick of the flag rather than every
            // frame.
            buildTheEnum = false;
            try
            {
                string enumName = "AmmoType";
                string[] optionNames = new string[testArray.Length];
                for (int i = 0; i < testArray.Length; i++)
                {
                    // Each name becomes an enum member as written, so names must be valid,
                    // distinct C# identifiers or the written file will not compile.
                    optionNames[i] = testArray[i].name;
                }

                using (StreamWriter writer = new StreamWriter("Assets/CynenixScripts/" + enumName + ".cs"))
                {
                    writer.WriteLine("public enum " + enumName);
                    writer.WriteLine("{");

                    for (int i = 0; i < optionNames.Length; i++)
                    {
                        writer.WriteLine("\t" + optionNames[i] + ",");
                    }

                    writer.WriteLine("}");
                }

                for (int i = 0; i < testArray.Length; i++)
                {
                    // Casting the index assumes enum member i matches entry i, which holds once
                    // the rewritten file is compiled.
                    testArray[i].type = (AmmoType)i;
                }
            }
            catch (Exception ex)
            {
                Debug.Log("Exception: " + ex.Message);
                throw;
            }
        }
    }
}

[Serializable]
public class EnumTestClass
{
    public AmmoType type;
    public string name;
    public float bleh;
    public int bleh2;
}
