/*
 * Holds an hour and minute pair and tests whether both exactly match a given hour and minute.
 */
using System;

namespace CyreNor
{

    [Serializable]
    public struct CampaignDayTime
    {
        public int Hours;
        public int Minutes;

        public bool CompareTime(int hours, int minutes)
        {
            if (Hours == hours && minutes == Minutes)
                return true;

            return false;
        }

    }

}
