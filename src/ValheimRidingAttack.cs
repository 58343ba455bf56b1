/*
 * Defines the BepInEx plugin, which binds every setting to the plugin's config file and splits the
 * four attack-name settings into string sets. It then applies all Harmony patches in the assembly
 * when Enabled is true. Settings and sets are public statics, which the Player patches read
 * directly each frame. LoadConfig must run before PatchAll, since the patched code reads these
 * fields and would otherwise find them null.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ValheimRidingAttack
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class ValheimRidingAttack : BaseUnityPlugin
    {
        /// <summary>
        /// Serves as both the BepInEx plugin id and the Harmony instance id.
        /// </summary>
        public const string PluginGUID = "ch.lanmebex.plugins.valheim.valheimridingattack";
        public const string PluginName = "Valheim Riding Attack";
        public const string PluginVersion = "0.1.2";

        /// <summary>
        /// Read once in Awake to decide whether to patch, and again each frame by the Update patch.
        /// </summary>
        public static ConfigEntry<bool> isEnabled;
        public static ConfigEntry<bool> isDebugging;
        public static ConfigEntry<int> MinimumSkillLevelToPerformPrimaryAttack;
        public static ConfigEntry<int> MinimumSkillLevelToPerformSecondaryAttack;
        public static ConfigEntry<string> PrimaryAttackKey;
        public static ConfigEntry<string> SecondaryAttackKey;
        public static ConfigEntry<string> AttackKey3;
        public static ConfigEntry<string> AttackKey4;
        public static ConfigEntry<bool> enableModMode;
        public static ConfigEntry<string> ListAttacksKey;
        public static ConfigEntry<string> PrimaryAttackNames;
        public static ConfigEntry<string> SecondaryAttackNames;
        public static ConfigEntry<string> Attack3Names;
        public static ConfigEntry<string> Attack4Names;

        private void Awake()
        {
            LoadConfig();
            // With Enabled false at startup, no patch is applied, so neither the attack keys nor
            // the input blocking in SetControls take effect for this run.
            if (isEnabled.Value)
            {
                Harmony harmony = new Harmony(PluginGUID);
                // PatchAll scans this assembly for HarmonyPatch classes, which picks up both
                // Player patches.
                harmony.PatchAll();
            }
        }

        private void LoadConfig()
        {
            // Config.Bind returns the value already in the config file if present and writes the
            // default otherwise; all entries share the Settings section.
            isEnabled = Config.Bind<bool>("Settings", "Enabled", true, "Is plugin enabled?");
            MinimumSkillLevelToPerformPrimaryAttack = Config.Bind<int>("Settings", "MinimumSkillLevelToPerformPrimaryAttack", 10, "The minimum level of riding skill to perform the primary attack.");
            MinimumSkillLevelToPerformSecondaryAttack = Config.Bind<int>("Settings", "MinimumSkillLevelToPerformSecondaryAttack", 20, "The minimum level of riding skill to perform the secondary attack.");
            PrimaryAttackKey = Config.Bind<string>("Settings", "PrimaryAttackKey", "g", "Key to perform a primary attack while riding.");
            SecondaryAttackKey = Config.Bind<string>("Settings", "SecondaryAttackKey", "h", "Key to perform a secondary attack while riding.");
            enableModMode = Config.Bind<bool>("Settings", "enableModMode", false, "Activates a way to find attack on non Lox creatures.");
            ListAttacksKey = Config.Bind<string>("Settings", "ListAttacksKey", "p", "List the attacks of the beast you are riding. (Debug Log)");
            AttackKey3 = Config.Bind<string>("Settings", "AttackKey3", "j", "Key to perform a third attack while riding.");
            AttackKey4 = Config.Bind<string>("Settings", "AttackKey4", "k", "Key to perform a fourth attack while riding.");
            // The defaults name the same items the Update patch looks up by fixed name first.
            PrimaryAttackNames = Config.Bind<string>("Settings", "PrimaryAttackNames", "lox bite", "List of attacks which are used as primary attacks. (comma separated)");
            SecondaryAttackNames = Config.Bind<string>("Settings", "SecondaryAttackNames", "slap", "List of attacks which are used as secondary attacks. (comma separated)");
            Attack3Names = Config.Bind<string>("Settings", "Attack3Names", "", "List of attacks which are used as third attacks. (comma separated)");
            Attack4Names = Config.Bind<string>("Settings", "Attack4Names", "", "List of attacks which are used as fourth attacks. (comma separated)");
            // Must be bound before the loops below, which read it to decide whether to log each
            // parsed name.
            isDebugging = Config.Bind<bool>("Settings", "Debugging", false, "Enable debug output");

            // Splits on commas and semicolons and drops empty pieces before trimming, so "lox
            // bite, slap;;" yields "lox bite" and "slap". A whitespace-only piece like " "
            // survives the split, though, and is added as an empty string. The HashSet ignores
            // repeats.
            foreach (string attack in PrimaryAttackNames.Value.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                PrimaryAttacks.Add(attack.Trim());
                if (isDebugging.Value) Debug.Log("Primary Attack! -> " + attack.Trim());
            }
            foreach (string attack in SecondaryAttackNames.Value.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                SecondaryAttacks.Add(attack.Trim());
                if (isDebugging.Value) Debug.Log("Secondary Attack! -> " + attack.Trim());
            }
            foreach (string attack in Attack3Names.Value.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                ThirdAttacks.Add(attack.Trim());
                if (isDebugging.Value) Debug.Log("Third Attack! -> " + attack.Trim());
            }
            foreach (string attack in Attack4Names.Value.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                FourthAttacks.Add(attack.Trim());
                if (isDebugging.Value) Debug.Log("Fourth Attack! -> " + attack.Trim());
            }
        }

        /// <summary>
        /// Static initializers run before Awake, so the sets exist when LoadConfig fills them; they
        /// are never cleared, and the default string comparer makes matching against item names
        /// case-sensitive.
        /// </summary>
        public static HashSet<string> PrimaryAttacks = new HashSet<string>();
        public static HashSet<string> SecondaryAttacks = new HashSet<string>();
        public static HashSet<string> ThirdAttacks = new HashSet<string>();
        public static HashSet<string> FourthAttacks = new HashSet<string>();
    }
}
