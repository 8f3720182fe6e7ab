/*
 * Opens the serialized Url through Application.OpenURL each time HandleButton is called.
 */
using UnityEngine;

namespace CyreNor
{
    public class ExternalLinkButton : MonoBehaviour
    {
        [SerializeField] string Url = "https://community.example/invite";
        
        public void HandleButton()
        {
            Application.OpenURL(Url);
        }  
    }
}
