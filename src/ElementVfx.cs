/*
 * Builds the local visual for one strike from effect prefabs looked up by name in the scene. Spawn
 * derives a scale and lifetime for each layer from the strike's duration, radius and height.
 * SpawnLocal instantiates each resolved prefab without network setup, strips its behaviours,
 * colliders and rigidbodies, tints what is left and schedules its destruction. A short point light
 * adds the flash. Missing prefab lists are warned about once per list and neutralize errors once
 * per session, through static state shared by all spawns.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MTClasses
{
    /// Spawns local, inert copies of vanilla effect prefabs (bolt, sparks, area) plus a short point-light flash.
    internal static class ElementVfx
    {
        /// <summary>
        /// Holds the joined candidate lists already warned about, so each missing set is logged
        /// only once.
        /// </summary>
        private static readonly HashSet<string> MissingWarned = new HashSet<string>();
        private static bool _neutralizeErrorLogged;

        public static void Spawn(ElementDef def, Vector3 pos, float duration, float radius, float height, Color color)
        {
            // The lifetime is at least 0.5 s. The spark and area layers are further capped at 2.5
            // s.
            float lifetime = Mathf.Max(0.5f, duration);
            // The bolt grows with radius and height. With the defaults 0.5 and 1.8, the scale is
            // 0.8 + 0.3 + 0.72 = 1.82, and it is clamped to 0.8..4.
            float boltScale = Mathf.Clamp(0.8f + radius * 0.6f + height * 0.4f, 0.8f, 4f);
            SpawnLocal(def.BoltPrefabs, pos, boltScale, lifetime, color);
            SpawnLocal(def.SparkPrefabs, pos, 1f, Mathf.Min(lifetime, 2.5f), color);
            // The area layer scale follows the radius within 0.5..3, so radius 5 gives 3.
            SpawnLocal(def.AoePrefabs, pos, Mathf.Clamp(radius, 0.5f, 3f), Mathf.Min(lifetime, 2.5f), color);
            SpawnFlash(pos, color, radius);
        }

        private static void SpawnFlash(Vector3 pos, Color color, float radius)
        {
            var go = new GameObject("MT_WindLightningFlash");
            go.transform.position = pos + Vector3.up * 1.2f;
            Light light = go.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = color;
            // The light reaches at least 6 units. Radius 2 gives 16.
            light.range = Mathf.Max(6f, radius * 8f);
            light.intensity = 4f;
            // The flash always lasts 0.25 s, whatever the duration.
            UnityEngine.Object.Destroy(go, 0.25f);
        }

        private static GameObject SpawnLocal(string[] candidates, Vector3 pos, float scale, float lifetime, Color color)
        {
            GameObject prefab = ResolvePrefab(candidates);
            if (prefab == null) return null;

            // Instantiate without network registration: this copy is purely visual.
            bool previous = ZNetView.m_forceDisableInit;
            ZNetView.m_forceDisableInit = true;
            GameObject instance;
            try
            {
                instance = UnityEngine.Object.Instantiate(prefab, pos, Quaternion.identity);
            }
            finally
            {
                ZNetView.m_forceDisableInit = previous;
            }
            // This multiplies the prefab's own scale instead of replacing it.
            instance.transform.localScale *= scale;
            Neutralize(instance);
            Tint(instance, color);
            UnityEngine.Object.Destroy(instance, lifetime);
            return instance;
        }

        private static GameObject ResolvePrefab(string[] candidates)
        {
            // Returns null until ZNetScene exists, for example before a world is loaded.
            if (candidates == null || candidates.Length == 0 || ZNetScene.instance == null) return null;
            // Candidates are tried in order and the first prefab found wins.
            foreach (string name in candidates)
            {
                GameObject prefab = ZNetScene.instance.GetPrefab(name);
                if (prefab != null) return prefab;
            }
            string key = string.Join(", ", candidates);
            if (MissingWarned.Add(key))
                MTClassesPlugin.Log.LogWarning("Vanilla VFX not found: " + key);
            return null;
        }

        private static void Neutralize(GameObject go)
        {
            // Each component is disabled first because Destroy only takes effect at the end of the
            // frame. ParticleSystem and Renderer are not Behaviours, so they stay and keep the
            // effect visible.
            Behaviour[] behaviours = go.GetComponentsInChildren<Behaviour>(true);
            for (int i = 0; i < behaviours.Length; i++)
            {
                try
                {
                    behaviours[i].enabled = false;
                    UnityEngine.Object.Destroy(behaviours[i]);
                }
                catch (Exception ex)
                {
                    LogNeutralizeOnce(ex);
                }
            }

            Collider[] colliders = go.GetComponentsInChildren<Collider>(true);
            for (int i = 0; i < colliders.Length; i++)
            {
                try
                {
                    colliders[i].enabled = false;
                    UnityEngine.Object.Destroy(colliders[i]);
                }
                catch (Exception ex)
                {
                    LogNeutralizeOnce(ex);
                }
            }

            Rigidbody[] bodies = go.GetComponentsInChildren<Rigidbody>(true);
            for (int i = 0; i < bodies.Length; i++)
            {
                try
                {
                    // Making the body kinematic stops physics from moving the copy before the
                    // deferred Destroy runs.
                    bodies[i].isKinematic = true;
                    UnityEngine.Object.Destroy(bodies[i]);
                }
                catch (Exception ex)
                {
                    LogNeutralizeOnce(ex);
                }
            }
        }

        private static void LogNeutralizeOnce(Exception ex)
        {
            if (_neutralizeErrorLogged) return;
            _neutralizeErrorLogged = true;
            MTClassesPlugin.Log.LogWarning("Neutralize error (reported once): " + ex.Message);
        }

        private static void Tint(GameObject go, Color color)
        {
            // The main module is a handle to the live system, so setting startColor on the local
            // copy still changes the particles.
            foreach (ParticleSystem ps in go.GetComponentsInChildren<ParticleSystem>(true))
            {
                ParticleSystem.MainModule main = ps.main;
                main.startColor = color;
            }
            foreach (TrailRenderer trail in go.GetComponentsInChildren<TrailRenderer>(true))
                trail.startColor = color;
            foreach (LineRenderer line in go.GetComponentsInChildren<LineRenderer>(true))
                line.startColor = color;
            foreach (Light light in go.GetComponentsInChildren<Light>(true))
                light.color = color;
        }
    }
}
