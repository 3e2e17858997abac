/*
 * Each frame one factor scales the Lamp's intensity and, from its stored base colour, the alpha of
 * every material passed to Add, so the fade never compounds; Phase offsets the wave.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RootsAndRemedies.Foods.Quests
{
    internal sealed class QuestBeacon : MonoBehaviour
    {
        internal float Phase;
        internal Light Lamp;

        private readonly List<Material> mats = new List<Material>();
        private readonly List<Color> bases = new List<Color>();

        internal void Add(Material m, Color c)
        {
            mats.Add(m);
            bases.Add(c);
        }

        private void Update()
        {
            // Runs from 0.64 to 1.0 about every three seconds, so the intensity swings from 1.41
            // to 2.2.
            float pulse = 0.82f + 0.18f * Mathf.Sin(Time.time * 2.1f + Phase);
            if (Lamp)
            {
                Lamp.intensity = 2.2f * pulse;
            }
            for (int i = 0; i < mats.Count; i++)
            {
                if (mats[i])
                {
                    mats[i].color = new Color(bases[i].r, bases[i].g, bases[i].b, bases[i].a * pulse);
                }
            }
        }
    }
}
