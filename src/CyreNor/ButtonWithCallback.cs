/*
 * Button subclass that lets other code restyle it by assigning one callback per selection state;
 * each callback receives the instant flag.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using System;

namespace CyreNor
{
  public class ButtonWithCallback : Button
  {
    public System.Action<bool> ApplyNormalGraphic = null;
    public System.Action<bool> ApplyHighlightedGraphic = null;
    public System.Action<bool> ApplyPressedGraphic = null;
    public System.Action<bool> ApplySelectedGraphic = null;
    public System.Action<bool> ApplyDisabledGraphic = null;

    protected override void DoStateTransition(SelectionState state, bool instant)
    {
      switch(state)
      {
        case SelectionState.Normal: ApplyNormalGraphic?.Invoke(instant);break;
        case SelectionState.Highlighted: ApplyHighlightedGraphic?.Invoke(instant);break;
        case SelectionState.Pressed: ApplyPressedGraphic?.Invoke(instant);break;
        case SelectionState.Selected: ApplySelectedGraphic?.Invoke(instant);break;
        case SelectionState.Disabled: ApplyDisabledGraphic?.Invoke(instant);break;
      }

      // The base transition still runs after the callback, so the standard Selectable transition
      // applies as well; callbacks that are not set are skipped.
      base.DoStateTransition(state, instant);
    }
  }

}
