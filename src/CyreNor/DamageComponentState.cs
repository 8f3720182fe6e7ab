/*
 * Copyable snapshot of one part's damage state, with fluid-ratio helpers and a multi-line text
 * dump used in debug logging.
 */
using System;

namespace CyreNor
{
	[Serializable]
	public struct DamageComponentState
	{
		public DamageStatus Status;

		public bool StatusJustFlipped;

		public float HPRemaining;
		public float HPAbsorbed;
		public float FluidFillRatio;

		/// <summary>
		/// IsEmpty and HasFluid are exact opposites around 0.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				return FluidFillRatio <= 0f;
			}
		}

		public bool HasFluid
		{
			get
			{
				return FluidFillRatio > 0f;
			}
		}

		public override string ToString()
		{
			return "HP Remaining: " + HPRemaining.ToString("0.0") + "\nHP Absorbed: " + HPAbsorbed.ToString("0.0") + "\nStatus: " + Status.ToString() + "\nFlipped Status: " + StatusJustFlipped.ToString() + "\nFluid Ratio: " + FluidFillRatio.ToString("0.00") + "\n";
		}
	}
}
