/*
 * Converts arrays and dictionaries to and from text with Unity's JsonUtility, which works on a
 * single object rather than a bare array. Each element is wrapped in a one-field object, and the
 * resulting JSON strings are joined with '|'. The readers split on '|' and unwrap each piece, so
 * the writer and reader for the same shape must be used together.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class JsonHelper
{
    public static Dictionary<T, U> FromJson<T, U>(string json)
    {
        var result = new Dictionary<T, U>();
        var values = json.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var value in values)
        {
            var wrapped = JsonUtility.FromJson<KeyValuePairWrapper<T, U>>(value);
            // Add throws ArgumentException on a repeated key.
            result.Add(wrapped.Key, wrapped.Value);
        }

        return result;
    }

    public static string ToJson<T, U>(Dictionary<T, U> dictionary)
    {
        // Each entry is written as a key/value wrapper, with entries separated by '|' as the
        // reader expects.
        var parts = new List<string>();
        foreach (var pair in dictionary)
        {
            parts.Add(JsonUtility.ToJson(new KeyValuePairWrapper<T, U>() { Key = pair.Key, Value = pair.Value }));
        }
        // Unlike the array writer, this adds no trailing '|'; the reader accepts either form.
        return string.Join("|", parts.ToArray());
    }

    [Serializable]
    private class KeyValuePairWrapper<T, U>
    {
        public T Key;
        public U Value;
    }

    public static T[] FromJson<T>(string json)
    {
        // The writer ends every item with '|', so empty entries are dropped when splitting.
        string[] separated = json.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
        // Example: ToJson(new[] {1, 2}) gives {"Item":1}|{"Item":2}|, and this method turns it
        // back into [1, 2]; an empty string gives an empty array.
        T[] output = new T[separated.Length];
        for (int i = 0; i < separated.Length; i++)
        {
            output[i] = JsonUtility.FromJson<ItemWrapper<T>>(separated[i]).Item;
        }
        return output;
    }

    public static string ToJson<T>(T[] array)
    {
        string result = "";
        for (int i = 0; i < array.Length; i++)
        {
            ItemWrapper<T> itemWrapper = new ItemWrapper<T>();
            itemWrapper.Item = array[i];
            result += JsonUtility.ToJson(itemWrapper);

            result += "|";
        }
        return result;
    }

    [Serializable]
    private class ItemWrapper<T>
    {
        public T Item;
    }

    [Serializable]
    private class ArrayWrapper<T>
    {
        public T[] Items;
    }
}
