/*
 * Sets the sprite sorting order from world height each frame so that lower objects draw in front
 * of higher ones. The second class also covers inactive children and sorting groups.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Grammarian.Gameplay {
[RequireComponent(typeof(SpriteRenderer))]
public class PositionOrder : MonoBehaviour {
    public float multiplier;

    protected List<SpriteRenderer> m_renderers;


    protected virtual void Awake() {
        // Collected once, and only from active children, so renderers activated or added later
        // keep their old order.
        m_renderers = new List<SpriteRenderer>(GetComponentsInChildren<SpriteRenderer>());
    }


    protected virtual void Update() {
        if (m_renderers == null) return;

        int sortingOrder = CalculateOrder();
        foreach(var renderer in m_renderers) {
            renderer.sortingOrder = sortingOrder;
        }
    }


    protected int CalculateOrder() {
        // The cast truncates toward zero: y 2.5 with multiplier 100 gives -250 and y -1 gives 100,
        // so lower positions get a higher order.
        return (int)-(transform.position.y * multiplier);
    }
}


[RequireComponent(typeof(SpriteRenderer))]
public class PositionOrderII : PositionOrder {
    private List<SortingGroup> m_sortingGroups;


    protected override void Awake() {
        m_renderers = new List<SpriteRenderer>(GetComponentsInChildren<SpriteRenderer>(true));
        m_sortingGroups = new List<SortingGroup>(GetComponentsInChildren<SortingGroup>(true));
    }


    protected override void Update() {
        int sortingOrder = CalculateOrder();

        if (m_renderers != null) {
            foreach(var renderer in m_renderers) {
                renderer.sortingOrder = sortingOrder;
            }
        }

        if (m_sortingGroups != null) {
            foreach(var group in m_sortingGroups) {
                group.sortingOrder = sortingOrder;
            }
        }
    }
}
}
