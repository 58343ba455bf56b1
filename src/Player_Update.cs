/*
 * After every Player.Update, reads the player's doodad controller and, when the plugin is enabled
 * and that controller is a valid Sadle, polls configured keys for that frame. One key logs the
 * names of the weapon items held by the saddle's character. Four attack keys sit in an else-if
 * chain, so at most one fires per frame. Each one passes a gate on the local player's Ride skill,
 * picks an item from that character's inventory, equips it and starts an attack. Item choice and
 * all settings come from static config fields and name sets of ValheimRidingAttack, filled before
 * patching.
 */
using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ValheimRidingAttack
{
    [HarmonyPatch(typeof(Player), "Update")]
    class Player_Update
    {

        /// <summary>
        /// Runs after the game's own Update has finished for this frame.
        /// </summary>
        static void Postfix(ref Player __instance)
        {


            // Checked every frame, so turning Enabled off at runtime stops the keys here; the
            // SetControls patch does not read this flag.
            if (ValheimRidingAttack.isEnabled.Value)
            {
                // Read by field name through Traverse; a null or invalid controller skips all key
                // handling.
                IDoodadController m_doodadController = (IDoodadController)Traverse.Create(__instance).Field("m_doodadController").GetValue();

                if (m_doodadController != null && m_doodadController.IsValid())
                {
                    if (m_doodadController is Sadle)
                    {
                        // GetKeyDown is true only in the frame the key goes down, so holding a key
                        // fires once; this check stands outside the attack chain below, so listing
                        // and attacking can happen in the same frame.
                        if (Input.GetKeyDown(ValheimRidingAttack.ListAttacksKey.Value))
                        {
                            Sadle m_sadle = m_doodadController as Sadle;
                            // The saddle's character; its inventory, not the player's, is listed
                            // and used below.
                            Character m_character = m_sadle.GetCharacter();
                            Humanoid m_humanoid = m_character as Humanoid;

                            // Inventory read by field name from the saddle's character cast to
                            // Humanoid.
                            Inventory m_inventory = (Inventory)Traverse.Create(m_humanoid).Field("m_inventory").GetValue();
                            List<ItemDrop.ItemData> items = m_inventory.GetAllItems();

                            foreach (ItemDrop.ItemData item in items)
                            {
                                if (item.IsWeapon())
                                {
                                    // Logged whether or not Debugging is on, unlike the attack
                                    // messages; the names shown are the values to put in the
                                    // AttackNames settings.
                                    Debug.Log("Item -> " + item?.m_shared.m_name);


                                }

                            }
                        }

                        // The four attack keys form one else-if chain in the order primary,
                        // secondary, third, fourth, so if two go down in the same frame only the
                        // earlier one acts. Each branch is skipped while the inventory screen or
                        // minimap is open.
                        if (Input.GetKeyDown(ValheimRidingAttack.PrimaryAttackKey.Value))
                        {
                            if (!InventoryGui.IsVisible() && !Minimap.IsOpen())
                            {
                                // The skill gate reads Player.m_localPlayer, not __instance; with
                                // the default minimum of 10, a Ride level of 9.5 fails and 10
                                // passes.
                                if (Player.m_localPlayer != null && Player.m_localPlayer.GetSkills() != null && Player.m_localPlayer.GetSkills().GetSkillLevel(Skills.SkillType.Ride) >= ValheimRidingAttack.MinimumSkillLevelToPerformPrimaryAttack.Value)
                                {
                                    // Perform Primary Attack
                                    Sadle m_sadle = m_doodadController as Sadle;
                                    Character m_character = m_sadle.GetCharacter();
                                    Humanoid m_humanoid = m_character as Humanoid;

                                    Inventory m_inventory = (Inventory)Traverse.Create(m_humanoid).Field("m_inventory").GetValue();
                                    List<ItemDrop.ItemData> items = m_inventory.GetAllItems();
                                    // First choice is the inventory item looked up by the fixed
                                    // name "lox bite"; the config set is consulted only when that
                                    // lookup gives null and mod mode is on.
                                    ItemDrop.ItemData item = m_inventory.GetItem("lox bite");

                                    if (item == null && ValheimRidingAttack.enableModMode.Value)
                                    {
                                        // Find config attack
                                        ItemDrop.ItemData lastWeapon = null;
                                        // Scans weapons in inventory order without breaking: a
                                        // match against PrimaryAttacks overwrites item, so the
                                        // last matching weapon wins, and lastWeapon ends as the
                                        // last weapon overall. Example: weapons [A, B, C] with set
                                        // {B} picks B; with an empty set it picks C.
                                        foreach (ItemDrop.ItemData weaponItem in items)
                                        {
                                            if (weaponItem.IsWeapon())
                                            {
                                                if (ValheimRidingAttack.PrimaryAttacks.Contains(weaponItem.m_shared.m_name))
                                                {
                                                    item = weaponItem;
                                                }
                                                lastWeapon = weaponItem;
                                            }
                                        }
                                        // If the inventory holds no weapon, item stays null here.
                                        if (item == null)
                                            item = lastWeapon;
                                    }

                                    // Equips the chosen item on the saddle's character, then
                                    // starts an attack with no target; both calls run even when
                                    // item is null.
                                    m_humanoid.EquipItem(item, false);
                                    m_character.StartAttack(null, false);



                                    // item?. keeps the log from throwing when no item was found.
                                    if (ValheimRidingAttack.isDebugging.Value)
                                        Debug.Log("Primary Attack! -> " + item?.m_shared.m_name);
                                }
                            }

                        }
                        else if (Input.GetKeyDown(ValheimRidingAttack.SecondaryAttackKey.Value))
                        {
                            if (!InventoryGui.IsVisible() && !Minimap.IsOpen())
                            {
                                // Same gate as the primary key, but against the secondary minimum,
                                // which defaults to 20.
                                if (Player.m_localPlayer != null && Player.m_localPlayer.GetSkills() != null && Player.m_localPlayer.GetSkills().GetSkillLevel(Skills.SkillType.Ride) >= ValheimRidingAttack.MinimumSkillLevelToPerformSecondaryAttack.Value)
                                {
                                    // Perform Secondary Attack
                                    Sadle m_sadle = m_doodadController as Sadle;
                                    Character m_character = m_sadle.GetCharacter();
                                    Humanoid m_humanoid = m_character as Humanoid;

                                    Inventory m_inventory = (Inventory)Traverse.Create(m_humanoid).Field("m_inventory").GetValue();
                                    List<ItemDrop.ItemData> items = m_inventory.GetAllItems();

                                    // The fixed first choice for this key is the item named
                                    // "slap".
                                    ItemDrop.ItemData item = m_inventory.GetItem("slap");
                                    if (item == null && ValheimRidingAttack.enableModMode.Value)
                                    {
                                       // Find config attack
                                        int weaponCount = 1;
                                        ItemDrop.ItemData lastWeapon = null;
                                        // weaponCount counts weapons only, starting at 1, and the
                                        // loop breaks on the second weapon. So only the first two
                                        // weapons are matched against SecondaryAttacks, and
                                        // lastWeapon is the second weapon. Example: weapons [A, B,
                                        // C] with set {C} never reach C and pick B; one weapon and
                                        // no match leave item null.
                                        foreach (ItemDrop.ItemData weaponItem in items)
                                        {
                                            if (weaponItem.IsWeapon())
                                            {
                                                if (ValheimRidingAttack.SecondaryAttacks.Contains(weaponItem.m_shared.m_name))
                                                {
                                                    item = weaponItem;
                                                }
                                                // The match test above runs before this break, so
                                                // the second weapon can still be picked by name.
                                                if (weaponCount == 2) {
                                                    lastWeapon = weaponItem;
                                                    break;
                                                }
                                                weaponCount++;
                                            }
                                        }
                                        if (item == null)
                                            item = lastWeapon;
                                    }

                                    m_humanoid.EquipItem(item, false);
                                    m_character.StartAttack(null, false);



                                    if (ValheimRidingAttack.isDebugging.Value)
                                        Debug.Log("Secondary Attack! -> " + item?.m_shared.m_name);
                                }
                            }

                        }
                        else if (Input.GetKeyDown(ValheimRidingAttack.AttackKey3.Value))
                        {
                            if (!InventoryGui.IsVisible() && !Minimap.IsOpen())
                            {
                                // Keys 3 and 4 reuse the secondary-attack minimum skill level;
                                // there is no separate setting for them.
                                if (Player.m_localPlayer != null && Player.m_localPlayer.GetSkills() != null && Player.m_localPlayer.GetSkills().GetSkillLevel(Skills.SkillType.Ride) >= ValheimRidingAttack.MinimumSkillLevelToPerformSecondaryAttack.Value)
                                {
                                    // Perform Third Attack
                                    Sadle m_sadle = m_doodadController as Sadle;
                                    Character m_character = m_sadle.GetCharacter();
                                    Humanoid m_humanoid = m_character as Humanoid;

                                    Inventory m_inventory = (Inventory)Traverse.Create(m_humanoid).Field("m_inventory").GetValue();
                                    List<ItemDrop.ItemData> items = m_inventory.GetAllItems();
                                    
                                    // This key has no fixed-name lookup: item starts null, so with
                                    // mod mode off nothing is searched and null reaches EquipItem.
                                    ItemDrop.ItemData item = null;
                                    if (item == null && ValheimRidingAttack.enableModMode.Value)
                                    {
                                        // Find config attack
                                        int weaponCount = 1;
                                        ItemDrop.ItemData lastWeapon = null;
                                        // Same scan as the secondary key, but it stops at the
                                        // third weapon, so ThirdAttacks is matched against the
                                        // first three weapons and the fallback is the third
                                        // weapon.
                                        foreach (ItemDrop.ItemData weaponItem in items)
                                        {
                                            if (weaponItem.IsWeapon())
                                            {
                                                if (ValheimRidingAttack.ThirdAttacks.Contains(weaponItem.m_shared.m_name))
                                                {
                                                    item = weaponItem;
                                                }
                                                if (weaponCount == 3)
                                                {
                                                    lastWeapon = weaponItem;
                                                    break;
                                                }
                                                weaponCount++;
                                            }
                                        }
                                        // Fewer than three weapons and no match leave item null.
                                        if (item == null)
                                            item = lastWeapon;
                                    }

                                    m_humanoid.EquipItem(item, false);
                                    m_character.StartAttack(null, false);



                                    if (ValheimRidingAttack.isDebugging.Value)
                                        Debug.Log("Third Attack! -> " + item?.m_shared.m_name);
                                }
                            }

                        }
                        else if (Input.GetKeyDown(ValheimRidingAttack.AttackKey4.Value))
                        {
                            if (!InventoryGui.IsVisible() && !Minimap.IsOpen())
                            {
                                // Gated by the secondary minimum, like key 3.
                                if (Player.m_localPlayer != null && Player.m_localPlayer.GetSkills() != null && Player.m_localPlayer.GetSkills().GetSkillLevel(Skills.SkillType.Ride) >= ValheimRidingAttack.MinimumSkillLevelToPerformSecondaryAttack.Value)
                                {
                                    // Perform Fourth Attack
                                    Sadle m_sadle = m_doodadController as Sadle;
                                    Character m_character = m_sadle.GetCharacter();
                                    Humanoid m_humanoid = m_character as Humanoid;

                                    Inventory m_inventory = (Inventory)Traverse.Create(m_humanoid).Field("m_inventory").GetValue();
                                    List<ItemDrop.ItemData> items = m_inventory.GetAllItems();

                                    ItemDrop.ItemData item = null;
                                    // Since item is always null here, this is only a mod-mode
                                    // check.
                                    if (item == null && ValheimRidingAttack.enableModMode.Value)
                                    {
                                        // Find config attack
                                        int weaponCount = 1;
                                        ItemDrop.ItemData lastWeapon = null;
                                        // The scan is limited to the first four weapons, which are
                                        // matched against FourthAttacks, with the fourth weapon as
                                        // fallback; weapons [A, B, C] and no match give null, as
                                        // the fourth is never reached.
                                        foreach (ItemDrop.ItemData weaponItem in items)
                                        {
                                            if (weaponItem.IsWeapon())
                                            {
                                                if (ValheimRidingAttack.FourthAttacks.Contains(weaponItem.m_shared.m_name))
                                                {
                                                    item = weaponItem;
                                                }
                                                if (weaponCount == 4)
                                                {
                                                    lastWeapon = weaponItem;
                                                    break;
                                                }
                                                weaponCount++;
                                            }
                                        }
                                        if (item == null)
                                            item = lastWeapon;
                                    }

                                    // Same equip-then-attack step as the other keys.
                                    m_humanoid.EquipItem(item, false);
                                    m_character.StartAttack(null, false);

                                    if (ValheimRidingAttack.isDebugging.Value)
                                        Debug.Log("Fourth Attack! -> " + item?.m_shared.m_name);
                                }
                            }

                        }
                    }
                }
            }
        }
    }
}
