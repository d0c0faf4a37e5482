/*
 * Stand-in for the dependency mod mushokutensei.magia (namespace MT.Magia), which no package
 * registry serves: the wind dash's effect call that the plug-in patches. Its body leaves a short
 * lived wind effect at the player, so a test can see whether the body ran.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace MT.Magia
{
    public static class WindImpulseVfx
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Spawn(Player player)
        {
            var go = new GameObject("MT_Magia_WindImpulse");
            go.transform.position = player.transform.position;
            Object.Destroy(go, 1f);
        }
    }
}
