/*
 * Example host: does BepInEx's part (creates the plug-in's GameObject, so Awake runs, and ticks
 * frames) and the game's part (wakes ZNet, loads a scene with effect prefabs, a local player and
 * a few characters, casts the wind dash, presses the menu key and clicks a disc), printing what
 * happened.
 */
using System;
using System.Linq;
using BepInEx;
using HarmonyLib;
using MT.Magia;
using MTClasses;
using UnityEngine;
using UnityEngine.UI;

namespace MTClassesHost
{
    internal static class Program
    {
        private static void Main()
        {
            // A fresh config folder each run, so the run starts from the defaults.
            Paths.ConfigPath = System.IO.Directory.CreateTempSubdirectory("mtclasses-host").FullName;
            // AddComponent runs the plug-in's Awake at once, so whatever it binds or patches is in
            // place before the next lines read the config path and list the patched methods.
            var plugin = new GameObject("BepInEx_Manager").AddComponent<MTClassesPlugin>();
            Console.WriteLine("Config file: " + plugin.Config.ConfigFilePath);
            // Lists each method Harmony has patched in this process, by declaring type and name.
            foreach (var method in Harmony.GetAllPatchedMethods())
                Console.WriteLine("Patched: " + method.DeclaringType.Name + "." + method.Name);

            // The ZNetScene's Awake sets ZNetScene.instance, and the three prefabs go into its
            // list so GetPrefab can find them by exact name.
            var scene = new GameObject("_ZNetScene").AddComponent<ZNetScene>();
            foreach (string name in new[] { "fx_Lightning", "lightningAOE", "fx_chainlightning_hit" })
            {
                var prefab = new GameObject(name);
                prefab.AddComponent<ParticleSystem>();
                prefab.AddComponent<Collider>();
                scene.m_prefabs.Add(prefab);
            }
            // Made after the plug-in, so any Harmony patch on ZNet.Awake is already applied when
            // this Awake runs and creates ZRoutedRpc.instance.
            new GameObject("_ZNet").AddComponent<ZNet>();

            var player = new GameObject("Player").AddComponent<Player>();
            // Skill level 50 for ElementalMagic; a skill left out of the dictionary reads as 0
            // through GetSkillLevel.
            player.m_skills[Skills.SkillType.ElementalMagic] = 50f;
            // Set by hand, since the Player class does not set m_localPlayer itself.
            Player.m_localPlayer = player;
            // Distances are along x from the player at the origin: Greyling 0.3, Troll 5, Haldor
            // 0.2. Haldor's Dverger faction makes BaseAI.IsEnemy false for him, so the health
            // printed after the cast shows who was struck.
            Character enemy = Spawn("Greyling", 0.3f, Character.Faction.ForestMonsters);
            Character far = Spawn("Troll", 5f, Character.Faction.ForestMonsters);
            Character trader = Spawn("Haldor", 0.2f, Character.Faction.Dverger);

            Console.WriteLine("Casting the wind dash...");
            WindImpulseVfx.Spawn(player);
            foreach (Character c in new[] { enemy, far, trader })
                Console.WriteLine($"  {c.name}: health {c.m_health}");
            // Clones from Instantiate end in (Clone), and the dependency's wind effect is named
            // MT_Magia_WindImpulse, so this lists what the cast left in the scene.
            foreach (var go in Resources.FindObjectsOfTypeAll<GameObject>().Where(g => g.name.EndsWith("(Clone)") || g.name.StartsWith("MT_")))
                Console.WriteLine("  spawned: " + go.name);

            EngineLoop.Tick(0.02f);
            // Tick clears pressed keys at its end, so the key reads as down through exactly the
            // next Tick.
            Input.PressKey(KeyCode.Semicolon);
            EngineLoop.Tick(0.02f);
            // First throws if no live object, active or not, has this name.
            GameObject wheel = Find("Wheel");
            Console.WriteLine("Menu key pressed: wheel shown = " + wheel.activeSelf);
            // Invoking onClick runs the button's listeners directly, as a click would.
            Find("Element_Fire").GetComponent<Button>().onClick.Invoke();
            // 30 frames of 0.02 s move Time.time forward 0.6 s, so timed work and due Destroy
            // calls get to run.
            for (int i = 0; i < 30; i++) EngineLoop.Tick(0.02f);
            // Reads the file back from disk, so it shows what was saved rather than the in-memory
            // value; First throws if no line starts with SelectedElement.
            Console.WriteLine("Picked Fire: wheel shown = " + wheel.activeSelf + ", config has "
                + System.IO.File.ReadAllLines(plugin.Config.ConfigFilePath).First(l => l.StartsWith("SelectedElement")));
            Console.WriteLine("Casting the wind dash as Fire...");
            WindImpulseVfx.Spawn(player);
            Console.WriteLine($"  {enemy.name}: health {enemy.m_health}, fire damage {enemy.m_lastHit.m_damage.m_fire}");
        }

        /// <summary>
        /// Returns the first live object, inactive ones included, whose name matches exactly.
        /// </summary>
        private static GameObject Find(string name)
        {
            return Resources.FindObjectsOfTypeAll<GameObject>().First(g => g.name == name);
        }

        /// <summary>
        /// AddComponent wakes the character, which adds it to Character's list; Dverger also get a
        /// Trader component.
        /// </summary>
        private static Character Spawn(string name, float x, Character.Faction faction)
        {
            var c = new GameObject(name).AddComponent<Character>();
            c.transform.position = new Vector3(x, 0f, 0f);
            c.m_faction = faction;
            if (faction == Character.Faction.Dverger) c.gameObject.AddComponent<Trader>();
            return c;
        }
    }
}
