/*
 * Holds the transforms that belong to one formation, as a serialized public list.
 */
using System.Collections.Generic;
using UnityEngine;

public class Formation : MonoBehaviour
{
    public List<Transform> planesInFormation;
}
