/*
 * The stone beasts in play. RnrStoneCreature keeps a stone creature alive: below 20% health it
 * turns to stone and mends to 75% over 7 s, at most once per 30 s. RnrGreylingBehaviour shows it
 * on the Stone Greyling's rig: while the creature is stone its AI and animator rest, its bones blend
 * to the stone rotations and its body sinks by Drop; otherwise it keeps the stretched bone lengths
 * and takes its rush attack from range and its quick one up close.
 */
using System.Linq;
using UnityEngine;

namespace RootsAndRemedies.Foods.StoneBeasts;

internal sealed class RnrStoneCreature : MonoBehaviour
{
    internal const float TurnBelow = 0.2f;
    internal const float MendTo = 0.75f;
    internal const float MendSeconds = 7f;
    internal const float Cooldown = 30f;

    private Character character;
    /// <summary>
    /// Seconds of stone left; 0 while alive.
    /// </summary>
    private float stoneLeft;
    /// <summary>
    /// Seconds since the last turn; a new creature may turn at once.
    /// </summary>
    private float sinceTurn = Cooldown;
    private float mendPerSecond;

    internal bool IsStone => stoneLeft > 0f;

    private void Awake() => character = GetComponent<Character>();

    private void Update()
    {
        if (!character || character.IsDead()) return;
        float dt = Time.deltaTime;
        sinceTurn += dt;
        float mended = character.GetMaxHealth() * MendTo;
        if (IsStone)
        {
            // Hits while stone still count; the mending goes on from where they leave it.
            float step = Mathf.Min(dt, stoneLeft);
            stoneLeft -= step;
            character.SetHealth(Mathf.Min(character.GetHealth() + mendPerSecond * step, mended));
            return;
        }
        if (character.GetHealth() >= character.GetMaxHealth() * TurnBelow || sinceTurn < Cooldown) return;
        sinceTurn = 0f;
        stoneLeft = MendSeconds;
        mendPerSecond = (mended - character.GetHealth()) / MendSeconds;
    }
}

internal sealed class RnrGreylingBehaviour : MonoBehaviour
{
    public Transform[] Bones;
    public Vector3[] LocalPos;
    /// <summary>
    /// Each bone's length factor, as GreylingPose gives it; LocalPos holds the stretched positions.
    /// </summary>
    public float[] Lengths;
    /// <summary>
    /// Rest and Stone rotations are relative to the creature's root.
    /// </summary>
    public Quaternion[] Rest;
    public Quaternion[] Stone;
    public Transform Visual;
    public Vector3 VisualPos;
    public float Drop;
    public string RushItem;
    public string QuickItem;

    private RnrStoneCreature stone;
    private Animator animator;
    private BaseAI ai;
    private Humanoid humanoid;
    /// <summary>
    /// 0 the living pose, 1 the stone pose.
    /// </summary>
    private float blend;

    private void Awake()
    {
        stone = GetComponent<RnrStoneCreature>();
        animator = GetComponentInChildren<Animator>(true);
        ai = GetComponent<BaseAI>();
        humanoid = GetComponent<Humanoid>();
    }

    private void LateUpdate()
    {
        bool isStone = stone && stone.IsStone;
        // The pose turns in half a second either way.
        blend = Mathf.MoveTowards(blend, isStone ? 1f : 0f, Time.deltaTime * 2f);
        if (ai) ai.enabled = !isStone;
        if (animator) animator.enabled = blend <= 0f;
        Quaternion root = transform.rotation;
        for (int i = 0; i < Bones.Length; i++)
        {
            // Animations move bones; the stretched lengths stay.
            Bones[i].localPosition = LocalPos[i];
            if (blend > 0f) Bones[i].rotation = root * Quaternion.Slerp(Rest[i], Stone[i], blend);
        }
        Visual.localPosition = VisualPos + Vector3.down * (Drop * blend);
        if (!isStone) PickAttack();
    }

    /// <summary>
    /// The weapon for the target's distance: the rush from its least reach on, the quick one closer.
    /// </summary>
    private void PickAttack()
    {
        Character target = ai is MonsterAI monster ? monster.GetTargetCreature() : null;
        if (!target || !humanoid) return;
        var items = humanoid.GetInventory().GetAllItems();
        ItemDrop.ItemData rush = items.FirstOrDefault(i => i.m_dropPrefab && i.m_dropPrefab.name == RushItem);
        ItemDrop.ItemData quick = items.FirstOrDefault(i => i.m_dropPrefab && i.m_dropPrefab.name == QuickItem);
        float distance = Vector3.Distance(target.transform.position, transform.position);
        ItemDrop.ItemData pick = rush != null && distance >= rush.m_shared.m_aiAttackRangeMin ? rush : quick;
        if (pick != null && humanoid.GetCurrentWeapon() != pick) humanoid.EquipItem(pick);
    }
}
