/*
 * Keeps at most one entry of Aircrafts active: the one whose list index matches the value of the
 * Dropdown on the same object. Awake applies that value once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CyreNor;
using CyreNor.Events;

public class ActivateCustomAircraftModel : MonoBehaviour
{
	public List<GameObject> Aircrafts;
	private Dropdown dropdown;

	private void Awake()
	{
		dropdown = GetComponent<Dropdown>();
		SetActiveByValue();
	}

	public void SetActiveByValue()
	{
		SetActive(dropdown.value);
	}
	
	public void SetActive(int aircraftToActivate)
	{
		for (var i = 0;
			i < Aircrafts.Count;
			i++)
		{

			// An index outside 0 to Count-1 deactivates every aircraft.
			Aircrafts[i].SetActive(i == aircraftToActivate ? true : false);
		}
	}
}
