/*
 * An editor-created asset that pairs controller element identifier IDs with sprites. It comes
 * prefilled with IDs 0 to 25, each carrying a readable label. GetSprite scans the list for a
 * matching ID and returns that entry's sprite, and RewiredGlyphIndex uses it to pick button prompt
 * images.
 */
using System.Collections.Generic;
using UnityEngine;


namespace CyreNor
{

	[CreateAssetMenu(fileName = "ControllerGlyphTable", menuName = "Scramble/Rewired/Controller Glyph Table")]
	public class RewiredControllerGlyphTable : ScriptableObject
	{
		/// <summary>
		/// Sprites start null and are assigned in the inspector. Entries can be edited, added or
		/// reordered, because lookups go by _buttonID and not by list position.
		/// </summary>
		[SerializeField]
		List<ControllerButtonSpritePair> _table = new List<ControllerButtonSpritePair>()
		{
			new ControllerButtonSpritePair(0),
			new ControllerButtonSpritePair(1),
			new ControllerButtonSpritePair(2),
			new ControllerButtonSpritePair(3),
			new ControllerButtonSpritePair(4),
			new ControllerButtonSpritePair(5),
			new ControllerButtonSpritePair(6),
			new ControllerButtonSpritePair(7),
			new ControllerButtonSpritePair(8),
			new ControllerButtonSpritePair(9),
			new ControllerButtonSpritePair(10),
			new ControllerButtonSpritePair(11),
			new ControllerButtonSpritePair(12),
			new ControllerButtonSpritePair(13),
			new ControllerButtonSpritePair(14),
			new ControllerButtonSpritePair(15),
			new ControllerButtonSpritePair(16),
			new ControllerButtonSpritePair(17),
			new ControllerButtonSpritePair(18),
			new ControllerButtonSpritePair(19),
			new ControllerButtonSpritePair(20),
			new ControllerButtonSpritePair(21),
			new ControllerButtonSpritePair(22),
			new ControllerButtonSpritePair(23),
			new ControllerButtonSpritePair(24),
			new ControllerButtonSpritePair(25)
		};

		/// <summary>
		/// A linear search, so with duplicate IDs the first entry wins. It returns null both for an
		/// unknown ID and for a known ID whose sprite is unassigned, and only the unknown case logs
		/// the second message.
		/// </summary>
		public Sprite GetSprite(int buttonID)
		{
			Debug.Log("RewiredActionToImage system :: Find sprite for button: " + buttonID.ToString());

			foreach (ControllerButtonSpritePair pair in _table)
			{
				if (pair._buttonID == buttonID)
				{
					return pair._sprite;
				}
			}

			Debug.Log("RewiredActionToImage system :: Could not find sprite for button: " + buttonID.ToString());
			return null;
		}

		[System.Serializable]
		struct ControllerButtonSpritePair
		{
			public int _buttonID;
			/// <summary>
			/// Only a label for the inspector; GetSprite does not read it.
			/// </summary>
			public string _buttonDescription;
			public Sprite _sprite;

			public ControllerButtonSpritePair(int buttonID)
			{
				_buttonID = buttonID;
				_sprite = null;

                // A struct constructor must assign every field before it can call an instance
                // method such as DescriptionFromID, so this field gets a placeholder first.
                _buttonDescription = "";
                _buttonDescription = DescriptionFromID(buttonID);
			}

			/// <summary>
			/// Maps IDs to labels: 0 to 3 are stick axes, 4 to 9 face buttons, 10 to 13 shoulders,
			/// and 14 to 16 system buttons. 17 and 18 are stick clicks, 19 to 22 d-pad directions,
			/// 23 and 24 whole sticks, and 25 the whole d-pad. Any other ID, such as 26 or -1, gets
			/// an empty label. The checks are independent, so their order does not matter.
			/// </summary>
			string DescriptionFromID(int buttonID)
			{
				if (buttonID == 4)
				{
					return "A Button";
				}
                if (buttonID == 5)
                {
                    return "B Button";
                }
                if (buttonID == 6)
                {
                    return "C Button";
                }
                if (buttonID == 7)
                {
                    return "X Button";
                }
                if (buttonID == 8)
                {
                    return "Y Button";
                }
                if (buttonID == 9)
                {
                    return "Z Button";
                }
                if (buttonID == 10)
                {
                    return "Left Shoulder 1 (Bumper)";
                }
                if (buttonID == 11)
                {
                    return "Left Shoulder 2 (Trigger)";
                }
                if (buttonID == 12)
                {
                    return "Right Shoulder 1 (Bumper)";
                }
                if (buttonID == 13)
                {
                    return "Right Shoulder 2 (Trigger)";
                }
                if (buttonID == 14)
                {
                    return "Back";
                }
                if (buttonID == 15)
                {
                    return "Start";
                }
                if (buttonID == 16)
                {
                    return "Center (Xbox button)";
                }
                if (buttonID == 25)
                {
                    return "D Pad";
                }
                if (buttonID == 21)
                {
                    return "D Pad Down";
                }
                if (buttonID == 22)
                {
                    return "D Pad Left";
                }
                if (buttonID == 19)
                {
                    return "D Pad Up";
                }
                if (buttonID == 20)
                {
                    return "D Pad Right";
                }
                if (buttonID == 23)
                {
                    return "Left Stick";
                }
                if (buttonID == 0)
                {
                    return "Left Stick X Axis";
                }
                if (buttonID == 1)
                {
                    return "Left Stick Y Axis";
                }
                if (buttonID == 17)
                {
                    return "Left Stick Click";
                }
                if (buttonID == 24)
                {
                    return "Right Stick";
                }
                if (buttonID == 2)
                {
                    return "Right Stick X Axis";
                }
                if (buttonID == 3)
                {
                    return "Right Stick Y Axis";
                }
                if (buttonID == 18)
                {
                    return "Right Stick Click";
                }

                return "";
            }
        }
    }




}
