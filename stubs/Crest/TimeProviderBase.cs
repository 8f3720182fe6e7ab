// Stand-in for the Crest ocean asset's TimeProviderBase: the component that tells the ocean its time.
using UnityEngine;

namespace Crest
{
    public abstract class TimeProviderBase : MonoBehaviour
    {
        public abstract float CurrentTime { get; }
        public abstract float DeltaTime { get; }
    }
}
