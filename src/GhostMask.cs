/*
 * Component with empty Start and Update, so it adds no runtime behaviour.
 */
using UnityEngine;

public class GhostMask : MonoBehaviour
{
    private void Start()
    {

    }

    private void Update()
    {

    }
}
