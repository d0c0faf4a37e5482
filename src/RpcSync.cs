/*
 * Sends each strike's element, position, colour and size to peers through one routed RPC and draws
 * it on receivers that have a graphics device. The handler is registered once ZNet wakes. When
 * syncing is off, when no routed RPC instance exists, or when the send throws, the strike is only
 * drawn locally.
 */
using System;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering;

namespace MTClasses
{
    /// Routes the element strike to every player so everyone sees it; falls back to a local spawn.
    internal static class RpcSync
    {
        /// <summary>
        /// The sender and every receiver must use this same name.
        /// </summary>
        private const string RpcSpawnVfx = "ralnebex.mt.classes.spawn";

        public static void EnsureRegistered()
        {
            if (ZRoutedRpc.instance == null) return;
            try
            {
                // The generic arguments fix the payload order: element as int, position, colour as
                // an RGB vector, duration, radius, height. InvokeRoutedRPC and OnSpawnVfx must
                // match this order.
                ZRoutedRpc.instance.Register<int, Vector3, Vector3, float, float, float>(RpcSpawnVfx, OnSpawnVfx);
            }
            catch (Exception ex)
            {
                MTClassesPlugin.Log.LogWarning("VFX RPC already registered: " + ex.Message);
            }
        }

        public static void Broadcast(Element element, Vector3 pos, float duration, float radius, float height, Color color)
        {
            if (!MTClassesPlugin.SyncToOthers.Value || ZRoutedRpc.instance == null)
            {
                ElementFx.Spawn(element, pos, duration, radius, height, color);
                return;
            }
            try
            {
                // Alpha is not sent, and receivers rebuild the colour with alpha 1.
                ZRoutedRpc.instance.InvokeRoutedRPC(0L, RpcSpawnVfx,
                    (int)element, pos, new Vector3(color.r, color.g, color.b), duration, radius, height);
            }
            catch (Exception ex)
            {
                MTClassesPlugin.Log.LogError("VFX RPC failed, spawning locally: " + ex);
                ElementFx.Spawn(element, pos, duration, radius, height, color);
            }
        }

        private static void OnSpawnVfx(long sender, int element, Vector3 pos, Vector3 color, float duration, float radius, float height)
        {
            // Headless (dedicated server): nothing to draw.
            if (SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null) return;
            try
            {
                ElementFx.Spawn((Element)element, pos, duration, radius, height, new Color(color.x, color.y, color.z, 1f));
            }
            catch (Exception ex)
            {
                MTClassesPlugin.Log.LogError("OnSpawnVfx failed: " + ex);
            }
        }
    }

    [HarmonyPatch(typeof(ZNet), "Awake")]
    internal static class ZNetAwakePatch
    {
        /// <summary>
        /// Registering after ZNet.Awake puts the handler in place each time a network session
        /// starts. A repeat registration is caught and logged by EnsureRegistered.
        /// </summary>
        private static void Postfix()
        {
            RpcSync.EnsureRegistered();
        }
    }
}
