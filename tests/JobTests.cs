/*
 * One test for each job of the plug-in, through the plug-in as the host loads it, then the parse
 * and icon rules these jobs rest on.
 */
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using HarmonyLib;
using MT.Magia;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MTClasses.Tests
{
    /// <summary>
    /// Each test drives the plug-in through the calls the game makes: the wind dash, the Mk-I jump,
    /// the menu key and an edit to the config file. It then checks the result in the scene. Damage
    /// is read from enemy health and m_lastHit, effects are found by object name, and settings are
    /// read back from the config file on disk. Shared setup comes from GameSession.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so this reset runs before every one.
        /// </summary>
        public JobTests() => GameSession.Start();

        [Fact]
        public void Load_binds_defaults_creates_menu_and_applies_four_patches()
        {
            string file = File.ReadAllText(GameSession.Plugin.Config.ConfigFilePath);
            Assert.Contains("Mode = Add", file);
            Assert.Contains("DamageMax = 60", file);
            Assert.NotNull(GameSession.Find("MT_ElementMenuHost").Single().GetComponent<ElementSelectorUi>());
            // Patches are applied once per process, so this list holds only the plug-in's patches;
            // ordinal sorting makes the comparison independent of the order they were applied in.
            string[] patched = Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType.Name + "." + m.Name).ToArray();
            Assert.Equal(new[] { "GameCamera.UpdateMouseCapture", "PlayerController.LateUpdate", "WindImpulseVfx.Spawn", "ZNet.Awake" },
                patched.OrderBy(n => n, System.StringComparer.Ordinal));
        }

        /// <summary>
        /// Rows: Add runs the dash body and adds the strike, Replace strikes but skips the body,
        /// and a disabled plug-in runs the body with no strike.
        /// </summary>
        [Theory]
        [InlineData("Add", true, true, true)]
        [InlineData("Replace", true, false, true)]
        [InlineData("Add", false, true, false)]
        public void Wind_dash_runs_body_and_strike_by_mode(string mode, bool enabled, bool bodyRuns, bool strikes)
        {
            MTClassesPlugin.Mode.Value = mode;
            MTClassesPlugin.Enabled.Value = enabled;
            // At 0.3 the enemy is inside the radius, so a strike takes its health from 100 to 66;
            // with no strike it stays at 100.
            Character enemy = GameSession.Spawn(0.3f);
            WindImpulseVfx.Spawn(GameSession.Player);
            // The dash body's own effect object shows whether the original method ran.
            Assert.Equal(bodyRuns, GameSession.Find("MT_Magia_WindImpulse").Any());
            Assert.Equal(strikes, GameSession.Find("fx_Lightning(Clone)").Length == 1);
            Assert.Equal(strikes ? 66f : 100f, enemy.m_health);
        }

        [Fact]
        public void Damage_hits_hostile_enemies_in_radius_only()
        {
            Character enemy = GameSession.Spawn(0.4f);
            // Each spared character breaks one rule: too far away at 0.6, Dverger faction, tamed,
            // a trader, already dead, or another player.
            Character[] spared =
            {
                GameSession.Spawn(0.6f), GameSession.Spawn(0.1f, Character.Faction.Dverger),
                GameSession.Spawn(0.1f), GameSession.Spawn(0.1f), GameSession.Spawn(0.1f),
                new GameObject("Other").AddComponent<Player>()
            };
            spared[2].m_tamed = true;
            spared[3].gameObject.AddComponent<Trader>();
            spared[4].m_health = 0f;
            WindImpulseVfx.Spawn(GameSession.Player);
            // The hit carries 34 lightning damage and no fire, names the caster as attacker and
            // records its skill of 50.
            Assert.Equal(34f, enemy.m_lastHit.m_damage.m_lightning);
            Assert.Equal(0f, enemy.m_lastHit.m_damage.m_fire);
            Assert.Same(GameSession.Player, enemy.m_lastHit.m_attacker);
            Assert.Equal(50f, enemy.m_lastHit.m_skillLevel);
            Assert.All(spared, c => Assert.Null(c.m_lastHit));
            Assert.Null(GameSession.Player.m_lastHit);

            // Changing the element changes the damage type of the next strike from lightning to
            // fire.
            ElementRegistry.Current = Element.Fire;
            WindImpulseVfx.Spawn(GameSession.Player);
            Assert.Equal(34f, enemy.m_lastHit.m_damage.m_fire);
            Assert.Equal(0f, enemy.m_lastHit.m_damage.m_lightning);

            // After three dashes health is 100 minus two hits of 34, so the wind element adds no
            // damage.
            ElementRegistry.Current = Element.Wind;
            WindImpulseVfx.Spawn(GameSession.Player);
            Assert.Equal(100f - 68f, enemy.m_health);
        }

        [Theory]
        [InlineData(true, false, 1)]
        [InlineData(true, true, 0)]
        [InlineData(false, true, 1)]
        public void Rpc_draws_strike_on_receivers_with_graphics(bool sync, bool headless, int drawn)
        {
            // With sync on, the bolt is drawn only by the RPC receiver, which skips a headless
            // device; with sync off it is drawn directly, even when headless.
            MTClassesPlugin.SyncToOthers.Value = sync;
            if (headless) SystemInfo.graphicsDeviceType = UnityEngine.Rendering.GraphicsDeviceType.Null;
            Character enemy = GameSession.Spawn(0.3f);
            WindImpulseVfx.Spawn(GameSession.Player);
            Assert.Equal(drawn, GameSession.Find("fx_Lightning(Clone)").Length);
            // Damage is the same in every row; only the drawing depends on sync and graphics.
            Assert.Equal(66f, enemy.m_health);
        }

        [Fact]
        public void Vfx_copies_are_tinted_neutralized_with_flash_and_missing_warned_once()
        {
            // Counted first, to show the effect copies are not registered as networked instances.
            int networked = GameSession.Scene.m_instances.Count;
            WindImpulseVfx.Spawn(GameSession.Player);
            GameObject bolt = GameSession.Find("fx_Lightning(Clone)").Single();
            Color tint = MTClassesPlugin.ParseColor("59BFFF");
            Assert.Equal(tint, bolt.GetComponent<ParticleSystem>().main.startColor);
            Assert.Equal(1.82f, bolt.transform.localScale.x, 3);
            // The copy is made inert: its collider is off, its body is kinematic, and its own
            // light is off because the separate flash light provides the glow.
            Assert.False(bolt.GetComponent<Collider>().enabled);
            Assert.True(bolt.GetComponent<Rigidbody>().isKinematic);
            Assert.False(bolt.GetComponent<Light>().enabled);
            Assert.Equal(networked, GameSession.Scene.m_instances.Count);
            Light flash = GameSession.Find("MT_WindLightningFlash").Single().GetComponent<Light>();
            Assert.Equal(tint, flash.color);
            Assert.Equal(6f, flash.range);
            // One frame later the collider is removed entirely, and after another 0.3 s the flash
            // has been destroyed.
            EngineLoop.Tick(0.02f);
            Assert.Null(bolt.GetComponent<Collider>());
            EngineLoop.Tick(0.3f);
            Assert.Empty(GameSession.Find("MT_WindLightningFlash"));

            // The fire prefabs are not in the scene, so two fire dashes log one warning that names
            // both; since Warnings covers the whole session, Single also shows no earlier test
            // logged it.
            ElementRegistry.Current = Element.Fire;
            WindImpulseVfx.Spawn(GameSession.Player);
            WindImpulseVfx.Spawn(GameSession.Player);
            Assert.Single(GameSession.Warnings, w => w == "Vanilla VFX not found: fx_sword_fire_hit, fx_burning");
        }

        [Fact]
        public void Menu_key_toggles_wheel_and_pick_sets_element_and_setting()
        {
            // Each press toggles the wheel: the first shows it and the second hides it.
            GameSession.PressMenuKey();
            Assert.True(ElementSelectorUi.IsMenuVisible);
            Assert.True(GameSession.Find("Wheel").Single().activeSelf);
            GameSession.PressMenuKey();
            Assert.False(ElementSelectorUi.IsMenuVisible);

            // While text input is visible the key is ignored and the menu stays closed.
            TextInput.instance.m_visible = true;
            GameSession.PressMenuKey();
            Assert.False(ElementSelectorUi.IsMenuVisible);
            TextInput.instance.m_visible = false;

            GameSession.PressMenuKey();
            // Clicking the fire button closes the menu, sets the element and writes its French
            // name to the config file on disk.
            GameSession.Find("Element_Fire").Single().GetComponent<Button>().onClick.Invoke();
            Assert.False(ElementSelectorUi.IsMenuVisible);
            Assert.Equal(Element.Fire, ElementRegistry.Current);
            Assert.Equal("Feu", MTClassesPlugin.SelectedElement.Value);
            Assert.Contains("SelectedElement = Feu", File.ReadAllText(GameSession.Plugin.Config.ConfigFilePath));
        }

        [Fact]
        public void Config_edit_on_disk_reloads_menu_key_and_element_after_delay()
        {
            string path = GameSession.Plugin.Config.ConfigFilePath;
            // Waits and ticks before editing so the edit comes well after the file's last write.
            Thread.Sleep(200);
            EngineLoop.Tick(1f);
            EngineLoop.Tick(1f);
            File.WriteAllText(path, File.ReadAllText(path)
                .Replace("MenuKey = Semicolon", "MenuKey = F7").Replace("SelectedElement = Foudre", "SelectedElement = Vent"));
            // Polls at most 100 times, each with a 20 ms sleep and a 0.1 s tick, because the
            // reload follows the file change only after a delay.
            for (int i = 0; i < 100 && MTClassesPlugin.MenuKeyCode != KeyCode.F7; i++)
            {
                Thread.Sleep(20);
                EngineLoop.Tick(0.1f);
            }
            Assert.Equal(KeyCode.F7, MTClassesPlugin.MenuKeyCode);
            // "Vent" maps to Wind, as the parse rules below also show.
            Assert.Equal(Element.Wind, ElementRegistry.Current);
        }

        [Fact]
        public void Cursor_capture_and_mouse_look_are_suppressed_only_while_menu_visible()
        {
            // While the menu is closed, a frame locks the cursor and passes the mouse delta to the
            // player's look.
            Input.mousePositionDelta = new Vector2(3f, 4f);
            EngineLoop.Tick(0.02f);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            Assert.Equal(new Vector2(3f, 4f), GameSession.Player.m_mouseLook);

            // Opening the menu frees and shows the cursor and zeroes the player's mouse look.
            GameSession.PressMenuKey();
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Assert.True(Cursor.visible);
            Assert.Equal(Vector2.zero, GameSession.Player.m_mouseLook);
        }

        /// <summary>
        /// Rows: with AffectMk1Jump off the jump leaves health at 100; with it on, the strike
        /// brings health to 66.
        /// </summary>
        [Theory]
        [InlineData(false, 100f)]
        [InlineData(true, 66f)]
        public void Mk1_jump_strikes_only_when_affected(bool affect, float health)
        {
            MTClassesPlugin.AffectMk1Jump.Value = affect;
            Character enemy = GameSession.Spawn(0.3f);
            Mk1SaltoPatch.Jump(GameSession.Player);
            Assert.Equal(health, enemy.m_health);
        }

        [Fact]
        public void Parse_rules()
        {
            // 0x80 is 128, so the green channel is 128/255; a leading "#" is also accepted.
            var orange = new Color(1f, 128 / 255f, 0f, 1f);
            Assert.Equal(orange, MTClassesPlugin.ParseColor("FF8000"));
            Assert.Equal(orange, MTClassesPlugin.ParseColor("#FF8000"));
            // An empty string gives the same colour as "59BFFF", while an invalid string gives the
            // fixed colour 0.35, 0.75, 1.
            Assert.Equal(MTClassesPlugin.ParseColor("59BFFF"), MTClassesPlugin.ParseColor(""));
            Assert.Equal(new Color(0.35f, 0.75f, 1f, 1f), MTClassesPlugin.ParseColor("FFZZ"));

            // Matching ignores case and accepts French or English names; an unknown name or null
            // gives Lightning.
            Assert.Equal(Element.Fire, ElementRegistry.Parse("feu"));
            Assert.Equal(Element.Fire, ElementRegistry.Parse("FIRE"));
            Assert.Equal(Element.Wind, ElementRegistry.Parse("Vent"));
            Assert.Equal(Element.Lightning, ElementRegistry.Parse("Water"));
            Assert.Equal(Element.Lightning, ElementRegistry.Parse(null));

            // Key names also ignore case, and an unknown name falls back to Semicolon.
            MTClassesPlugin.MenuKey.Value = "f9";
            Assert.Equal(KeyCode.F9, MTClassesPlugin.MenuKeyCode);
            MTClassesPlugin.MenuKey.Value = "NoSuchKey";
            Assert.Equal(KeyCode.Semicolon, MTClassesPlugin.MenuKeyCode);
        }

        [Fact]
        public void Icons_are_cached_per_element_with_a_hub()
        {
            // There are three distinct icons, fire's being the third; asking again returns the
            // same cached sprite.
            Sprite[] icons = ElementRegistry.All.Select(d => ElementIcons.Get(d.Id)).ToArray();
            Assert.Equal(3, icons.Distinct().Count());
            Assert.Same(icons[2], ElementIcons.Get(Element.Fire));
            Assert.Equal("MT_ElementIcon_Fire", icons[2].name);
            Assert.Equal("MT_ElementHub", ElementIcons.Hub().name);
            // The hub sprite is also built once and then reused.
            Assert.Same(ElementIcons.Hub(), ElementIcons.Hub());
        }
    }

    /// <summary>Calls the wind dash's effect the way the Mk-I armor jump patch does.</summary>
    internal static class Mk1SaltoPatch
    {
        /// <summary>
        /// NoInlining keeps Jump as its own frame on the call stack, so the call into Spawn keeps
        /// coming from this method; the Mk-I test expects that to change the outcome.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Jump(Player player) => WindImpulseVfx.Spawn(player);
    }
}
