/*
 * Editor-creatable asset wrapping one SquadronData, hidden from the default inspector.
 */
using UnityEngine;
using CyreNor;

[CreateAssetMenu(fileName = "DefaultSquadron", menuName = "Scramble/DefaultSquadron", order = 11)]
public class DefaultSquadronSO : ScriptableObject
{
    [HideInInspector]
    public SquadronData data;
}
