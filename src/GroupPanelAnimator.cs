/*
 * Slides a panel between extended (local y 0) and retracted (local y minus its own height).
 * AnimateToggle flips the state and tweens there, ignoring calls mid-tween. Outside a tween,
 * OnRenderObject snaps the panel to the position for its current state.
 */
using UnityEngine;
using DG.Tweening;

public class GroupPanelAnimator : MonoBehaviour
{
    [Header("Animation Options")]
    [SerializeField]
    private float animationSpeed = 0.35f;

    private RectTransform _groupPanelRect;

    public bool _isActive;
    private int _direction;

    private bool _isTweening;

    // Start is called before the first frame update
    void Start()
    {
        _groupPanelRect = GetComponent<RectTransform>();
        _isTweening = false;
        // Overrides any serialized value, so the panel always starts extended.
        _isActive = true;
    }

    private void OnRenderObject()
    {
        if (!_isTweening)
        {
            // Keeps the position in step with the state, for example after the rect's height
            // changes.
            ResetHeight();
        }
    }

    // extend or retract the panel
    public void AnimateToggle()
    {
        if(!_isTweening)
        {
            _isActive = !_isActive;

            _direction = ((_isActive) ? 1 : -1);

            _isTweening = true;

            if (_isActive)
            {
                _groupPanelRect.DOLocalMoveY(0f, animationSpeed).OnComplete(() =>
                {
                    _isTweening = false;
                });
            }
            else
            {
                _groupPanelRect.DOLocalMoveY((-1f * _groupPanelRect.rect.height), animationSpeed).OnComplete(() =>
                {
                    _isTweening = false;
                });
            }
        }
    }

    public void ResetHeight()
    {
        if(_groupPanelRect != null)
        {
            // Stops any running tween on the rect before the position is written directly.
            _groupPanelRect.DOKill();

            _isTweening = false;

            Vector3 temp = _groupPanelRect.localPosition;

            if (_isActive)
            {         
                temp.y = 0f;               
            }
            else
            {              
                temp.y = (-1f * _groupPanelRect.rect.height);
            }

            _groupPanelRect.localPosition = temp;
        }
    }
}
