/*
 * The slowdown item can be used only while a gameplay canvas is present.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Grammarian.UI;

namespace Grammarian.Gameplay {
public class InvSlowdown : Inventory {
    public SlowdownEntity slowdownEntity;


    public override bool ApplyEffects() {
        if (FindObjectOfType<CanvasGameplay>() != null) {
            SlowdownEntity entity = FindObjectOfType<SlowdownEntity>();

            // A running slowdown is lengthened by the prefab's duration instead of a second one
            // being spawned; only when none exists is the prefab instantiated.
            if (entity != null) {
                entity.duration += slowdownEntity.duration;
            }
            else {
                Instantiate(slowdownEntity);
            }

            return true;
        }

        return false;
    }
}
}
