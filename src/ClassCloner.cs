/*
 * Deep-copies an object by creating a fresh instance of its runtime type and filling every
 * instance field, public or private, declared on it or any base type. NonSerialized fields are
 * assigned directly, so the copy shares their values. Other fields go through BinaryFormatter, so
 * the copy gets its own object graph, and fall back to direct assignment on
 * SerializationException.
 */
using System;

using System.IO;



using System.Runtime.Serialization; 

using System.Runtime.Serialization.Formatters.Binary; 

using System.Reflection; 

using System.Reflection; 



using Object = System.Object; 
using System.Runtime.Serialization.Formatters.Binary; 

 

public static class ClassCloner
{
    public static T DeepClone<T>(T source)
    {
        if (source == null)
        {
            return default(T);
        }

        // The source's runtime type needs a parameterless constructor; without one this call throws.
        object clonedObj = Activator.CreateInstance(source.GetType());

        BindingFlags bindingFlags 
            = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        FieldInfo[] fields = GetAllFields(source.GetType(), bindingFlags);

        foreach (FieldInfo field in fields)
        {
            if (field.IsNotSerialized)
            {
                field.SetValue(clonedObj, field.GetValue(source));
            }
            else
            {
                // Each field is serialized in its own stream, so two fields that point to one
                // object end up pointing to two separate copies.
                try
                {
                    using (var stream = new MemoryStream())
                    {
                        var binaryFormatter = new BinaryFormatter();
                        binaryFormatter.Serialize(stream, field.GetValue(source));
                        stream.Position = 0;
                        field.SetValue(clonedObj, binaryFormatter.Deserialize(stream));
                    }
                }
                catch (SerializationException exception)
                {
                    field.SetValue(clonedObj, field.GetValue(source));
                }
            }
        }

        return (T)clonedObj;
    }

    private static FieldInfo[] GetAllFields(Type type, BindingFlags bindingFlags)
    {
        var allFields = new System.Collections.Generic.List<FieldInfo>();
        // Calling GetFields with DeclaredOnly on each level of the base chain finds private fields
        // of base classes, which one call on the derived type would miss, and lists each field
        // once. The walk ends after System.Object.
        for (Type current = type; current != null; current = current.BaseType)
        {
            allFields.AddRange(current.GetFields(bindingFlags | BindingFlags.DeclaredOnly));
        }
        return allFields.ToArray();
    }
}
