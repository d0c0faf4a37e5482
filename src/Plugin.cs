/*
 * Sets up the mod and turns each wind dash into an element strike that other players can see and
 * that can damage nearby enemies. Awake binds the settings, caches the menu key and the selected
 * element, starts a file watcher and installs the Harmony patches. The watcher only raises a flag,
 * and Update turns that flag into a delayed reload on the main thread. When the patched Spawn
 * runs, the prefix (Replace mode) or the postfix (other modes) calls SpawnStrike, which
 * broadcasts the visual and then applies damage on this client only. Two more patches stop cursor
 * capture and mouse look while the element menu is visible.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using MT.Magia;
using UnityEngine;

namespace MTClasses
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency("mushokutensei.magia", BepInDependency.DependencyFlags.HardDependency)]
    public class MTClassesPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "ralnebex.mt.classes";
        public const string PluginName = "MT Classes";
        public const string PluginVersion = "1.6.4";

        /// <summary>
        /// These are static so that the Harmony patch classes, which have no plugin instance, can
        /// read them. They stay null until Awake binds them.
        /// </summary>
        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<string> Mode;
        internal static ConfigEntry<float> Duration;
        internal static ConfigEntry<float> Radius;
        internal static ConfigEntry<float> Height;
        internal static ConfigEntry<string> ColorHex;
        internal static ConfigEntry<bool> AffectMk1Jump;
        internal static ConfigEntry<bool> Damage;
        internal static ConfigEntry<float> DamageMin;
        internal static ConfigEntry<float> DamageMax;
        internal static ConfigEntry<bool> SyncToOthers;
        internal static ConfigEntry<string> MenuKey; // config string: changeable by hand or by a keybind-changer mod
        internal static ConfigEntry<string> SelectedElement;
        internal static ManualLogSource Log;
        internal static MTClassesPlugin Instance;

        private Harmony _harmony;
        private FileSystemWatcher _configWatcher;
        /// <summary>
        /// The watcher callback sets this on a thread-pool thread and Update reads it on the main
        /// thread, which is why it is volatile.
        /// </summary>
        private volatile bool _pendingReload;
        /// <summary>
        /// Seconds left before the scheduled reload runs. Zero or less means no reload is
        /// scheduled.
        /// </summary>
        private float _reloadDelay;

        private void Awake()
        {
            Instance = this;
            Log = Logger;

            Enabled = Config.Bind("General", "Enabled", true,
                "Add or replace a lightning (storm) VFX on the Wind Impulse / Wind Boost dash.");
            Mode = Config.Bind("General", "Mode", "Add",
                new ConfigDescription("Add = keep the wind VFX and overlay lightning. Replace = lightning only.",
                    new AcceptableValueList<string>("Add", "Replace")));
            Duration = Config.Bind("General", "Duration", 1.5f,
                "Lifetime of the single lightning strike VFX in seconds.");
            Radius = Config.Bind("General", "Radius", 0.5f,
                "Blast radius for the strike visuals and damage.");
            Height = Config.Bind("General", "Height", 1.8f, "Lightning bolt height factor.");
            ColorHex = Config.Bind("General", "Color", "59BFFF", "Lightning tint as hex RRGGBB.");
            AffectMk1Jump = Config.Bind("General", "AffectMk1Jump", false,
                "Also trigger the strike (and damage) on the Mk-I armor jump (which shares the same VFX call).");
            Damage = Config.Bind("General", "Damage", true,
                "Deal lightning damage to hostile enemies only (never to you, other players, tames or NPCs).");
            DamageMin = Config.Bind("General", "DamageMin", 8f, "Lightning damage at Elemental Magic skill level 0.");
            DamageMax = Config.Bind("General", "DamageMax", 60f, "Lightning damage at Elemental Magic skill level 100.");
            SyncToOthers = Config.Bind("General", "SyncToOthers", true,
                "Broadcast the strike to every player in range (client-side RPC). Off = only you see it.");
            MenuKey = Config.Bind("General", "MenuKey", "Semicolon",
                new ConfigDescription("Key that toggles the element class menu (preset dropdown).",
                    new AcceptableValueList<string>(MenuKeyPresets)));
            SelectedElement = Config.Bind("General", "SelectedElement", "Foudre",
                new ConfigDescription("Selected element class (persisted).",
                    new AcceptableValueList<string>("Foudre", "Vent", "Feu")));
            // The cached values are computed once from the loaded file before the handlers are
            // attached, because SettingChanged only fires on later changes.
            RefreshMenuKeyCode();
            RefreshSelectedElement();
            MenuKey.SettingChanged += (_, _) => RefreshMenuKeyCode();
            SelectedElement.SettingChanged += (_, _) => RefreshSelectedElement();
            SetupConfigWatcher();
            CreateElementMenu();

            _harmony = new Harmony(PluginGuid);
            try
            {
                // Each patch class is applied in turn. If one throws, the later ones are not
                // applied and the error is logged, but the plugin keeps running.
                _harmony.PatchAll(typeof(WindImpulsePatch));
                _harmony.PatchAll(typeof(ZNetAwakePatch));
                _harmony.PatchAll(typeof(CursorCapturePatch));
                _harmony.PatchAll(typeof(CameraLookPatch));
                Log.LogInfo($"MT Classes loaded: patched WindImpulseVfx.Spawn (Mode={Mode.Value}, vanilla VFX).");
            }
            catch (Exception ex)
            {
                Log.LogError("Could not patch WindImpulseVfx.Spawn: " + ex);
            }
        }

        private static void CreateElementMenu()
        {
            try
            {
                var go = new GameObject("MT_ElementMenuHost");
                // DontDestroyOnLoad keeps the menu component alive across scene loads.
                UnityEngine.Object.DontDestroyOnLoad(go);
                go.AddComponent<ElementSelectorUi>();
            }
            catch (Exception ex)
            {
                Log.LogError("Could not create the element menu: " + ex);
            }
        }

        // ---------------------------------------------------------------- menu key (configurable; default ';')

        internal static KeyCode MenuKeyCode = KeyCode.Semicolon;
        private static readonly string[] MenuKeyPresets =
        {
            "Semicolon", "F7", "F8", "F9", "F10", "B", "N", "J", "K", "L",
            "LeftBracket", "RightBracket", "Minus", "Equals", "BackQuote", "Quote"
        };

        /// <summary>
        /// GetKeyDown is true only on the frame the key goes down, so holding the key toggles the
        /// menu once.
        /// </summary>
        internal static bool IsMenuKeyDown()
        {
            return Input.GetKeyDown(MenuKeyCode);
        }

        private static void RefreshMenuKeyCode()
        {
            // The parse ignores case, so "f7" matches F7. A null entry or a name that is not a
            // KeyCode falls back to Semicolon.
            MenuKeyCode = MenuKey != null && Enum.TryParse(MenuKey.Value, true, out KeyCode code) ? code : KeyCode.Semicolon;
        }

        private static void RefreshSelectedElement()
        {
            ElementRegistry.Current = ElementRegistry.Parse(SelectedElement.Value);
        }

        // ---------------------------------------------------------------- config hot-reload

        private void SetupConfigWatcher()
        {
            try
            {
                string path = Config.ConfigFilePath;
                // Without a config path there is nothing to watch. Everything else works without
                // hot-reload.
                if (string.IsNullOrEmpty(path)) return;
                // Only the config file itself is watched. Created and Renamed are handled as well
                // as Changed, because a save can replace the file instead of writing into it.
                _configWatcher = new FileSystemWatcher(Path.GetDirectoryName(path), Path.GetFileName(path))
                {
                    NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.CreationTime,
                    EnableRaisingEvents = true
                };
                _configWatcher.Changed += OnConfigFileChanged;
                _configWatcher.Created += OnConfigFileChanged;
                _configWatcher.Renamed += OnConfigFileChanged;
            }
            catch (Exception ex)
            {
                Log.LogWarning("Config hot-reload unavailable: " + ex.Message);
            }
        }

        /// <summary>
        /// FileSystemWatcher raises its events on a thread-pool thread, so this handler only sets a
        /// flag instead of touching Unity or the config.
        /// </summary>
        private void OnConfigFileChanged(object sender, FileSystemEventArgs e)
        {
            _pendingReload = true; // delayed reload on the main thread (file may be mid-write)
        }

        private void Update()
        {
            // Each new change restarts the 0.35 s countdown, so a burst of events gives one
            // reload. For example, events at 0 s and 0.2 s lead to a reload near 0.55 s.
            if (_pendingReload)
            {
                _pendingReload = false;
                _reloadDelay = 0.35f;
                return;
            }
            if (_reloadDelay <= 0f) return;
            // Unscaled time keeps the countdown running while the game is paused or time-scaled.
            _reloadDelay -= Time.unscaledDeltaTime;
            if (_reloadDelay > 0f) return;
            try
            {
                Config.Reload();
                // The explicit refresh calls keep the cached key code and element in step with the
                // reloaded values.
                RefreshMenuKeyCode();
                RefreshSelectedElement();
                Log.LogInfo("Config hot-reloaded (MenuKey=" + MenuKey.Value + ").");
            }
            catch (Exception ex)
            {
                Log.LogWarning("Config reload failed: " + ex.Message);
            }
        }

        private void OnDestroy()
        {
            if (_configWatcher == null) return;
            // Events are turned off before Dispose so that no late callback sets the flag during
            // teardown.
            _configWatcher.EnableRaisingEvents = false;
            _configWatcher.Dispose();
            _configWatcher = null;
        }


        // ---------------------------------------------------------------- spawn & damage

        internal static void SpawnStrike(Player player)
        {
            // Checks run in order: a missing player, the plugin being disabled, and then a call
            // from the Mk-I jump patch while AffectMk1Jump is off.
            if (player == null) return;
            if (!Enabled.Value) return;
            if (!AffectMk1Jump.Value && IsFromMk1Jump()) return;
            try
            {
                Element element = ElementRegistry.Current;
                ElementDef def = ElementRegistry.Get(element);
                // Lightning takes its tint from the Color setting. Other elements use the tint
                // from their definition.
                Color color = element == Element.Lightning ? ParseColor(ColorHex.Value) : def.Tint;
                // The visual goes out for every element. Damage runs only on the casting client,
                // and only when the element's definition is marked Implemented.
                RpcSync.Broadcast(element, player.transform.position, Duration.Value, Radius.Value, Height.Value, color);
                if (Damage.Value && def.Implemented)
                    DamageEnemies(player, Radius.Value, element);
            }
            catch (Exception ex)
            {
                Log.LogError("SpawnStrike failed: " + ex);
            }
        }

        private static void DamageEnemies(Player player, float radius, Element element)
        {
            float skill = player.GetSkillLevel(Skills.SkillType.ElementalMagic);
            // Damage scales linearly with skill, which is clamped to 0..100. With the defaults,
            // skill 50 gives 8 + 52 × 0.5 = 34, and skill 150 gives 60.
            float damage = Mathf.Lerp(DamageMin.Value, DamageMax.Value, Mathf.Clamp01(skill / 100f));
            Vector3 center = player.transform.position;
            float radiusSqr = radius * radius;
            // The loop walks its own list, so Damage calls cannot disturb the collection it
            // iterates.
            foreach (Character target in new List<Character>(Character.GetAllCharacters()))
            {
                // The caster, dead characters, players, tames and traders are skipped.
                // BaseAI.IsEnemy then decides hostility for what remains.
                if (target == null || target == player || target.IsDead() || target.IsPlayer() || target.IsTamed()) continue;
                if (target.GetComponent<Trader>() != null) continue;
                if (!BaseAI.IsEnemy(player, target)) continue;
                Vector3 offset = target.transform.position - center;
                // The range test compares squared 3D distance. With radius 0.5, the limit is 0.25,
                // so a target 0.4 away (0.16) is hit and one 0.6 away (0.36) is not.
                if (offset.sqrMagnitude > radiusSqr) continue;

                var hit = new HitData();
                // Fire deals fire damage. Every other element deals lightning damage.
                if (element == Element.Fire)
                    hit.m_damage.m_fire = damage;
                else
                    hit.m_damage.m_lightning = damage;
                hit.m_point = target.GetCenterPoint();
                hit.m_dir = offset.normalized;
                // The skill type and level are set on the hit alongside the attacker, so the hit
                // carries the caster's Elemental Magic level.
                hit.m_skill = Skills.SkillType.ElementalMagic;
                hit.m_skillLevel = skill;
                hit.SetAttacker(player);
                target.Damage(hit);
            }
        }

        private static bool IsFromMk1Jump()
        {
            try
            {
                // The method walks the call stack and returns true if any frame's declaring type
                // is named Mk1SaltoPatch. It matches only the simple name, so a type of that name
                // in any namespace counts. Any exception reads as false.
                var st = new System.Diagnostics.StackTrace(false);
                for (int i = 0; i < st.FrameCount; i++)
                {
                    var type = st.GetFrame(i)?.GetMethod()?.DeclaringType;
                    if (type != null && type.Name == "Mk1SaltoPatch") return true;
                }
            }
            catch { }
            return false;
        }

        internal static Color ParseColor(string hex)
        {
            // An empty value falls back to the default hex. A leading '#' is dropped, and each
            // pair of digits maps to 0..1, so "FF8000" gives (1, 0.502, 0).
            if (string.IsNullOrEmpty(hex)) hex = "59BFFF";
            hex = hex.TrimStart('#');
            try
            {
                byte r = Convert.ToByte(hex.Substring(0, 2), 16);
                byte g = Convert.ToByte(hex.Substring(2, 2), 16);
                byte b = Convert.ToByte(hex.Substring(4, 2), 16);
                return new Color(r / 255f, g / 255f, b / 255f, 1f);
            }
            catch
            {
                // Fewer than six characters or non-hex digits make Substring or ToByte throw, and
                // this fixed colour is used instead.
                return new Color(0.35f, 0.75f, 1f, 1f);
            }
        }
    }

    /// Releases the cursor and skips the vanilla mouse capture while the element menu is open, so the camera
    /// does not spin while the menu is up. We never lock the cursor here.
    [HarmonyPatch(typeof(GameCamera), "UpdateMouseCapture")]
    internal static class CursorCapturePatch
    {
        private static bool Prefix()
        {
            if (!ElementSelectorUi.IsMenuVisible) return true;
            // Skip the vanilla handler, only release the cursor, and never lock it.
            try
            {
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }
            catch { }
            return false;
        }
    }

    /// Stops the player from turning the camera with the mouse while the menu is open (via Player.SetMouseLook).
    [HarmonyPatch(typeof(PlayerController), "LateUpdate")]
    internal static class CameraLookPatch
    {
        /// <summary>
        /// While the menu is open, mouse look is zeroed and the whole controller LateUpdate is
        /// skipped, not only the mouse input.
        /// </summary>
        private static bool Prefix()
        {
            if (!ElementSelectorUi.IsMenuVisible) return true;
            try
            {
                Player p = Player.m_localPlayer;
                if (p != null) p.SetMouseLook(Vector2.zero);
            }
            catch { }
            return false;
        }
    }

    [HarmonyPatch(typeof(WindImpulseVfx), nameof(WindImpulseVfx.Spawn))]
    internal static class WindImpulsePatch
    {
        /// <summary>
        /// In Replace mode the strike spawns and false skips the vanilla effect. In any other mode,
        /// or if an exception is thrown, true lets the vanilla effect run.
        /// </summary>
        private static bool Prefix(Player player)
        {
            try
            {
                if (!MTClassesPlugin.Enabled.Value) return true;
                if (MTClassesPlugin.Mode.Value.Equals("Replace", StringComparison.OrdinalIgnoreCase))
                {
                    MTClassesPlugin.SpawnStrike(player);
                    return false;
                }
            }
            catch { }
            return true;
        }

        /// <summary>
        /// Harmony still runs postfixes after a prefix skips the original, so this repeats the
        /// Replace check to avoid spawning the strike twice. In Add mode the strike follows the
        /// vanilla effect.
        /// </summary>
        private static void Postfix(Player player)
        {
            try
            {
                if (!MTClassesPlugin.Enabled.Value) return;
                if (!MTClassesPlugin.Mode.Value.Equals("Replace", StringComparison.OrdinalIgnoreCase))
                    MTClassesPlugin.SpawnStrike(player);
            }
            catch { }
        }
    }
}
