/*
 * Builds a skinned serpent from the bones and mesh that WyrmMesh.Load returns, then poses those
 * bones every frame from three inputs its parent writes: Flying, Speed and Roar. Build makes a
 * child "visual" object, rebuilds the bone hierarchy under it, and binds a copy of the mesh to
 * those bones. LateUpdate then runs three motions. A travelling sine bends the spine bones
 * sideways. A roar lifts and pitches the front of the body. The wings fold and shrink on the
 * ground, and unfold and beat in the air.
 */
using UnityEngine;

namespace RootsAndRemedies.Foods.Wyrm;

/// <summary>
/// Builds the skinned Brinewyrm mesh and animates it from its parent's motion:
/// a sine wave travelling tail-to-head through the body, a steady flap while airborne,
/// the wings folding away on the ground, and the neck and head lifting on a roar.
/// One per spawned creature.
/// </summary>
internal sealed class WyrmRig : MonoBehaviour
{
    public bool Flying;      // the parent is airborne
    public float Speed;      // forward speed in metres/second
    public float Roar;       // 0..1, set by the parent

    /// <summary>How big the serpent travels: 0 still, 1 the tuned sine, more exaggerates.</summary>
    public float WaveAmount = 1f;

    private Transform root;
    private Transform[] bones;
    private int boneCount;
    private Transform wingL, wingR;
    private float[] baseZ;        // spine bone rest Z, head is largest
    /// <summary>
    /// fold starts at 1, so a new rig shows its wings folded until Flying turns it toward 0; phase
    /// and flap only grow, since they feed Sin and Cos.
    /// </summary>
    private float phase, flap, fold = 1f, roarSmooth;
    private SkinnedMeshRenderer renderer;

    private const int Spine = 16; // S0 tail .. S15 head

    /// <summary>
    /// A bone's parent index must be lower than its own index, because the parent's Transform is
    /// read from rig.bones while the loop is still filling it.
    /// </summary>
    internal static WyrmRig Build(GameObject host, Material material, float worldScale)
    {
        WyrmMesh mesh = WyrmMesh.Load();
        var visual = new GameObject("RNR Brinewyrm visual");
        visual.transform.SetParent(host.transform, false);
        visual.transform.localScale = Vector3.one * worldScale;

        var rig = visual.AddComponent<WyrmRig>();
        int count = mesh.BoneNames.Length;
        rig.bones = new Transform[count];
        rig.boneCount = count;
        rig.baseZ = new float[Spine];

        for (int i = 0; i < count; i++)
        {
            var go = new GameObject(mesh.BoneNames[i]);
            Transform parent = mesh.Parents[i] < 0 ? visual.transform : rig.bones[mesh.Parents[i]];
            go.transform.SetParent(parent, false);
            go.transform.localPosition = mesh.BoneLocal[i];
            go.transform.localRotation = Quaternion.identity;
            rig.bones[i] = go.transform;

            // Only names of the form S<number> below 16 fill baseZ; for example "S3" stores its
            // rest Z in baseZ[3].
            if (mesh.BoneNames[i].StartsWith("S") && int.TryParse(mesh.BoneNames[i].Substring(1), out int s) && s < Spine)
                rig.baseZ[s] = mesh.BoneLocal[i].z;
            if (mesh.BoneNames[i] == "WL") rig.wingL = go.transform;
            if (mesh.BoneNames[i] == "WR") rig.wingR = go.transform;
        }
        // LateUpdate treats bones[0] as this root and bones[1..16] as S0..S15 in order.
        rig.root = rig.bones[0];

        // bind each bone's world transform the way it was authored
        var bind = new Matrix4x4[count];
        for (int i = 0; i < count; i++)
            bind[i] = rig.bones[i].worldToLocalMatrix * visual.transform.localToWorldMatrix;

        // Setting bindposes on a copy leaves the loaded mesh unchanged.
        var skinnedMesh = Object.Instantiate(mesh.Mesh);
        skinnedMesh.bindposes = bind;

        var smr = visual.AddComponent<SkinnedMeshRenderer>();
        smr.sharedMesh = skinnedMesh;
        smr.bones = rig.bones;
        smr.rootBone = rig.root;
        smr.sharedMaterial = material;
        smr.updateWhenOffscreen = true;
        smr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
        smr.receiveShadows = true;
        rig.renderer = smr;
        return rig;
    }

