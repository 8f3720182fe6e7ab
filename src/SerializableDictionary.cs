/*
 * Lets Unity serialize a Dictionary by copying its pairs into two parallel lists before
 * serialization and rebuilding the dictionary from them afterwards. Each key is paired with the
 * value at the same index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
{
    [SerializeField]
    private List<TKey> keys = new List<TKey>();

    [SerializeField]
    private List<TValue> values = new List<TValue>();

    // save the dictionary to lists
    public void OnBeforeSerialize()
    {
        keys.Clear();
        values.Clear();
        foreach (KeyValuePair<TKey, TValue> pair in this)
        {
            keys.Add(pair.Key);
            values.Add(pair.Value);
        }
    }

    // load dictionary from lists
    public void OnAfterDeserialize()
    {
        this.Clear();

        // Example: 3 keys and 2 values log this error, and only the first two pairs are added.
        if (keys.Count != values.Count)
            Debug.LogError(string.Format("there are {0} keys and {1} values after deserialization. Make sure that both key and value types are serializable.", keys.Count, values.Count));

        // Add throws ArgumentException if the key list holds a repeated key.
        for (int i = 0; i != Mathf.Min(keys.Count, values.Count); i++)
            this.Add(keys[i], values[i]);
    }
}
