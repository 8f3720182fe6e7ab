/*
 * Picks the sprite for one controller element. It first tries a per-hardware glyph table matched
 * by the controller's hardware GUID, then falls back to a generic joystick or keyboard table
 * chosen by controller type. The scene instance registers itself in Awake, and the static GetGlyph
 * needs that to have happened first.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired;

namespace CyreNor
{
	public class RewiredGlyphIndex : MonoBehaviour
	{
		[System.Serializable]
		struct SpecificControllerTable
		{
			public string _name;
            public string _guid;
            public RewiredControllerGlyphTable _controllerTable;
        }

		static RewiredGlyphIndex _instance;

		/// <summary>
		/// Prefilled with hardware GUIDs and null tables. An entry only takes effect once a table
		/// asset is assigned to it.
		/// </summary>
		[SerializeField]
		List<SpecificControllerTable> _controllerTableList = new List<SpecificControllerTable>()
		{
            new SpecificControllerTable() { _name = "Steam Controller", _guid = "2694f4b9-9d84-4f55-9ee8-78fbba744b7d", _controllerTable = null },
            new SpecificControllerTable() { _name = "Xbox 360 Controller", _guid = "d74a350e-fe8b-4e9e-bbcd-efff16d34115", _controllerTable = null },
            new SpecificControllerTable() { _name = "Xbox One Controller", _guid = "19002688-7406-4f4a-8340-8d25335406c8", _controllerTable = null },
            new SpecificControllerTable() { _name = "Sony DualShock 2", _guid = "c3ad3cad-c7cf-4ca8-8c2e-e3df8d9960bb", _controllerTable = null },
            new SpecificControllerTable() { _name = "Sony DualShock 3", _guid = "71dfe6c8-9e81-428f-a58e-c7e664b7fbed", _controllerTable = null },
            new SpecificControllerTable() { _name = "Sony DualShock 4", _guid = "cd9718bf-a87a-44bc-8716-60a0def28a9f", _controllerTable = null },
            new SpecificControllerTable() { _name = "Sony DualSense", _guid = "5286706d-19b4-4a45-b635-207ce78d8394", _controllerTable = null }
        };

		[SerializeField]
		RewiredControllerGlyphTable _controllerTable;

		[SerializeField]
		RewiredKeyboardGlyphTable _keyboardTable;

		/// <summary>
		/// Uses an exact string match, so stored GUIDs must be in the lowercase hyphenated form
		/// that Guid.ToString produces. Returns the first match's table, which may be null.
		/// </summary>
		public RewiredControllerGlyphTable GetSpecificTable (string guid)
		{
			foreach (SpecificControllerTable item in _controllerTableList)
			{
				if (item._guid == guid)
				{
					return item._controllerTable;
				}
			}

			return null;
        }

		void Awake()
		{
			_instance = this;
		}

		//Controller and glyph table has to be an action element glyph... not action glyph.

		public static Sprite GetGlyph(Controller activeController, ActionElementMap aem)
		{
            // A matched entry with no table assigned yields null here, so the lookup falls through
            // to the generic tables.
            RewiredControllerGlyphTable _specificTable = _instance.GetSpecificTable(activeController.hardwareTypeGuid.ToString());

            if(_specificTable != null)
			{
                return _specificTable.GetSprite(aem.elementIdentifierId);
            }


            switch (activeController.type)
			{
				case ControllerType.Keyboard:
                    // Keyboards are looked up by key code and joysticks by element identifier ID.
                    // Any other controller type returns null.
                    return _instance._keyboardTable.GetSprite(aem.keyCode);
				case ControllerType.Joystick:
                    return _instance._controllerTable.GetSprite(aem.elementIdentifierId);
			}

            return null;
		}
	}
}
