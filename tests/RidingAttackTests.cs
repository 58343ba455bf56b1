/*
 * Tests the riding-attack plug-in end to end, using the stubs as the game, loader and engine. Each
 * test runs in its own temporary working directory. It can write a config file there, then invoke
 * the plug-in's private Awake through reflection, mount the player on a creature whose inventory
 * it fills, and play frames. Each frame presses keys and calls SetControls and Update. Console
 * output, where the stub Debug.Log writes, is captured so the logged lines can be compared.
 * Dispose undoes the static state that Load and the tests change, so Load must come first in every
 * test and Ride may be repeated to swap the mount.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;
using Plugin = ValheimRidingAttack.ValheimRidingAttack;

// Harmony patches and the plug-in's static settings outlive a test, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValheimRidingAttack.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so the constructor and Dispose bracket every
    /// single test.
    /// </summary>
    public class RidingAttackTests : IDisposable
    {
        // An item of this name is not a weapon.
        private const string Food = "food";

        /// <summary>
        /// Keeps the real console writer so that Dispose can put it back after the constructor
        /// redirects output into log.
        /// </summary>
        private readonly TextWriter console = Console.Out;
        private readonly StringWriter log = new StringWriter();
        /// <summary>
        /// A fresh folder per test means no config file is left over from an earlier test.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;
        private readonly Player player = new Player { m_name = "Player" };

        public RidingAttackTests()
        {
            // The BaseUnityPlugin stub opens its config at a relative path, so this places the
            // file inside this test's folder.
            Environment.CurrentDirectory = folder;
            Console.SetOut(log);
            Player.m_localPlayer = player;
        }

        public void Dispose()
        {
            Console.SetOut(console);
            // Removes every patch made under the plug-in's id, so the next test's Load patches a
            // Player with none still applied.
            new Harmony(Plugin.PluginGUID).UnpatchAll(Plugin.PluginGUID);
            // These static lists are filled by Awake. Clearing them lets the next Load start from
            // empty lists.
            Plugin.PrimaryAttacks.Clear();
            Plugin.SecondaryAttacks.Clear();
            Plugin.ThirdAttacks.Clear();
            Plugin.FourthAttacks.Clear();
            InventoryGui.m_visible = false;
            Minimap.m_open = false;
            // Moves out of the folder before deleting it, since it is still the current directory.
            Environment.CurrentDirectory = Path.GetTempPath();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// This is the same relative path the BaseUnityPlugin stub builds, resolved against the
        /// test folder.
        /// </summary>
        private string ConfigPath => Path.Combine(folder, "BepInEx", "config", Plugin.PluginGUID + ".cfg");

        // Writes the given settings to the config file, then loads the plug-in as the loader and the engine do.
        private void Load(params string[] settings)
        {
            // With no settings, no file is written, so Load behaves like a first run that only
            // sees defaults.
            if (settings.Length > 0)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
                // Every setting goes under one [Settings] section.
                File.WriteAllLines(ConfigPath, ["[Settings]", .. settings]);
            }
            // A new plug-in object each time: its constructor opens the config and Awake binds the
            // settings.
            typeof(Plugin).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new Plugin(), null);
        }

        private void Ride(float skill, params string[] items)
        {
            Humanoid creature = new Humanoid { m_name = "Creature" };
            foreach (string item in items)
                creature.GetInventory().AddItem(new ItemDrop.ItemData { m_shared = { m_name = item, m_weapon = item != Food } });
            // Calling Ride again replaces the skill and the mount, which lets one test try several
            // setups.
            player.GetSkills().SetSkillLevel(Skills.SkillType.Ride, skill);
            player.StartDoodadControl(new Sadle(creature));
        }

        // Plays one frame with the keys down and returns what it logged.
        private string[] Frame(params string[] keys)
        {
            // Empties the captured output so that only this frame's lines are returned.
            log.GetStringBuilder().Clear();
            Input.KeysDown = new HashSet<string>(keys);
            // mouse0, mouse1 and mouse2 stand for attack, secondary attack and block, as in the
            // example host.
            player.SetControls(Input.KeysDown.Contains("mouse0"), Input.KeysDown.Contains("mouse1"), Input.KeysDown.Contains("mouse2"));
            player.Update();
            // Empty entries are dropped, so a frame that logs nothing gives an empty array.
            return log.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public void FirstLoadWritesEveryDefaultWithItsDescription()
        {
            Load();

            string config = File.ReadAllText(ConfigPath);
            Assert.Contains("## Is plugin enabled?" + Environment.NewLine + "Enabled = True", config);
            Assert.Contains("## List of attacks which are used as secondary attacks. (comma separated)" + Environment.NewLine + "SecondaryAttackNames = slap", config);
            Assert.Contains("Debugging = False", config);
            // The default primary list holds just "lox bite", and the default Attack3Names gives
            // no names.
            Assert.Equal(["lox bite"], Plugin.PrimaryAttacks);
            Assert.Empty(Plugin.ThirdAttacks);
        }

        [Fact]
        public void UserValuesAreReadAndNamesSplitTrimmed()
        {
            Load("PrimaryAttackKey = x", "PrimaryAttackNames = bite; tail ,, horn", "Attack4Names = claw,");

            Assert.Equal("x", Plugin.PrimaryAttackKey.Value);
            // Both ';' and ',' separate names, each name is trimmed and empty ones are dropped;
            // "claw," gives only claw.
            Assert.Equal(["bite", "tail", "horn"], Plugin.PrimaryAttacks);
            Assert.Equal(["claw"], Plugin.FourthAttacks);
        }

        [Fact]
        public void DisabledPatchesNothing()
        {
            Load("Enabled = false");
            Ride(25, "lox bite");

            // When disabled, the mouse attack still goes through and the g key does nothing.
            Assert.Equal(["Player attacks with no weapon"], Frame("mouse0"));
            Assert.Empty(Frame("g"));
        }

        [Fact]
        public void SaddleDropsMouseAttackAndBlock()
        {
            Load();
            // Before mounting, the three mouse keys act normally; once riding, all three are
            // swallowed.
            Assert.Equal(["Player attacks with no weapon", "Player secondary attacks with no weapon", "Player blocks"], Frame("mouse0", "mouse1", "mouse2"));

            Ride(25, "lox bite");
            Assert.Empty(Frame("mouse0", "mouse1", "mouse2"));
        }

        [Fact]
        public void ListKeyLogsEachWeaponOnly()
        {
            Load();
            Ride(0, "lox bite", Food, "slap");

            // Food is skipped, the order of the inventory is kept, and a ride skill of 0 does not
            // stop the listing.
            Assert.Equal(["Item -> lox bite", "Item -> slap"], Frame("p"));
        }

        [Fact]
        public void NothingHappensWhenNotRiding()
        {
            Load();

            // Without a mount, neither the list key nor the attack key logs anything.
            Assert.Empty(Frame("p", "g"));
        }

        [Fact]
        public void PrimaryKeyAttacksWithLoxBite()
        {
            Load();
            Ride(10, "slap", "lox bite");

            // lox bite is second in the inventory but is still chosen by its name.
            Assert.Equal(["Creature attacks with lox bite"], Frame("g"));
        }

        [Fact]
        public void AttacksWaitForSkillAndClosedInventoryAndMap()
        {
            Load("enableModMode = true");
            Ride(9, "lox bite", "slap", "tail");
            // Skill 9 is below the primary threshold of 10, so g does nothing.
            Assert.Empty(Frame("g"));

            // Primary threshold reached, secondary not: the third key uses the secondary threshold.
            Ride(10, "lox bite", "slap", "tail");
            // At skill 10 the primary key would work, but h and j both need 20.
            Assert.Empty(Frame("h"));
            Assert.Empty(Frame("j"));

            Ride(20, "lox bite", "slap", "tail");
            // At skill 20, an open inventory blocks the attack, and so does an open map.
            InventoryGui.m_visible = true;
            Assert.Empty(Frame("g"));
            InventoryGui.m_visible = false;
            Minimap.m_open = true;
            Assert.Empty(Frame("h"));
        }

        [Fact]
        public void WithoutModModeOnlyTheFixedNamesAreFound()
        {
            Load();
            Ride(25, "horn", "tail", "claw");

            // None of horn, tail or claw is a fixed name, so the creature attacks with no weapon
            // at all.
            Assert.Equal(["Creature attacks with no weapon"], Frame("g"));
            Assert.Equal(["Creature attacks with no weapon"], Frame("h"));
            Assert.Equal(["Creature attacks with no weapon"], Frame("j"));
            Assert.Equal(["Creature attacks with no weapon"], Frame("k"));
        }

        [Fact]
        public void ModModePrimaryTakesListedNameElseLastWeapon()
        {
            Load("enableModMode = true", "PrimaryAttackNames = horn");
            Ride(25, "horn", "tail", Food);
            Assert.Equal(["Creature attacks with horn"], Frame("g"));

            Ride(25, "tail", "claw", Food);
            // Without a listed name the primary falls back to the last weapon: Food is not a
            // weapon, so claw.
            Assert.Equal(["Creature attacks with claw"], Frame("g"));
        }

        [Fact]
        public void SecondaryKeyAttacksWithSlap()
        {
            Load();
            Ride(20, "lox bite", "slap");

            Assert.Equal(["Creature attacks with slap"], Frame("h"));
        }

        [Fact]
        public void ModModeSecondaryTakesListedNameAmongFirstTwoWeaponsElseSecond()
        {
            Load("enableModMode = true", "SecondaryAttackNames = horn");
            // The weapons are tail and horn, so horn is the second weapon and matches the listed
            // name.
            Ride(25, "tail", Food, "horn");
            Assert.Equal(["Creature attacks with horn"], Frame("h"));

            Ride(25, "tail", "claw", "horn");
            // Here horn is the third weapon, outside the first two, so the second weapon, claw, is
            // used.
            Assert.Equal(["Creature attacks with claw"], Frame("h"));
        }

        [Fact]
        public void ModModeThirdAndFourthTakeListedNameElseTheirWeapon()
        {
            // The weapons are tail, claw, horn, wing and fin. The third key finds the listed tail;
            // "none" is not present, so the fourth key takes the fourth weapon, wing.
            Load("enableModMode = true", "Attack3Names = tail", "Attack4Names = none");
            Ride(25, "tail", Food, "claw", "horn", "wing", "fin");

            Assert.Equal(["Creature attacks with tail"], Frame("j"));
            Assert.Equal(["Creature attacks with wing"], Frame("k"));
        }

        [Fact]
        public void OneAttackAFramePrimaryWins()
        {
            Load("enableModMode = true");
            Ride(25, "lox bite", "slap", "tail", "claw");

            // Only one attack fires per frame, in the order g, h, j, k; dropping the winning key
            // each time moves to the next.
            Assert.Equal(["Creature attacks with lox bite"], Frame("g", "h", "j", "k"));
            Assert.Equal(["Creature attacks with slap"], Frame("h", "j", "k"));
            Assert.Equal(["Creature attacks with tail"], Frame("j", "k"));
        }

        [Fact]
        public void DebuggingLogsEachAttack()
        {
            Load("Debugging = true", "enableModMode = true");
            Ride(25, "lox bite", "slap", "tail", "claw");

            // With Debugging on, each attack is followed by a line naming its slot and weapon.
            Assert.Equal(["Creature attacks with lox bite", "Primary Attack! -> lox bite"], Frame("g"));
            Assert.Equal(["Creature attacks with slap", "Secondary Attack! -> slap"], Frame("h"));
            Assert.Equal(["Creature attacks with tail", "Third Attack! -> tail"], Frame("j"));
            Assert.Equal(["Creature attacks with claw", "Fourth Attack! -> claw"], Frame("k"));
        }
    }
}
