/*
 * While active, forces UIMusicNotif.IsAllowed off every frame, and turns it back on when disabled
 * or destroyed.
 */
using UnityEngine;

namespace Grammarian.UI
{
  public class UIMusicNotifBlocker : MonoBehaviour
  {
      private void OnDisable()
      {
          UIMusicNotif.IsAllowed = true;
      }

      private void OnDestroy()
      {
          UIMusicNotif.IsAllowed = true;
      }

      private void Update()
      {
          //force to block
          UIMusicNotif.IsAllowed = false;
      }
  }
}
