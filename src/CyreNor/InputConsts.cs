/*
 * Holds Rewired action ids as integer constants in a nested Actions class, so code can refer to
 * actions by name rather than by number.
 */
namespace CyreNor
{
    /// <summary>
    /// Rewired action ids the code reads by name. Actions the code also reads by number keep that
    /// number: Start is the pause button (3), Select and Cancel the menu buttons (121, 122), and
    /// the cinematic toggle-UI and cycle-camera buttons are 118 and 116.
    /// </summary>
    public static class InputConsts
    {
        /// <summary>
        /// All ids here are distinct, so no two names share an action.
        /// </summary>
        public static class Actions
        {
            /// <summary>
            /// The five ids below 150 are the ones the code also reads as literal numbers; changing
            /// one here does not change those literal readings.
            /// </summary>
            public const int Start = 3;
            public const int ACTION_CINEMATIC_CYCLE_DOWN = 116;
            public const int ACTION_CINEMATIC_TOGGLE_UI = 118;
            public const int Select = 121;
            public const int Cancel = 122;

            /// <summary>
            /// 150 to 170 run without gaps, one id per name, 21 in all.
            /// </summary>
            public const int AdminPauseGame = 150;
            public const int SubmitField = 151;
            public const int ScrubEnableLooping = 152;
            public const int ModifierKey = 153;
            public const int ScrubFrameForward = 154;
            public const int ScrubFrameReverse = 155;
            public const int ScrubThumbstickHorizontal = 156;
            public const int AceCombatScrubThumbstickHorizontal = 157;
            public const int AceCombatScrubFrameForward = 158;
            public const int AceCombatScrubFrameReverse = 159;
            public const int ACTION_CINEMATIC_CYCLE_UP = 160;
            public const int ACTION_MENU_MIDDLE_MOUSE_CLICK = 161;
            public const int SelectorRollLeft = 162;
            public const int SelectorRollRight = 163;
            public const int UIRoseModifier = 164;
            public const int TargetSwitchModifier = 165;
            public const int ChangeAircraftModifier = 166;
            public const int IncreaseZoom = 167;
            public const int ShowHelp = 168;
            public const int F1 = 169;
            public const int F4 = 170;

            /// <summary>
            /// The BRCONTROLINPUT group continues at 171 through 184, 14 ids with no gaps.
            /// </summary>
            public const int BRCONTROLINPUT_P = 171;
            public const int BRCONTROLINPUT_R = 172;
            public const int BRCONTROLINPUT_Y = 173;
            public const int BRCONTROLINPUT_T = 174;
            public const int BRCONTROLINPUT_SHOOT = 175;
            public const int BRCONTROLINPUT_BAILOUT = 176;
            public const int BRCONTROLINPUT_THROTTLE_TOGGLE = 177;
            public const int BRCONTROLINPUT_ESCAPE_TOGGLE = 178;
            public const int BRCONTROLINPUT_WINGS_LEVEL_FLIGHT = 179;
            public const int BRCONTROLINPUT_SPEED_MODIFIER_FAST = 180;
            public const int BRCONTROLINPUT_SPEED_MODIFIER_SLOW = 181;
            public const int BRCONTROLINPUT_CANCEL = 182;
            public const int BRCONTROLINPUT_ELLIPSIS_SCROLL_AXIS = 183;
            public const int BRCONTROLINPUT_SELECT = 184;
        }
    }
}
