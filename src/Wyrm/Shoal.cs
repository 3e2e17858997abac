/*
 * Builds fish visuals from Valheim fish prefab meshes and swims them every frame in circles around
 * a fixed center, just under a fixed water level, with occasional arcing jumps. Create places the
 * holder object, stores center and level, and calls Build once. From then on Update drives each
 * Fish record's transforms directly. SeaEncounterRunner creates a shoal near a site, sets Panic
 * when the boil starts, and destroys its GameObject.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RootsAndRemedies.Foods.Wyrm;

/// <summary>
/// A shoal circling just under the surface — Valheim's own fish, not shells. Position, heading and
/// body roll are plain transforms updated every frame, so nothing here fights the engine and the
/// mesh comes from the same prefab the world uses (see <see cref="Build"/>).
/// </summary>
internal sealed class Shoal : MonoBehaviour
{
    /// <summary>
    /// One entry per built fish. Prefabs without a usable mesh get no entry.
    /// </summary>
    private readonly List<Fish> allFish = new();
    private Vector3 center;
    private float level;
    /// <summary>
    /// Set at the boil. It multiplies orbit speed by 2.2 and raises the tail-sway rate from 12 to
    /// 22.
    /// </summary>
    public bool Panic;

    internal static Shoal Create(Vector3 center, float level)
    {
        var go = new GameObject("RNR Shoal") { transform = { position = center } };
        var shoal = go.AddComponent<Shoal>();
        shoal.center = center;
        shoal.level = level;
        shoal.Build();
        return shoal;
    }

    private sealed class Fish
    {
        /// <summary>
        /// Angle is in radians and Speed in radians per second. A JumpStart of zero means the fish
        /// is not jumping.
        /// </summary>
        public float Angle, Speed, Radius, Depth, Bob, Phase, NextJump, JumpStart, JumpHeight, JumpLength;
        public Transform Holder, Body;
    }

    /// <summary>
    /// The same meshes Valheim uses for its fish — cut from the real prefabs, not built from
    /// primitives. Fish5 comes first; other fish remain as fallbacks in case that prefab is ever missing.
    /// </summary>
    private void Build()
    {
        // Fish5 alone is tried first. Only when it is absent are the other prefabs used, cycled by
        // index.
        GameObject[] prefabs = new[] { "Fish5" }.Select(ZNetScene.instance.GetPrefab).Where(p => p).ToArray();
        if (prefabs.Length == 0)
            prefabs = new[] { "Fish6", "Fish1", "Fish2" }.Select(ZNetScene.instance.GetPrefab).Where(p => p).ToArray();
        // With no fish prefab found the shoal stays empty and Update does nothing.
        if (prefabs.Length == 0) return;

        // There are always at least 30 fish. Example: ShoalSize 12 gives 30 and ShoalSize 50 gives
        // 50.
        for (int i = 0; i < Mathf.Max((int)Plugin.Instance.ShoalSize.Value, 30); i++)
        {
            GameObject prefab = prefabs[i % prefabs.Length];

            // The holder carries position and heading, and the child body carries scale and tail
            // sway, so each can change without the other.
            var holder = new GameObject("fish") { hideFlags = HideFlags.None };
            holder.transform.SetParent(transform, false);
            var visual = new GameObject("body");
            visual.transform.SetParent(holder.transform, false);

            // Take the mesh and materials straight from the prefab: the skinned mesh if there is one,
            // otherwise a plain mesh filter and renderer.
            Mesh mesh = null;
            Material[] mats = null;
            var smr = prefab.GetComponentInChildren<SkinnedMeshRenderer>(true);
            if (smr && smr.sharedMesh) { mesh = smr.sharedMesh; mats = smr.sharedMaterials; }
            else
            {
                var mf = prefab.GetComponentInChildren<MeshFilter>(true);
                var meshRenderer = mf ? mf.GetComponent<MeshRenderer>() : null;
                if (mf && meshRenderer) { mesh = mf.sharedMesh; mats = meshRenderer.sharedMaterials; }
            }
            if (!mesh) { Object.Destroy(holder); continue; }

            visual.AddComponent<MeshFilter>().sharedMesh = mesh;
            var renderer = visual.AddComponent<MeshRenderer>();
            renderer.sharedMaterials = mats;
            // Normalise every model to a fixed length so they read as fish of one shoal.
            float longest = Mathf.Max(mesh.bounds.size.z, mesh.bounds.size.x, 0.01f);
            visual.transform.localScale = Vector3.one * (1.1f / longest);
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

            // Each fish circles the boil at its own radius.
            float radius = 2.5f + Random.value * 3.5f;
            // Speed is a linear 2 to 3.5 units per second divided by the radius, so all fish move
            // at a similar pace along their circles. Example: radius 5 at 3 units per second gives
            // 0.6 rad/s. About 12% swim the other way, and the first jump comes 0.3 to 4 seconds
            // in.
            allFish.Add(new Fish
            {
                Holder = holder.transform, Body = visual.transform,
                Radius = radius, Angle = Random.value * Mathf.PI * 2f,
                Speed = ((Random.value < 0.12f ? -1f : 1f) * (2f + Random.value * 1.5f)) / radius,
                Depth = 0.05f + Random.value * 0.3f,
                Bob = Random.value * 6f, Phase = Random.value * 6f,
                NextJump = Time.time + Random.Range(0.3f, 4f)
            });
        }
    }

    private void Update()
    {
        float dt = Time.deltaTime, now = Time.time;
        float speedUp = Panic ? 2.2f : 1f;
        foreach (Fish fish in allFish)
        {
            fish.Angle += fish.Speed * dt * speedUp;
            var pos = center + new Vector3(Mathf.Cos(fish.Angle) * fish.Radius, 0f, Mathf.Sin(fish.Angle) * fish.Radius);
            // Swims 0.05 to 0.35 below the level, bobbing by 0.08.
            pos.y = level - fish.Depth + Mathf.Sin(now * 1.3f + fish.Bob) * 0.08f;
            // Tangent of the circle, flipped for negative speed, so each fish faces its direction
            // of travel.
            Vector3 dir = new Vector3(-Mathf.Sin(fish.Angle), 0f, Mathf.Cos(fish.Angle)) * Mathf.Sign(fish.Speed);

            // The odd fish breaks the surface and porpoises over it, the way the real ones do.
            float pitch = 0f;
            // A jump begins when it is due and none is running. JumpStart stores its start time.
            if (fish.JumpStart <= 0f && now >= fish.NextJump)
            {
                fish.JumpStart = now;
                fish.JumpLength = Random.Range(0.7f, 1.1f);
                fish.JumpHeight = Random.Range(0.9f, 1.6f);
            }
            if (fish.JumpStart > 0f)
            {
                float t = (now - fish.JumpStart) / fish.JumpLength;
                // The next jump comes 1.2 to 4.5 seconds after landing.
                if (t >= 1f) { fish.JumpStart = 0f; fish.NextJump = now + Random.Range(1.2f, 4.5f); }
                else
                {
                    // Parabola over normalised time t: 0.15 above the level at t 0 and 1, peaking
                    // JumpHeight higher at t 0.5. Pitch swings from -55 to 55 degrees to follow
                    // the arc.
                    pos.y = level + 0.15f + 4f * fish.JumpHeight * t * (1f - t);
                    pitch = Mathf.Lerp(-55f, 55f, t);
                }
            }

            fish.Holder.position = pos;
            if (dir.sqrMagnitude > 0.0001f)
                fish.Holder.rotation = Quaternion.LookRotation(dir) * Quaternion.Euler(pitch, 0f, 0f);
            // The body sways by up to 14 degrees of yaw, faster when panicking.
            fish.Body.localRotation = Quaternion.Euler(0f, Mathf.Sin(now * (Panic ? 22f : 12f) + fish.Phase) * 14f, 0f);
        }
    }
}
