/*
 * On Awake, swaps this object's post-processing profile for its own copy, so edits through the
 * exposed behaviour leave the original profile untouched.
 */
using UnityEngine;
using UnityEngine.PostProcessing;

namespace CyreNor
{
    public class PostProcessingInstancer : MonoBehaviour
    {
        PostProcessingBehaviour _componentToEdit;

        public PostProcessingBehaviour PostProcessingBehaviour => _componentToEdit;

        void Awake()
        {
            _componentToEdit = GetComponent<PostProcessingBehaviour>();
            // With no PostProcessingBehaviour attached, nothing is copied and the property returns
            // null.
            if (_componentToEdit != null)
            {
                var newProfile = GameObject.Instantiate(_componentToEdit.profile);
                _componentToEdit.profile = newProfile;
            }
        }
    }
}
