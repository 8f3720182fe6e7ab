/*
 * Declares a MonoBehaviour with no fields or methods of its own.
 */
using UnityEngine;

namespace Enviro
{
    public class EnviroPhotonIntegration : MonoBehaviour
    {
    }

}
