/*
 * Raises OnDropdownChanged whenever this object is enabled or disabled, passing true when its
 * parent has any child count other than three and false when it has exactly three.
 */
using System;
using UnityEngine;

public class DropdownOpenCloseEventTrigger : MonoBehaviour
{
    public Action<bool> OnDropdownChanged;
    bool isActive;

    private void OnEnable()
    {
        if (transform.parent.childCount != 3)
        {
            OnDropdownChanged?.Invoke(true);
            return;
        }

        OnDropdownChanged?.Invoke(false);
    }

    private void OnDisable()
    {
        if(transform.parent.childCount != 3)
        {
            OnDropdownChanged?.Invoke(true);
            return;
        }

        OnDropdownChanged?.Invoke(false);
    }
}
