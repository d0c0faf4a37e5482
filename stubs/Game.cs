/*
 * Stand-in for the survival game's own types that src/ calls, which no package registry serves.
 * Characters take damage and keep the last hit, factions decide who is an enemy, the camera and
 * the player controller capture the mouse each frame, ZNet.Awake starts a routed RPC that delivers
 * to the handlers registered on this machine, and ZNetScene finds prefabs by name. There is no
 * network: this machine is the only peer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    private static readonly List<Character> s_characters = new List<Character>();

    public enum Faction { Players, ForestMonsters, Dverger }

    public Faction m_faction = Faction.ForestMonsters;
    public float m_health = 100f;
    public bool m_tamed;
    public HitData m_lastHit;

    public static List<Character> GetAllCharacters() => s_characters;

    public bool IsDead() => m_health <= 0f;
    public virtual bool IsPlayer() => false;
    public bool IsTamed() => m_tamed;
    public Vector3 GetCenterPoint() => transform.position + (Vector3.up * 0.9f);

    public void Damage(HitData hit)
    {
        m_lastHit = hit;
        m_health -= hit.m_damage.m_fire + hit.m_damage.m_lightning;
    }

    private void Awake() => s_characters.Add(this);
    private void OnDestroy() => s_characters.Remove(this);
}

public class Player : Character
{
    public static Player m_localPlayer;

    public readonly Dictionary<Skills.SkillType, float> m_skills = new Dictionary<Skills.SkillType, float>();
    public Vector2 m_mouseLook;

    public Player()
    {
        m_faction = Faction.Players;
    }

    public override bool IsPlayer() => true;

    public float GetSkillLevel(Skills.SkillType skillType) => m_skills.TryGetValue(skillType, out float level) ? level : 0f;

    public void SetMouseLook(Vector2 mouseLook) => m_mouseLook = mouseLook;
}

public class Skills
{
    public enum SkillType { None = 0, ElementalMagic = 9 }
}

public class HitData
{
    public DamageTypes m_damage;
    public Vector3 m_point;
    public Vector3 m_dir;
    public Skills.SkillType m_skill;
    public float m_skillLevel;
    public Character m_attacker;

    public void SetAttacker(Character attacker) => m_attacker = attacker;

    public struct DamageTypes
    {
        public float m_fire;
        public float m_lightning;
    }
}

public static class BaseAI
{
    /// <summary>Tames fight for the players; the Dverger are neutral to everyone.</summary>
    public static bool IsEnemy(Character a, Character b)
    {
        Character.Faction fa = a.IsTamed() ? Character.Faction.Players : a.m_faction;
        Character.Faction fb = b.IsTamed() ? Character.Faction.Players : b.m_faction;
        return fa != fb && fa != Character.Faction.Dverger && fb != Character.Faction.Dverger;
    }
}

public class Trader : MonoBehaviour
{
}

public class GameCamera : MonoBehaviour
{
    private void LateUpdate() => UpdateMouseCapture();

    /// <summary>In play the game keeps the cursor locked and hidden.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateMouseCapture()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }
}

public class PlayerController : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void LateUpdate()
    {
        if (Player.m_localPlayer != null) Player.m_localPlayer.SetMouseLook(Input.mousePositionDelta);
    }
}

public class TextInput : MonoBehaviour
{
    public static TextInput instance;
    public bool m_visible;

    public static bool IsVisible() => instance != null && instance.m_visible;

    private void Awake() => instance = this;
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        ZRoutedRpc.instance = new ZRoutedRpc();
    }
}

public class ZRoutedRpc
{
    public const long Everybody = 0L;
    public static ZRoutedRpc instance;

    private readonly Dictionary<string, Delegate> m_functions = new Dictionary<string, Delegate>();
    private readonly long m_id = DateTime.UtcNow.Ticks;

    /// <summary>A second handler under the same name throws, as the dictionary does.</summary>
    public void Register<T, U, V, B, K, M>(string name, Action<long, T, U, V, B, K, M> f) => m_functions.Add(name, f);

    /// <summary>This machine is the only peer, so a call to everybody or to it runs its handler.</summary>
    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        if ((targetPeerID != Everybody && targetPeerID != m_id) || !m_functions.TryGetValue(methodName, out Delegate f)) return;
        var args = new object[parameters.Length + 1];
        args[0] = m_id;
        parameters.CopyTo(args, 1);
        f.DynamicInvoke(args);
    }
}

public class ZNetView : MonoBehaviour
{
    public static bool m_forceDisableInit;

    /// <summary>A networked object joins the scene's instances unless init is disabled.</summary>
    private void Awake()
    {
        if (!m_forceDisableInit && ZNetScene.instance != null) ZNetScene.instance.m_instances.Add(this);
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    public List<GameObject> m_prefabs = new List<GameObject>();
    public readonly List<ZNetView> m_instances = new List<ZNetView>();

    public GameObject GetPrefab(string name) => m_prefabs.Find(p => p != null && p.name == name);

    private void Awake() => instance = this;
}
