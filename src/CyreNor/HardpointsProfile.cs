/*
 * Inspector-created asset holding the list of hardpoint definitions for one profile.
 */
using UnityEngine;
using System.Collections.Generic;

namespace CyreNor
{
	[CreateAssetMenu(fileName = "NewHardpointsProfile", menuName = "Scramble/Hardpoint Profile")]
	public class HardpointsProfile : ScriptableObject
	{
		public List<HardpointDefinition> Hardpoints;
	}
}
