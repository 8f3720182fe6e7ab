/*
 * Marks a field with a list of display names, stored as given for a property drawer to read.
 */
using UnityEngine;
 
[System.AttributeUsage(System.AttributeTargets.All)]
public class NamedArrayAttribute : PropertyAttribute {
    public readonly string[] names;
    public NamedArrayAttribute(string[] names) { this.names = names; }
}
