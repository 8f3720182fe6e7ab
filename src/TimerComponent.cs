/*
 * Forwards each Unity frame update to Timer.Update, ticking pending timers.
 */
using UnityEngine;

public class TimerComponent : MonoBehaviour
{
    void Update()
    {
        Timer.Update();
    }
}
