/*
 * Shows the input glyph bound to a configured action on player 0's last used controller, and can
 * hide its graphics once the action is performed. Update first checks the primary and secondary
 * actions for hiding. It then watches for a change of controller type or hardware GUID and calls
 * Refresh. Refresh picks the controller, looks up the primary action's element map and asks
 * RewiredGlyphIndex for the sprite.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Rewired;

using CyreNor.Events;
using static CyreNor.InputConsts;

namespace CyreNor
{
	public class RewiredActionToImage : MonoBehaviour
	{
        const bool ALLOW_BUTTON_PROMPTS = true;


        [Header("References")]
		[SerializeField]
		Image _targetImage;

		[SerializeField]
		GameObject _graphicsGroup;

		[SerializeField]
		GameObject _holdGraphicsGroup;

		[Header("Configuration")]
		[ActionIdProperty(typeof(InputConsts.Actions))]
		[SerializeField]
		int _rewiredAction;

		[ActionIdProperty(typeof(InputConsts.Actions))]
		[SerializeField]
		List<int> _secondaryActions = new List<int>();

		[SerializeField]
		bool _isHoldActionController;

		[SerializeField]
		bool _isHoldActionKeyboard;

		[SerializeField]
		bool _isAxisAction;

		[Header("Options")]
		[SerializeField]
		bool _disappearAfterAction;

		/// <summary>
		/// Starts as Custom, so the first active joystick, keyboard or mouse differs from it and
		/// triggers an initial Refresh.
		/// </summary>
		ControllerType _lastType = ControllerType.Custom;
		Guid _lastGuid;


		void Awake()
		{
			
		}

		void Update()
		{
            // This component does not show the group again; once any listed action fires, it stays
            // off.
            if (_disappearAfterAction
			&& _graphicsGroup != null
			&& _graphicsGroup.activeInHierarchy)
			{
                CheckToHide(_rewiredAction);

				foreach (int action in _secondaryActions)
				{
					CheckToHide(action);
				}
			}

			Rewired.Player player = ReInput.players.GetPlayer(0);
			Rewired.Controller lastController = player.controllers.GetLastActiveController();

            if (lastController != null)
            {
                // Comparing the hardware GUID as well as the type catches a switch between two
                // joystick models, not only between kinds of device.
                if (_lastType != lastController.type || _lastGuid != lastController.hardwareTypeGuid )
				{
					_lastType = lastController.type;
					_lastGuid = lastController.hardwareTypeGuid;

                    Debug.Log("RewiredActionToimage :: Refresh due to controller change.");

					Refresh();
                }
            }
		}

		/// <summary>
		/// Axis actions hide the group on any non-zero value. Button actions hide it on a long
		/// press when _isHoldActionController is set, and otherwise on the press frame.
		/// </summary>
		private void CheckToHide(int action)
		{
            if (_isAxisAction)
			{
                if (Mathf.Abs(BrInput.Player.GetAxis(action)) > 0)
				{
					_graphicsGroup.SetActive(false);
				}
			}
			else
			{
				if (_isHoldActionController)
				{
                    if (BrInput.Player.GetButtonLongPressDown(action))
					{
                        _graphicsGroup.SetActive(false);
                    }
                }
				else
				{
					if (BrInput.Player.GetButtonDown(action))
					{
                        _graphicsGroup.SetActive(false);
                    }
                }
            }
		}

		private void Refresh ()
		{
            Rewired.Player player = ReInput.players.GetPlayer(0);
			Controller controller = GetController(player);

            // The hold hint follows the controller flag for joysticks and the keyboard flag for
            // every other device.
            if (_holdGraphicsGroup != null)
			{
				if (controller.type == ControllerType.Joystick)
				{
                    _holdGraphicsGroup.SetActive(_isHoldActionController);

                }
				else
				{
                    _holdGraphicsGroup.SetActive(_isHoldActionKeyboard);
                }
            }

            // Only the primary action gets a glyph. If it has no mapping or no sprite, the
            // previous sprite stays.
            ActionElementMap aem = GetAEM();
            if (aem == null)
			{
				return;
			}

            Sprite _sprite = RewiredGlyphIndex.GetGlyph(controller, aem);
            if (_sprite == null)
			{
                return;
            }

            _targetImage.sprite = _sprite;

            AspectRatioFitter _aspectRatioFitter = _targetImage.gameObject.GetComponent<AspectRatioFitter>();

            if (_aspectRatioFitter != null)
			{
				// Keeps the image's width-to-height ratio matched to the sprite; for example, a 2
				// by 1 sprite gives 2.
				_aspectRatioFitter.aspectRatio = _sprite.bounds.size.x / _sprite.bounds.size.y;
			}
		}

		/// <summary>
		/// When nothing has been active, falls back to the first joystick, then to the keyboard. A
		/// mouse is treated as the keyboard, so mouse users see keyboard glyphs.
		/// </summary>
		public Controller GetController(Rewired.Player p) {
			Controller c = p.controllers.GetLastActiveController();
			if(c == null)
			{
				if(p.controllers.joystickCount > 0)
				{
					c = p.controllers.Joysticks[0];
				}
				else
				{
					c = p.controllers.Keyboard;
				}
			}
			else
			{
				if(c.type == ControllerType.Mouse)
				{
					c = p.controllers.Keyboard;
				}
			}

			return c;
		}

		public ActionElementMap GetAEM() {
			Rewired.Player p = ReInput.players.GetPlayer(0);
			Controller c = GetController(p);

			var map = p.controllers.maps.GetFirstElementMapWithAction(c, _rewiredAction, true);
			return map;
		}
	}
}
