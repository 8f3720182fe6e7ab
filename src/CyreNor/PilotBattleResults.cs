/*
 * Serializable container for a list of per-pilot battle results; the constructor leaves the list
 * unset.
 */
using ParserFile;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CyreNor
{
    [Serializable]
    public class PilotBattleResults
    {
        public List<PilotBattleResult> BattleResultsList;

        public PilotBattleResults()
        {

        }
    }


}
