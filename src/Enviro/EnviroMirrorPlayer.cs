/*
 * Declares two MonoBehaviours with no fields or methods of their own.
 */
using UnityEngine;

namespace Enviro
{
    public class EnviroMirrorPlayer : MonoBehaviour
    {
    }

    public class EnviroMirrorServer : MonoBehaviour
    {
    }

}
