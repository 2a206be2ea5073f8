/*
 * Lazily created singleton MonoBehaviour holding a table of Item entries keyed by name. The table
 * is static, so it is shared across scenes and exists before any instance does.
 */
using BepInEx;
using HarmonyLib;
using System;
using System.Collections.Generic;
using Unity;
using Landfall.TABS;
using DM;
using UnityEngine;
using System.Diagnostics;
using System.Reflection.Emit;
using BepInEx.Configuration;
using TMPro;
using UnityEngine.Events;
using static UnityEngine.GraphicsBuffer;
using Debug = UnityEngine.Debug;
using Landfall.TABS.GameMode;
using UnityEngine.Playables;

namespace OBNETO
{
    public class MyModItems : MonoBehaviour
    {
        private static MyModItems instance { get; set; }
        public static Dictionary<string, Item> items = new Dictionary<string, Item>();

        public static MyModItems GetInstance()
        {
            if (instance == null)
            {
                // The first call builds a GameObject named MyModItems and keeps it across scene
                // loads; later calls return that same component.
                instance = new GameObject("MyModItems").AddComponent<MyModItems>();
                UnityEngine.Object.DontDestroyOnLoad(instance);
            }
            return instance;
        }

        public void AddItem(Item item)
        {
            // Dictionary.Add throws on a duplicate name, so each item name can be added only once.
            items.Add(item.name, item);
        }

        public Item GetItem(string name, Item.kind k)
        {
            Item item = new Item { name = name, Kind = k };
            items.TryGetValue(name, out item);
            return item;
        }

        public void SetupAllItems()
        {
            int count = 0;
            foreach (Item item in items.Values)
            {
                if (item.Kind == Item.kind.Skill)
                {
                }
                count++;
            }
        }
    }
}
