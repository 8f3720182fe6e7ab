using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Calls onFinish once, delay seconds of scaled game time after Start.
/// </summary>
public class Delay : MonoBehaviour
{

    public float delay = 1;
    public UnityEvent onFinish;

    // Start is called before the first frame update
    void Start()
    {
        // Uses scaled time, so a time scale of zero holds the callback back.
        Timer.Start(OnTimerFinish, delay);
    }

    public void OnTimerFinish()
    {

        if (onFinish != null)
        {
            onFinish.Invoke();
        }
    }
}
