using Rewired;
using CyreNor;
using CyreNor.Events;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class FillImageOnInputAction : MonoBehaviour
{
    [SerializeField] float duration;
    [SerializeField] Image image;

    [ActionIdProperty(typeof(InputConsts.Actions))] public int action;

    public List<EventDef> clearFillEvents;

    float _time;
    bool _newCount;

    // Start is called before the first frame update
    void Start()
    {
        foreach (EventDef e in clearFillEvents)
        {
            EventAggregator.Listen(this, e, Clear);
        }
    }

    private void Reset()
    {
        image = GetComponent<Image>();
    }

    // Update is called once per frame
    void Update()
    {
        if (action < 0) return;

        if (BrInput.Player.GetButtonDown(action))
        {
            _newCount = true;
        }

        if (_newCount)
        {
            _time = (float)BrInput.Player.GetButtonTimePressed(action);
            image.fillAmount = _time / duration;
        }
    }

    void Clear()
    {
        _newCount = false;
        _time = 0;
        image.fillAmount = 0;
    }
}
