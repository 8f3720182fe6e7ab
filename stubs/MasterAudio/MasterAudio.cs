// Stand-in for Dark Tonic's Master Audio (namespace DarkTonic.MasterAudio). src imports the namespace but
// calls nothing in it; this empty component only makes the namespace exist. Plays nothing.
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class MasterAudio : MonoBehaviour
    {
    }
}
