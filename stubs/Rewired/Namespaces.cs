// Stand-in for Rewired's add-ons the game refers to (Guavaman Enterprises): the PlayerPrefs user data store
// (the stand-in keeps bindings for the session only, so Save writes nothing), and the ControlMapper and
// utility namespaces, which the game only imports.
using UnityEngine;

namespace Rewired.Data
{
    public class UserDataStore_PlayerPrefs : MonoBehaviour
    {
        public void Save() { }
    }
}

namespace Rewired.UI.ControlMapper
{
    public class ControlMapper : MonoBehaviour { }
}

namespace Rewired.Utils.Classes.Utility
{
    public static class Namespace { }
}
