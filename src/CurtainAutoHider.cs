/*
 * On its first Update, emits GameReadyToStart and waits DelayBeforeHide seconds. It then asks the
 * curtain to hide and, once the fade reports done, can emit a chosen event.
 */
using UnityEngine;
using CyreNor.Events;
using UnityEngine.SceneManagement;
public class CurtainAutoHider : MonoBehaviour
{
	private bool _readyToHide = true;

	public float			DelayBeforeHide;

	public bool				EmitEventAfterHide;
	public EventDef			EventToEmitAfterHide;

	void Update ()
	{
		if(_readyToHide)
		{
			EventAggregator.Emit(EventDef.GameReadyToStart);

			// Clearing the flag first makes the start event and the timer fire only once.
			_readyToHide = false;

			Invoke("HideCurtain", DelayBeforeHide);
		}
	}
	void HideCurtain ()
	{
		EventAggregator.Emit(EventDef.HideCurtain, (System.Action)OnAfterHide);

	}
	void OnAfterHide ()
	{
		if(EmitEventAfterHide)
		{
			EventAggregator.Emit(EventToEmitAfterHide);
		}
	}

}
