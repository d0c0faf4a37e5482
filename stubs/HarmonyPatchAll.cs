/*
 * Stand-in for the PatchAll(Type) overload of the Harmony fork that BepInEx ships, which no
 * package registry serves. Lib.Harmony from NuGet applies the patch class itself.
 */
using System;

namespace HarmonyLib
{
    public static class HarmonyPatchAll
    {
        /// <summary>Applies the Harmony patch attributes of one class.</summary>
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
    }
}
