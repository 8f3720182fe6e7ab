/*
 * Holds a designer-editable table, stored as a Unity asset, that maps Unity KeyCode values to
 * sprites so keyboard and mouse inputs can be drawn as glyphs. A new asset starts with one row per
 * listed key and no sprite in any row, and the sprites are assigned in the inspector. GetSprite
 * scans the rows in order and returns the sprite of the first row whose key matches, or null.
 */
using System.Collections.Generic;
using UnityEngine;


namespace CyreNor
{
	/// <summary>
	/// Adds an entry under the given path to the editor's Assets &gt; Create menu, so new tables
	/// are made from there with the default file name shown.
	/// </summary>
	[CreateAssetMenu(
		fileName = "KeyboardGlyphTable",
		menuName = "Scramble/Rewired/Keyboard Glyph Table"
	)]
	public class RewiredKeyboardGlyphTable : ScriptableObject
	{
		/// <summary>
		/// Marked serializable so Unity can store the list of pairs in the asset and show it in the
		/// inspector; without it the table would not be saved.
		/// </summary>
		[System.Serializable]
		private struct KeyCodeSpritePair
		{
			/// <summary>
			/// The key this row answers for; a public field so Unity serializes it.
			/// </summary>
			public KeyCode _code;
			/// <summary>
			/// Stays null until a sprite is assigned in the inspector, and GetSprite returns that
			/// null as it is.
			/// </summary>
			public Sprite _sprite;

			/// <summary>
			/// Builds a placeholder row for the default table below, with the key set and the
			/// sprite left empty.
			/// </summary>
			public KeyCodeSpritePair(KeyCode keyCode)
			{
				this._code = keyCode;
				this._sprite = null;
			}
		}

