// Stand-in for the game's status effects (StatusEffect, SE_Stats): names, timing, cooldown and tooltip text.
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

public class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public string m_category = "";
    public string m_tooltip = "";
    public Sprite m_icon;
    public float m_ttl;
    public float m_cooldown;
    /// <summary>Seconds since the effect started.</summary>
    public float m_time;

    /// <summary>Each character gets its own copy of the effect.</summary>
    public StatusEffect Clone()
    {
        var copy = Instantiate(this);
        copy.name = name;
        return copy;
    }

    public bool IsDone() => m_ttl > 0f && m_time > m_ttl;

    public float GetRemaningTime() => m_ttl - m_time;

    protected Character m_character;

    public virtual void Setup(Character character) => m_character = character;

    public virtual void UpdateStatusEffect(float dt) => m_time += dt;

    public virtual string GetTooltipString() => m_tooltip;

    public virtual void ModifyRunStaminaDrain(float baseDrain, ref float drain) { }
    public virtual void ModifyBlockStaminaUsage(float baseStaminaUse, ref float staminaUse) { }
    public virtual void ModifyAttackStaminaUsage(float baseStaminaUse, ref float staminaUse) { }
    public virtual void ModifyJumpStaminaUsage(float baseStaminaUse, ref float staminaUse) { }
    public virtual void ModifyDodgeStaminaUsage(float baseStaminaUse, ref float staminaUse) { }
    public virtual void ModifyStaminaRegen(ref float staminaMultiplier) { }
}

public class SE_Stats : StatusEffect
{
    /// <summary>The effect's own text and its duration, with $words left for the UI.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override string GetTooltipString()
    {
        var text = new StringBuilder(m_tooltip);
        if (m_ttl > 0f)
        {
            if (text.Length > 0) text.Append('\n');
            text.Append("$se_ttl: <color=orange>" + m_ttl + "</color>");
        }
        return text.ToString();
    }
}
