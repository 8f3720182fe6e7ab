/*
 * Keeps flight time and player input time on an object that survives scene loads, updating them
 * from two optional input fields when editing ends. Empty text resets a value to a fixed default,
 * and unparsable text leaves it unchanged.
 */
using UnityEngine;
using UnityEngine.UI;
using CyreNor;

public class PersistData : MonoBehaviour
{
    public float FlightTimeInSeconds = 2.3f;
    public int PlayerInputTimeInSeconds = 30;


    public  InputField flightTimeInput;
    public InputField inputTimeInput;

    private void Start()
    {
        DontDestroyOnLoad(gameObject);

        if (flightTimeInput)
            flightTimeInput.onEndEdit.AddListener(a =>  { ChangeFlightTime(flightTimeInput); });

        if (inputTimeInput)
            inputTimeInput.onEndEdit.AddListener(a => { ChangePlayerInputTime(inputTimeInput); });
    }

    void ChangeFlightTime(InputField input)
    {
        if (input.text.Length > 0)
        {
            float parsed;
            if (float.TryParse(input.text, out parsed))
                FlightTimeInSeconds = parsed;
        }
        else if(input.text.Length == 0)
        {
            // Empty input gives 2, not the 2.3 initial value.
            FlightTimeInSeconds = 2;
        }
    }

    void ChangePlayerInputTime(InputField input)
    {
        if (input.text.Length > 0)
        {
            int parsed;
            if (int.TryParse(input.text, out parsed))
                PlayerInputTimeInSeconds = parsed;
        }
        else if (input.text.Length == 0)
        {
            PlayerInputTimeInSeconds = 15;
        }
    }



}