		/// <summary>
		/// This initializer fills a newly created asset with one empty row per key, mouse buttons
		/// and KeyCode.None included. For an asset that has already been saved, Unity overwrites
		/// this default with the stored list, so rows added, removed or reordered in the inspector
		/// persist. Order matters only when two rows share a key, because lookup stops at the first
		/// match.
		/// </summary>
		[SerializeField]
		List<KeyCodeSpritePair> _table = new List<KeyCodeSpritePair>
		{
			new KeyCodeSpritePair(KeyCode.None                    ),
			new KeyCodeSpritePair(KeyCode.Backspace               ),
			new KeyCodeSpritePair(KeyCode.Delete                  ),
			new KeyCodeSpritePair(KeyCode.Tab                     ),
			new KeyCodeSpritePair(KeyCode.Clear                   ),
			new KeyCodeSpritePair(KeyCode.Return                  ),
			new KeyCodeSpritePair(KeyCode.Pause                   ),
			new KeyCodeSpritePair(KeyCode.Escape                  ),
			new KeyCodeSpritePair(KeyCode.Space                   ),
			new KeyCodeSpritePair(KeyCode.Keypad0                 ),
			new KeyCodeSpritePair(KeyCode.Keypad1                 ),
			new KeyCodeSpritePair(KeyCode.Keypad2                 ),
			new KeyCodeSpritePair(KeyCode.Keypad3                 ),
			new KeyCodeSpritePair(KeyCode.Keypad4                 ),
			new KeyCodeSpritePair(KeyCode.Keypad5                 ),
			new KeyCodeSpritePair(KeyCode.Keypad6                 ),
			new KeyCodeSpritePair(KeyCode.Keypad7                 ),
			new KeyCodeSpritePair(KeyCode.Keypad8                 ),
			new KeyCodeSpritePair(KeyCode.Keypad9                 ),
			new KeyCodeSpritePair(KeyCode.KeypadPeriod            ),
			new KeyCodeSpritePair(KeyCode.KeypadDivide            ),
			new KeyCodeSpritePair(KeyCode.KeypadMultiply          ),
			new KeyCodeSpritePair(KeyCode.KeypadMinus             ),
			new KeyCodeSpritePair(KeyCode.KeypadPlus              ),
			new KeyCodeSpritePair(KeyCode.KeypadEnter             ),
			new KeyCodeSpritePair(KeyCode.KeypadEquals            ),
			new KeyCodeSpritePair(KeyCode.UpArrow                 ),
			new KeyCodeSpritePair(KeyCode.DownArrow               ),
			new KeyCodeSpritePair(KeyCode.RightArrow              ),
			new KeyCodeSpritePair(KeyCode.LeftArrow               ),
			new KeyCodeSpritePair(KeyCode.Insert                  ),
			new KeyCodeSpritePair(KeyCode.Home                    ),
			new KeyCodeSpritePair(KeyCode.End                     ),
			new KeyCodeSpritePair(KeyCode.PageUp                  ),
			new KeyCodeSpritePair(KeyCode.PageDown                ),
			new KeyCodeSpritePair(KeyCode.F1                      ),
			new KeyCodeSpritePair(KeyCode.F2                      ),
			new KeyCodeSpritePair(KeyCode.F3                      ),
			new KeyCodeSpritePair(KeyCode.F4                      ),
			new KeyCodeSpritePair(KeyCode.F5                      ),
			new KeyCodeSpritePair(KeyCode.F6                      ),
			new KeyCodeSpritePair(KeyCode.F7                      ),
			new KeyCodeSpritePair(KeyCode.F8                      ),
			new KeyCodeSpritePair(KeyCode.F9                      ),
			new KeyCodeSpritePair(KeyCode.F10                     ),
			new KeyCodeSpritePair(KeyCode.F11                     ),
			new KeyCodeSpritePair(KeyCode.F12                     ),
			new KeyCodeSpritePair(KeyCode.F13                     ),
			new KeyCodeSpritePair(KeyCode.F14                     ),
			new KeyCodeSpritePair(KeyCode.F15                     ),
			new KeyCodeSpritePair(KeyCode.Alpha0                  ),
			new KeyCodeSpritePair(KeyCode.Alpha1                  ),
			new KeyCodeSpritePair(KeyCode.Alpha2                  ),
			new KeyCodeSpritePair(KeyCode.Alpha3                  ),
			new KeyCodeSpritePair(KeyCode.Alpha4                  ),
			new KeyCodeSpritePair(KeyCode.Alpha5                  ),
			new KeyCodeSpritePair(KeyCode.Alpha6                  ),
			new KeyCodeSpritePair(KeyCode.Alpha7                  ),
			new KeyCodeSpritePair(KeyCode.Alpha8                  ),
			new KeyCodeSpritePair(KeyCode.Alpha9                  ),
			new KeyCodeSpritePair(KeyCode.Exclaim                 ),
			new KeyCodeSpritePair(KeyCode.DoubleQuote             ),
			new KeyCodeSpritePair(KeyCode.Hash                    ),
			new KeyCodeSpritePair(KeyCode.Dollar                  ),
			new KeyCodeSpritePair(KeyCode.Percent                 ),
			new KeyCodeSpritePair(KeyCode.Ampersand               ),
			new KeyCodeSpritePair(KeyCode.Quote                   ),
			new KeyCodeSpritePair(KeyCode.LeftParen               ),
			new KeyCodeSpritePair(KeyCode.RightParen              ),
			new KeyCodeSpritePair(KeyCode.Asterisk                ),
			new KeyCodeSpritePair(KeyCode.Plus                    ),
			new KeyCodeSpritePair(KeyCode.Comma                   ),
			new KeyCodeSpritePair(KeyCode.Minus                   ),
			new KeyCodeSpritePair(KeyCode.Period                  ),
			new KeyCodeSpritePair(KeyCode.Slash                   ),
			new KeyCodeSpritePair(KeyCode.Colon                   ),
			new KeyCodeSpritePair(KeyCode.Semicolon               ),
			new KeyCodeSpritePair(KeyCode.Less                    ),
			new KeyCodeSpritePair(KeyCode.Equals                  ),
			new KeyCodeSpritePair(KeyCode.Greater                 ),
			new KeyCodeSpritePair(KeyCode.Question                ),
			new KeyCodeSpritePair(KeyCode.At                      ),
			new KeyCodeSpritePair(KeyCode.LeftBracket             ),
			new KeyCodeSpritePair(KeyCode.Backslash               ),
			new KeyCodeSpritePair(KeyCode.RightBracket            ),
			new KeyCodeSpritePair(KeyCode.Caret                   ),
			new KeyCodeSpritePair(KeyCode.Underscore              ),
			new KeyCodeSpritePair(KeyCode.BackQuote               ),
			new KeyCodeSpritePair(KeyCode.A                       ),
			new KeyCodeSpritePair(KeyCode.B                       ),
			new KeyCodeSpritePair(KeyCode.C                       ),
			new KeyCodeSpritePair(KeyCode.D                       ),
			new KeyCodeSpritePair(KeyCode.E                       ),
			new KeyCodeSpritePair(KeyCode.F                       ),
			new KeyCodeSpritePair(KeyCode.G                       ),
			new KeyCodeSpritePair(KeyCode.H                       ),
			new KeyCodeSpritePair(KeyCode.I                       ),
			new KeyCodeSpritePair(KeyCode.J                       ),
			new KeyCodeSpritePair(KeyCode.K                       ),
			new KeyCodeSpritePair(KeyCode.L                       ),
			new KeyCodeSpritePair(KeyCode.M                       ),
			new KeyCodeSpritePair(KeyCode.N                       ),
			new KeyCodeSpritePair(KeyCode.O                       ),
			new KeyCodeSpritePair(KeyCode.P                       ),
			new KeyCodeSpritePair(KeyCode.Q                       ),
			new KeyCodeSpritePair(KeyCode.R                       ),
			new KeyCodeSpritePair(KeyCode.S                       ),
			new KeyCodeSpritePair(KeyCode.T                       ),
			new KeyCodeSpritePair(KeyCode.U                       ),
			new KeyCodeSpritePair(KeyCode.V                       ),
			new KeyCodeSpritePair(KeyCode.W                       ),
			new KeyCodeSpritePair(KeyCode.X                       ),
			new KeyCodeSpritePair(KeyCode.Y                       ),
			new KeyCodeSpritePair(KeyCode.Z                       ),
			new KeyCodeSpritePair(KeyCode.LeftCurlyBracket        ),
			new KeyCodeSpritePair(KeyCode.Pipe                    ),
			new KeyCodeSpritePair(KeyCode.RightCurlyBracket       ),
			new KeyCodeSpritePair(KeyCode.Tilde                   ),
			new KeyCodeSpritePair(KeyCode.Numlock                 ),
			new KeyCodeSpritePair(KeyCode.CapsLock                ),
			new KeyCodeSpritePair(KeyCode.ScrollLock              ),
			new KeyCodeSpritePair(KeyCode.RightShift              ),
			new KeyCodeSpritePair(KeyCode.LeftShift               ),
			new KeyCodeSpritePair(KeyCode.RightControl            ),
			new KeyCodeSpritePair(KeyCode.LeftControl             ),
			new KeyCodeSpritePair(KeyCode.RightAlt                ),
			new KeyCodeSpritePair(KeyCode.LeftAlt                 ),
			new KeyCodeSpritePair(KeyCode.LeftCommand             ),
			new KeyCodeSpritePair(KeyCode.LeftWindows             ),
			new KeyCodeSpritePair(KeyCode.RightCommand            ),
			new KeyCodeSpritePair(KeyCode.RightWindows            ),
			new KeyCodeSpritePair(KeyCode.AltGr                   ),
			new KeyCodeSpritePair(KeyCode.Help                    ),
			new KeyCodeSpritePair(KeyCode.Print                   ),
			new KeyCodeSpritePair(KeyCode.SysReq                  ),
			new KeyCodeSpritePair(KeyCode.Break                   ),
			new KeyCodeSpritePair(KeyCode.Menu                    ),
			new KeyCodeSpritePair(KeyCode.Mouse0                  ),
			new KeyCodeSpritePair(KeyCode.Mouse1                  ),
			new KeyCodeSpritePair(KeyCode.Mouse2                  ),
			new KeyCodeSpritePair(KeyCode.Mouse3                  ),
			new KeyCodeSpritePair(KeyCode.Mouse4                  ),
			new KeyCodeSpritePair(KeyCode.Mouse5                  ),
			new KeyCodeSpritePair(KeyCode.Mouse6                  ),
		};

		/// <summary>
		/// Linear search over the table, so its cost grows with the number of rows. It returns null
		/// both when the key has no row and when the row's sprite is unassigned, so a caller cannot
		/// tell these cases apart. For example, GetSprite(KeyCode.Space) gives the sprite on the
		/// Space row, or null if none was set.
		/// </summary>
		public Sprite GetSprite(KeyCode keyCode)
		{
			// Writes a console message on every call, before the search, whether or not a match is
			// found.
			Debug.Log("Find sprite for keycode: " + keyCode);
			// Each pair is a struct, so the loop variable is a copy; that is enough here because
			// the rows are only read.
			foreach (KeyCodeSpritePair pair in _table)
			{
				if (pair._code == keyCode)
				{
					// The first matching row wins, and any later row with the same key is never
					// reached.
					return pair._sprite;
				}
			}

			// Reached only for a key that has no row in the table.
			return null;
		}
	}
}
