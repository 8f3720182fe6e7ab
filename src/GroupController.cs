/*
 * Handles previous and next group selection by nudging the group container sideways and back.
 * Because GetGroup returns false, every SelectGroup call ends in ShakeAnimation, and
 * currentGroupID is not changed here.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class GroupController : MonoBehaviour
{
    [Space(10)]
    public int currentGroupID = 1;

    [SerializeField]
    private GameObject groupContainer;

    [Header("Animation Options")]
    [SerializeField]
    private float shakeTime;
    [SerializeField]
    private float shakeDistance;

    private int _direction;

    private bool _isTweening;

    public void SelectPrevious() {
        SelectGroup(currentGroupID - 1);
    }

    public void SelectNext() {
        SelectGroup(currentGroupID + 1);
    }

    public void SelectGroup(int targetGroupID) {
        if(!GetGroup(targetGroupID))
        {
            ShakeAnimation(currentGroupID, targetGroupID);
        }
    }

    bool GetGroup(int groupID)
    {
        return false;
    }


    void ShakeAnimation(int current, int target)
    {
        // use direction to make tween move left or right
        _direction = ((current < target) ? -1 : 1);

        // Calls made while a shake is running are ignored, so shakes never overlap.
        if(!_isTweening)
        {
            _isTweening = true;

            groupContainer.GetComponent<RectTransform>().DOLocalMoveX(shakeDistance * _direction, shakeTime).OnComplete(()=>
            {
                // callback to bring it back
                groupContainer.GetComponent<RectTransform>().DOLocalMoveX(0f, shakeTime).OnComplete(()=>
                {
                    // Cleared only after the return tween, which puts the container back at local
                    // x 0.
                    _isTweening = false;
                });
            });
        }
        
    }
}
