/*
 * Serializable pair of a Rewired player id and action id, chosen in the inspector through
 * Rewired's id attributes, that reports whether that action's button went down this frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Rewired;

namespace Grammarian.InputSystem
{
    [System.Serializable]
    public struct RewiredPlayerAction
    {
        [PlayerIdProperty(typeof(RewiredConsts.Player))]
        public int playerID;
        [ActionIdProperty(typeof(RewiredConsts.Action))]
        public int actionID;

        public bool IsButtonDown()
        {
            try
            {
                // A negative player id, or an action id of 0 or less, is treated as unbound and
                // never fires.
                if(playerID < 0 || actionID <= 0)
                {
                    return false;
                }
                // The system player is checked as well, so input mapped there fires for any
                // playerID; any exception gives false.
                return ReInput.players.SystemPlayer.GetButtonDown(actionID) || ReInput.players.GetPlayer(playerID).GetButtonDown(actionID);
            }
            catch
            {
                //do nothing
            }
            return false;
        }
    }
}
