/*
 * Before Player.SetControls runs, sets its attack, secondaryAttack and block arguments to false
 * whenever the player's doodad controller is a valid Sadle, so those inputs are dropped while
 * riding.
 */
using HarmonyLib;

namespace ValheimRidingAttack
{
    [HarmonyPatch(typeof(Player), "SetControls")]
    class Player_SetControls
    {
        static void Prefix(ref Player __instance, ref bool attack, ref bool secondaryAttack, ref bool block)
        {
            IDoodadController m_doodadController = (IDoodadController)Traverse.Create(__instance).Field("m_doodadController").GetValue();

            if (__instance != null && m_doodadController != null && m_doodadController.IsValid())
            {
                // Any other valid controller leaves the inputs untouched.
                if (m_doodadController is Sadle)
                {
                    attack = false;
                    secondaryAttack = false;
                    block = false;
                }
            }
        }
    }
}
