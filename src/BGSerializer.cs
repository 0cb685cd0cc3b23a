/*
 * Turns objects into JSON text through Unity's JsonUtility and looks up GameObjects by instance
 * ID. On enable it first logs every loaded GameObject whose name equals TestFindOb and records its
 * own GameObject's instance ID. It then creates two temporary GameObjects and, after each one,
 * stores the result of FindObjectsOfTypeAll in obb. After each store it logs where the first probe
 * sits in that array. Finally it runs SaveObject on a one-element string array and destroys both
 * probes. FindObjectFromInstance searches only obb, so obb has to be filled before it is called.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[ExecuteInEditMode]
public class BGSerializer : MonoBehaviour
{
	[Serializable]
	private class SerializableFieldsContainer
	{
		public List<BGSerializer.SerializableField> fields;
	}

	[Serializable]
	public class SerializableField
	{
		public string fieldName;

		public string fieldValue;

		public string fieldType;
	}

	public string TestFindOb;

	/// <summary>
	/// Array searched by FindObjectFromInstance; OnEnable refills it after each probe is created,
	/// so a new object can be found only after a refill.
	/// </summary>
	private GameObject[] obb;

	public int myinstance;

    private void OnEnable()
	{
		// Resources.FindObjectsOfTypeAll also returns loaded objects outside the active scene,
		// such as inactive objects, so more than one entry can be logged for one name.
		if (this.TestFindOb != "")
		{
			UnityEngine.Object[] allObjects = Resources.FindObjectsOfTypeAll(typeof(GameObject));
			for (int i = 0; i < allObjects.Length; i++)
			{
				if (((GameObject)allObjects[i]).name == this.TestFindOb)
				{
					Debug.Log(allObjects[i]);
				}
			}
		}
		this.myinstance = base.gameObject.GetInstanceID();
		string[] testArray = new string[]
		{
			"hehehehe"
		};
		GameObject probe = new GameObject("yoyoyoyoyoyo");
		this.obb = (Resources.FindObjectsOfTypeAll(typeof(GameObject)) as GameObject[]);
		Debug.Log(string.Concat(new object[]
		{
			"object array size is ",
			this.obb.Length,
			" object found is ",
			this.FindObjectFromInstance(probe.GetInstanceID())
		}));
		GameObject secondProbe = new GameObject("yoyoyoyoyoyo");
		this.obb = (Resources.FindObjectsOfTypeAll(typeof(GameObject)) as GameObject[]);
		Debug.Log("TESTING NEW OBJECT SHIFT " + this.FindObjectFromInstance(probe.GetInstanceID()));
		BGSerializer.SaveObject(testArray);
		UnityEngine.Object.DestroyImmediate(probe);
		UnityEngine.Object.DestroyImmediate(secondProbe);
	}

	/// <summary>
	/// Linear scan by instance ID that returns the array index, not the object, and returns -99999
	/// when no entry in obb matches.
	/// </summary>
	private int FindObjectFromInstance(int instanceid)
	{
		for (int i = 0; i < this.obb.Length; i++)
		{
			if (instanceid == this.obb[i].GetInstanceID())
			{
				return i;
			}
		}
		return -99999;
	}

	/// <summary>
	/// Calls a static non-public method named FindObjectFromInstanceID on UnityEngine.Object
	/// through reflection, passing the boxed ID, and casts what it returns.
	/// </summary>
	public static UnityEngine.Object FindObjectFromInstanceID(int iid)
	{
		return (UnityEngine.Object)typeof(UnityEngine.Object).GetMethod("FindObjectFromInstanceID", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[]
		{
			iid
		});
	}

	/// <summary>
	/// True for any non-array reference type and for structs that are not primitive. For example, a
	/// string passes because it is a class, while an int or a string[] fails.
	/// </summary>
	private static bool IsSerializable(object Object)
	{
		return !Object.GetType().IsArray && (Object.GetType().IsClass || (Object.GetType().IsValueType && !Object.GetType().IsPrimitive));
	}

	/// <summary>
	/// Only values passing IsSerializable produce JSON. An array logs its first element and yields
	/// the empty string, as primitives do. An empty array makes GetValue(0) throw
	/// IndexOutOfRangeException.
	/// </summary>
	public static string SaveObject(object Object)
	{
		string result = "";
		if (BGSerializer.IsSerializable(Object))
		{
			result = JsonUtility.ToJson(Object);
			Debug.Log("is class " + result);
		}
		else if (Object.GetType().IsArray)
		{
			Debug.Log("is array");
			object value = (Object as Array).GetValue(0);
			Debug.Log("an array was found, the type is: " + value.ToString());
		}
		return result;
	}

	/// <summary>
	/// Builds one entry per public instance field, holding its name, its ToString text (null when
	/// the field is null) and its type name. The list is wrapped in a container because JsonUtility
	/// cannot write a bare list at top level.
	/// </summary>
	public static string SerializeClass(object ClassObject)
	{
		string result = "";
		List<BGSerializer.SerializableField> list = new List<BGSerializer.SerializableField>();
		FieldInfo[] fields = ClassObject.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
		foreach (FieldInfo fieldInfo in fields)
		{
			list.Add(new BGSerializer.SerializableField
			{
				fieldName = fieldInfo.Name,
				fieldValue = fieldInfo.GetValue(ClassObject)?.ToString(),
				fieldType = fieldInfo.FieldType.ToString()
			});
		}
		return JsonUtility.ToJson(new BGSerializer.SerializableFieldsContainer
		{
			fields = list
		}, false);
	}
}
