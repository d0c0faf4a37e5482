/*
 * Loads the plug-in once, as the host does (the patches may be applied only once per process),
 * with a scene holding the lightning prefabs, a network, a camera, a controller and a local
 * player, and puts the settings and the scene back to their start before each test.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Logging;
using MTClasses;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MTClasses.Tests
{
    /// <summary>
    /// Setup state lives in static fields, so the assembly attribute above turns off parallel test
    /// runs. Every test calls Start from its constructor, then uses Spawn, Find and PressMenuKey to
    /// act on the one scene and inspect it. A null Plugin is the only guard for the one-time setup.
    /// Start never clears Warnings, so the list gathers the warnings of every test that has run.
    /// </summary>
    internal static class GameSession
    {
        /// <summary>Every warning of the session; a once-only warning must appear once in all.</summary>
        internal static readonly List<string> Warnings = new List<string>();
        internal static MTClassesPlugin Plugin;
        internal static Player Player;
        internal static ZNetScene Scene;

        internal static void Start()
        {
            if (Plugin == null)
            {
                // Set before the plug-in component is added, so its config is bound in a fresh
                // temporary folder.
                Paths.ConfigPath = Directory.CreateTempSubdirectory("mtclasses-tests").FullName;
                Plugin = new GameObject("BepInEx_Manager").AddComponent<MTClassesPlugin>();
                // Keeps only Warning-level entries, as text, for the check that a warning appears
                // exactly once.
                MTClassesPlugin.Log.LogEvent += (_, e) =>
                {
                    if (e.Level == LogLevel.Warning) Warnings.Add(e.Data.ToString());
                };
                Scene = new GameObject("_ZNetScene").AddComponent<ZNetScene>();
                // These are the prefab names the strike code looks up by name; each one gets the
                // components whose state the effect test later inspects on the copy.
                foreach (string name in new[] { "fx_Lightning", "lightningAOE", "fx_chainlightning_hit" })
                {
                    var prefab = new GameObject(name);
                    prefab.AddComponent<ParticleSystem>();
                    prefab.AddComponent<Light>();
                    prefab.AddComponent<Collider>();
                    prefab.AddComponent<Rigidbody>();
                    prefab.AddComponent<ZNetView>();
                    Scene.m_prefabs.Add(prefab);
                }
                new GameObject("_ZNet").AddComponent<ZNet>();
                new GameObject("_GameCamera").AddComponent<GameCamera>();
                new GameObject("_PlayerController").AddComponent<PlayerController>();
                new GameObject("_TextInput").AddComponent<TextInput>();
                Player = new GameObject("Player").AddComponent<Player>();
                // A skill of 50 is what the damage test expects to see recorded on the hit.
                Player.m_skills[Skills.SkillType.ElementalMagic] = 50f;
                Player.m_localPlayer = Player;
            }
            // MenuKey has to be reset before the menu check below, because PressMenuKey presses
            // whatever MenuKeyCode currently resolves to.
            MTClassesPlugin.Enabled.Value = true;
            MTClassesPlugin.Mode.Value = "Add";
            MTClassesPlugin.Damage.Value = true;
            MTClassesPlugin.SyncToOthers.Value = true;
            MTClassesPlugin.AffectMk1Jump.Value = false;
            MTClassesPlugin.MenuKey.Value = "Semicolon";
            MTClassesPlugin.SelectedElement.Value = "Foudre";
            ElementRegistry.Current = Element.Lightning;
            // Vulkan stands for a machine with graphics; the RPC test switches to Null for a
            // headless one.
            SystemInfo.graphicsDeviceType = UnityEngine.Rendering.GraphicsDeviceType.Vulkan;
            // Text input that is visible blocks the menu key, so it must be off before the key is
            // used to close a leftover menu.
            TextInput.instance.m_visible = false;
            // Closes a menu left open by an earlier test through the same key toggle a player
            // would use.
            if (ElementSelectorUi.IsMenuVisible) PressMenuKey();
            // Removes every character except the local player, so a test only sees the enemies it
            // spawns.
            foreach (Character c in Character.GetAllCharacters().Where(c => c != Player).ToArray()) Object.Destroy(c.gameObject);
            // A ten-second tick gives pending destroys and timers from the previous test time to
            // finish.
            EngineLoop.Tick(10f);
        }

        /// <summary>
        /// The player stands at the origin, so x is the enemy's distance from it; the tests use 0.4
        /// inside and 0.6 outside the damage radius.
        /// </summary>
        internal static Character Spawn(float x, Character.Faction faction = Character.Faction.ForestMonsters)
        {
            var c = new GameObject("Enemy").AddComponent<Character>();
            c.transform.position = new Vector3(x, 0f, 0f);
            c.m_faction = faction;
            return c;
        }

        /// <summary>
        /// FindObjectsOfTypeAll also returns inactive objects, and names must match exactly, so
        /// copies are searched for with the "(Clone)" suffix.
        /// </summary>
        internal static GameObject[] Find(string name)
            => Resources.FindObjectsOfTypeAll<GameObject>().Where(g => g.name == name).ToArray();

        /// <summary>
        /// The tick before the press starts a fresh frame, and the tick after lets the menu read
        /// the key, so the toggle has taken effect when this returns.
        /// </summary>
        internal static void PressMenuKey()
        {
            EngineLoop.Tick(0.02f);
            Input.PressKey(MTClassesPlugin.MenuKeyCode);
            EngineLoop.Tick(0.02f);
        }
    }
}
