/*
 * Base for description panels; carries only the title its tab displays.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace CyreNor 
{
    public class DetailedDescriptionEntry : MonoBehaviour
    {
        [SerializeField] private string _tabTitle;
        public string TabTitle => _tabTitle;
    }
}
