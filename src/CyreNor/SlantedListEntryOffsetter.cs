/*
 * On Start, sets the linked slanted list entry's added offset to _offset if this object's sibling
 * index appears in the configured index list; otherwise the entry is left untouched.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyreNor
{
    public class SlantedListEntryOffsetter : MonoBehaviour
    {
        [SerializeField] private SlantedListEntry _slantedListEntry = null;
        [SerializeField] private float _offset = 0f;
        [SerializeField] private List<int> _indecesToApplyOffsetTo = null;

        private void Start()
        {
            for (int i = 0; i < _indecesToApplyOffsetTo.Count; i++)
            {
                if (_indecesToApplyOffsetTo[i] == transform.GetSiblingIndex())
                {
                    _slantedListEntry._addedOffset = _offset;
                    break;
                }
            }
        }
    }
}