    private void LateUpdate()
    {
        if (bones is null) return;
        float dt = Time.deltaTime;

        // the wings unfold in about half a second once airborne and fold again on landing
        fold = Mathf.MoveTowards(fold, Flying ? 0f : 1f, dt * 2.2f);
        // A roar ramps in over about a third of a second instead of snapping.
        roarSmooth = Mathf.MoveTowards(roarSmooth, Roar, dt * 3f);

        // Speed above 12 m/s adds nothing; at 4 m/s the phase advances 1.2 + 1.4 = 2.6 per second.
        phase += dt * (1.2f + Mathf.Clamp(Speed, 0f, 12f) * 0.35f);
        // On the ground at 3 m/s with WaveAmount 1, this gives 0.9 × 0.75 = 0.675; in flight the
        // same speed gives 0.1875.
        float amplitude = (Flying ? 0.25f : 0.9f) * WaveAmount * Mathf.Lerp(0.5f, 1f, Mathf.Clamp01(Speed / 6f));

        // the wave travels tail-to-head; each spine bone answers it a little later
        // than the one behind it, which is what makes a body curl
        for (int i = 0; i < Spine; i++)
        {
            float z = baseZ[i];
            float mask = 1f - Mathf.Clamp01(z / Mathf.Max(baseZ[Spine - 1], 0.01f)); // strongest at the tail
            // Each unit of rest Z delays the sine by 0.55 radians.
            float x = amplitude * mask * Mathf.Sin(phase * 2.2f - z * 0.55f);
            // lean is minus the slope of x along z, so Atan(-lean) yaws each bone along the curve.
            float lean = amplitude * mask * 0.55f * Mathf.Cos(phase * 2.2f - z * 0.55f);

            var bone = bones[1 + i];
            float rise = 0f;
            if (roarSmooth > 0f)
            {
                // This is 0 up to 55% of the head's rest Z and 1 at the head; a bone at 77.5% gets
                // 0.5, so at full roar it rises 0.25 × 1.6 = 0.4.
                float headward = Mathf.Clamp01((z / baseZ[Spine - 1] - 0.55f) / 0.45f);
                rise = headward * headward * roarSmooth * 1.6f; // lift the neck and the head
            }
            bone.localPosition = new Vector3(x, rise, z);
            bone.localRotation = Quaternion.Euler(-roarSmooth * 18f * Mathf.Clamp01((z / baseZ[Spine - 1] - 0.5f) * 2f),
                                                  Mathf.Atan(-lean) * Mathf.Rad2Deg, 0f);
        }

        // stone wings folded along the back, freed and flapping once airborne
        flap += dt * (Flying ? 5.5f : 0f);
        // The beat swings ±28° at 5.5 rad/s, about 0.88 beats a second.
        float beat = Flying ? Mathf.Sin(flap) * 28f : 0f;
        // With fold = 1 the wings turn 88° and tilt -50° at half size; with fold = 0 all three
        // angles are 0 and the scale is 1.
        float spread = 88f * fold, dihedral = -50f * fold, scale = Mathf.Lerp(1f, 0.5f, fold);
        if (wingL)
        {
            // The rightmost rotation applies first: spread, then dihedral, then the beat; the
            // right wing mirrors the signs.
            wingL.localRotation = Quaternion.Euler(0f, 0f, -beat) * Quaternion.Euler(dihedral, 0f, 0f) * Quaternion.Euler(0f, -spread, 0f);
            wingL.localScale = Vector3.one * scale;
        }
        if (wingR)
        {
            wingR.localRotation = Quaternion.Euler(0f, 0f, beat) * Quaternion.Euler(dihedral, 0f, 0f) * Quaternion.Euler(0f, spread, 0f);
            wingR.localScale = Vector3.one * scale;
        }
    }

    /// <summary>
    /// Only the renderer changes; LateUpdate keeps posing bones while it is hidden.
    /// </summary>
    internal void SetVisible(bool visible) { if (renderer) renderer.enabled = visible; }
}
