/*
 * Holds process-wide game settings. Physics characteristics start at the default. Scripted play
 * starts false and can only be changed inside this class.
 */
namespace CyreNor
{
    public static class GameEnvironment
    {
        const string CommandLineFlagForScriptedPlayers = "-scriptedplayers";

        public static PhysicsCharacteristics PhysicsCharacteristics { get; set; }

        public static bool IsScriptedPlayEnabled { get; private set; }

        static GameEnvironment()
        {
            PhysicsCharacteristics = CyreNor.PhysicsCharacteristics.Default;
            IsScriptedPlayEnabled = false;
        }
    }
}
