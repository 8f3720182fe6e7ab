/*
 * Moves a set of objects upward by their own distances with DOTween, then snaps them back so the
 * motion can run again.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class RecyclingDOTweener : MonoBehaviour
{
    public List<Items> items;
    public float moveDuration;
    private List<Vector3> startPositions;
    public bool moveOnStart;
    private bool allowMove;

    void Start()
    {
        // Positions are recorded once, in list order, and ResetPos restores them by index, so the
        // list must keep its order.
        startPositions = new List<Vector3>();
        foreach (var item in items)
        {
            startPositions.Add(item.itemGameObject.transform.position);
        }

        allowMove = true;

        if (moveOnStart)
        {
            Move();
        }
    }

    void ResetPos()
    {
        for (int i = 0; i < items.Count; i++)
        {
            items[i].itemGameObject.transform.position = startPositions[i];
        }

        allowMove = true;
    }

    public void Move()
    {
        if (!allowMove)
        {
            return;
        }

        // Blocks further calls until a tween finishes and ResetPos clears the flag.
        allowMove = false;
        for (int i = 0; i < items.Count; i++)
        {
            // Each item rises from its current local height; for example, y 2 with a distance of 3
            // ends at 5.
            items[i].itemGameObject.transform.DOLocalMoveY(items[i].itemGameObject.transform.localPosition.y + items[i].itemMoveDistance, moveDuration).SetLoops(1)
                .OnComplete(ResetPos);
        }
    }


    [System.Serializable]
    public struct Items
    {
        public GameObject itemGameObject;
        public float itemMoveDistance;
    }
}
