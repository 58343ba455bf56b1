// Stands in for the game's classes that the plug-in uses: plain stand-ins that let it run.
// Characters report what they do through Debug.Log.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character
{
    public string m_name;
    protected ItemDrop.ItemData m_currentWeapon;

    public bool StartAttack(Character target, bool secondaryAttack)
    {
        Debug.Log(m_name + (secondaryAttack ? " secondary attacks" : " attacks") + " with " + (m_currentWeapon?.m_shared.m_name ?? "no weapon"));
        return true;
    }
}

public class Humanoid : Character
{
    private Inventory m_inventory = new Inventory();

    public Inventory GetInventory()
    {
        return m_inventory;
    }

    public void EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects)
    {
        if (item != null && m_inventory.GetAllItems().Contains(item))
            m_currentWeapon = item;
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    private IDoodadController m_doodadController;
    private Skills m_skills = new Skills();

    public Skills GetSkills()
    {
        return m_skills;
    }

    public void StartDoodadControl(IDoodadController controller)
    {
        m_doodadController = controller;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetControls(bool attack, bool secondaryAttack, bool block)
    {
        if (attack)
            StartAttack(null, false);
        if (secondaryAttack)
            StartAttack(null, true);
        if (block)
            Debug.Log(m_name + " blocks");
    }

    // Called every frame; the plug-in adds its work after it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
    }
}

public interface IDoodadController
{
    bool IsValid();
}

public class Sadle : IDoodadController
{
    private Character m_character;

    public Sadle(Character character)
    {
        m_character = character;
    }

    public Character GetCharacter()
    {
        return m_character;
    }

    public bool IsValid()
    {
        return m_character != null;
    }
}

public class Inventory
{
    private List<ItemDrop.ItemData> m_items = new List<ItemDrop.ItemData>();

    public void AddItem(ItemDrop.ItemData item)
    {
        m_items.Add(item);
    }

    public List<ItemDrop.ItemData> GetAllItems()
    {
        return m_items;
    }

    public ItemDrop.ItemData GetItem(string name)
    {
        return m_items.Find(item => item.m_shared.m_name == name);
    }
}

public class ItemDrop
{
    public class ItemData
    {
        public SharedData m_shared = new SharedData();

        public bool IsWeapon()
        {
            return m_shared.m_weapon;
        }

        public class SharedData
        {
            public string m_name;
            public bool m_weapon;
        }
    }
}

public static class InventoryGui
{
    public static bool m_visible;

    public static bool IsVisible()
    {
        return m_visible;
    }
}

public static class Minimap
{
    public static bool m_open;

    public static bool IsOpen()
    {
        return m_open;
    }
}

public class Skills
{
    public enum SkillType
    {
        Ride
    }

    private Dictionary<SkillType, float> m_levels = new Dictionary<SkillType, float>();

    public void SetSkillLevel(SkillType type, float level)
    {
        m_levels[type] = level;
    }

    public float GetSkillLevel(SkillType type)
    {
        return m_levels.GetValueOrDefault(type);
    }
}
