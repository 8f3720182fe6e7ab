/*
 * Describes a turn as an inclusive frame range; frames 10 to 12 give length 3.
 */
namespace CyreNor
{
	public struct TurnInfo
	{
		public int TurnIndex;
		public int StartFrame;
		public int EndFrame;

		public int TurnLength()
		{ return EndFrame - StartFrame + 1; }

		public bool FrameWithinTurn(int frameIndex)
		{ return frameIndex >= StartFrame && frameIndex <= EndFrame; }
	}
}
