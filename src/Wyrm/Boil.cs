/*
 * Makes a bubbling-water effect at the water surface from five looping particle systems that share
 * one generated soft-circle material. Create positions the object at the given level, and Build
 * makes the systems through Make. Stop turns emission off and destroys the object 3.5 seconds
 * later. SeaEncounterRunner creates one when the boil starts and stops it when the serpents spawn.
 */
using UnityEngine;

namespace RootsAndRemedies.Foods.Wyrm;

/// <summary>
/// The boil — and nothing else. Zero alpha at the start and at the end with a soft hump between,
/// so it fades in from nothing and fades out to nothing instead of popping on and off with a hard
/// pop of bubbles on the way out.
/// </summary>
internal sealed class Boil : MonoBehaviour
{
    /// <summary>
    /// Filled by Build and walked by Stop to disable every emitter.
    /// </summary>
    private ParticleSystem[] systems;
    /// <summary>
    /// Shared by all boils and built on first use by Sprite.
    /// </summary>
    private static Material material;

    internal static Boil Create(Vector3 center, float level)
    {
        var go = new GameObject("RNR Boil");
        center.y = level;
        go.transform.position = center;
        Boil boil = go.AddComponent<Boil>();
        boil.Build();
        return boil;
    }

    private static Material Sprite()
    {
        if (material) return material;
        var tex = new Texture2D(32, 32, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
        for (int y = 0; y < 32; y++)
            for (int x = 0; x < 32; x++)
            {
                // Distance from the 32-texel grid's center at 15.5, normalised so the edge is 1.
                // Alpha falls from 1 to 0 across it and is then softened by smoothstep. Example:
                // distance 7.75 gives 0.5, and smoothstep keeps it at 0.5.
                float d = Vector2.Distance(new Vector2(x, y), new Vector2(15.5f, 15.5f)) / 15.5f;
                float a = Mathf.Clamp01(1f - d);
                a = a * a * (3f - 2f * a);
                tex.SetPixel(x, y, new Color(1f, 1f, 1f, a));
            }
        tex.Apply();
        // Falls back to a particle shader if Sprites/Default is not found. Render queue 3200 draws
        // it after the standard transparent queue at 3000.
        material = new Material(Shader.Find("Sprites/Default") ?? Shader.Find("Particles/Standard Unlit"))
        {
            name = "RNR boil",
            mainTexture = tex,
            renderQueue = 3200
        };
        return material;
    }

    /// <summary>
    /// Each argument is a central value. Lifetime, speed and size are randomised around it, so
    /// speed 7.5 gives 4.5 to 10.5. A negative gravity modifier makes particles rise, and lift
    /// raises the emitter above the surface.
    /// </summary>
    private ParticleSystem Make(string name, float rate, float lifetime, float size, float speed, float gravity, float alpha, float radius, float lift)
    {
        var go = new GameObject(name);
        go.transform.SetParent(transform, false);
        go.transform.localPosition = new Vector3(0f, lift, 0f);
        // Rotated so the emitting circle lies flat on the water.
        go.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);
        var ps = go.AddComponent<ParticleSystem>();
        ParticleSystem.MainModule main = ps.main;
        main.loop = true;
        main.startLifetime = new ParticleSystem.MinMaxCurve(lifetime * 0.7f, lifetime * 1.2f);
        main.startSpeed = new ParticleSystem.MinMaxCurve(speed * 0.6f, speed * 1.4f);
        main.startSize = new ParticleSystem.MinMaxCurve(size * 0.5f, size * 1.4f);
        main.startColor = new Color(0.92f, 0.97f, 1f, alpha);
        main.gravityModifier = gravity;
        // World space leaves particles where they were born.
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        main.maxParticles = 4000;
        ParticleSystem.EmissionModule emission = ps.emission;
        emission.rateOverTime = rate;
        ParticleSystem.ShapeModule shape = ps.shape;
        shape.enabled = true;
        shape.shapeType = ParticleSystemShapeType.Circle;
        shape.radius = radius;
        shape.radiusThickness = 1f;
        ParticleSystem.ColorOverLifetimeModule col = ps.colorOverLifetime;
        col.enabled = true;
        var gradient = new Gradient();
        gradient.SetKeys(
            new GradientColorKey[] { new(Color.white, 0f), new(Color.white, 1f) },
            new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.15f), new GradientAlphaKey(0f, 1f) });
        col.color = gradient;
        var renderer = go.GetComponent<ParticleSystemRenderer>();
        renderer.material = Sprite();
        renderer.renderMode = ParticleSystemRenderMode.Billboard;
        renderer.sortingOrder = 5;
        return ps;
    }

    private void Build()
    {
        // Bubbles pouring up through the whole plume, foam at the surface, spray, a few hard jets,
        // and a wide slow mist — not one fountain.
        systems = new[]
        {
            Make("bubbles", 600f, 1.2f, 0.7f, 1.8f, -0.25f, 0.9f, 5.2f, 0.05f),
            Make("foam", 260f, 1.4f, 1.1f, 2.4f, 0.2f, 0.8f, 4.6f, 0.15f),
            Make("spray", 420f, 1.3f, 0.2f, 7.5f, 1.6f, 0.95f, 4.4f, 0.1f),
            Make("jets", 30f, 1.6f, 1.8f, 9f, 1.8f, 0.7f, 1.4f, 0.1f),
            Make("mist", 60f, 3.2f, 4.5f, 0.8f, 0f, 0.28f, 5f, 0.5f)
        };
    }

    internal void Stop()
    {
        foreach (ParticleSystem system in systems)
        {
            if (!system) continue;
            ParticleSystem.EmissionModule emission = system.emission;
            emission.enabled = false;
        }
        // Emission stops at once, and particles already alive play on until the object is
        // destroyed 3.5 seconds later.
        Destroy(gameObject, 3.5f);
    }
}
