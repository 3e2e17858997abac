using System;
using System.Collections.Generic;
using System.Linq;

namespace RootsAndRemedies.Foods
{
    /// <summary>
    /// Pure decision rules for the food machines, kept free of Unity.
    /// Holds behaviour, never content.
    /// </summary>
    internal static class ProcessingRules
    {
        internal const int Capacity = 12;
        internal const int FuelMax = 50;

        /// <summary>
        /// Spends burn time against the queue and returns what came off, in queue order.
        /// Progress only builds while something is queued; every completion in one call uses
        /// the current tier, and the tier resets once the fuel runs out.
        /// </summary>
        internal static List<string> Advance(ref float fuel, ref int tier, ref float progress,
            List<string> queue, float dt, float secondsPerFood, Func<string, int, string> outName)
        {
            var done = new List<string>();
            // With no fuel or no positive dt, fuel, tier and progress are left untouched.
            if (fuel <= 0f || dt <= 0f) return done;
            // Burn is capped at the remaining fuel. Fuel 3 with dt 5 burns 3.
            float burned = Math.Min(dt, fuel);
            fuel -= burned;
            if (queue.Count > 0)
            {
                progress += burned;
                // A long dt can finish several items. With progress at 0, 25 burned and 10 s per
                // food, two come off and 5 carries over.
                while (queue.Count > 0 && progress >= secondsPerFood)
                {
                    progress -= secondsPerFood;
                    var made = outName(queue[0], tier);
                    // A null name still consumes the queued item, but yields nothing.
                    if (made != null) done.Add(made);
                    queue.RemoveAt(0);
                }
                // An emptied queue drops the leftover progress, so the next item starts from zero.
                if (queue.Count == 0) progress = 0f;
            }
            else progress = 0f;
            // Small float residue counts as empty, so the tier resets.
            if (fuel <= 0.001f) { fuel = 0f; tier = 0; }
            return done;
        }

        /// <summary>
        /// haveCounts[i] is the number carried of tier i+1. With something already burning the
        /// answer is that tier or nothing — adding a different wood to a lit oven is never the
        /// intent; blockedByOther tells whether another tier was carried.
        /// Nothing burning takes one from the bottom or, when asked, from the top.
        /// </summary>
        internal static int ChooseFuelTier(int burningTier, int[] haveCounts, bool best,
            out bool blockedByOther)
        {
            blockedByOther = false;
            if (burningTier > 0)
            {
                if (haveCounts[burningTier - 1] > 0) return burningTier;
                // Only tiers 1 to 3 exist, so haveCounts needs at least three entries.
                blockedByOther = Enumerable.Range(1, 3).Any(t => t != burningTier && haveCounts[t - 1] > 0);
                return 0;
            }
            var have = Enumerable.Range(1, 3).Where(t => haveCounts[t - 1] > 0).ToList();
            if (have.Count == 0) return 0;
            return best ? have.Max() : have.Min();
        }

        /// <summary>
        /// Slot s shows the queue position counted from this shelf's head; a slot whose wrapped
        /// position is past the queue end is an empty spot.
        /// </summary>
        internal static int RackIndex(int slot, int head, int queueCount)
        {
            // The double modulo keeps negative differences in 0..11. Slot 2 with head 5 gives -3,
            // then 9.
            int w = (((slot - head) % Capacity) + Capacity) % Capacity;
            return w < queueCount ? w : -1;
        }

        /// <summary>
        /// Shelf s holds queue positions from s*4 on; a shelf past the last occupied one
        /// shows nothing.
        /// </summary>
        internal static int ShelfIndex(int shelf, int queueCount) =>
            shelf >= (queueCount + 3) / 4 ? -1 : shelf * 4;

        /// <summary>How many whole pieces of wood still fit, with a small tolerance
        /// for float rounding.</summary>
        internal static int FuelSpace(float fuel, float secondsPerWood)
        {
            // The +0.001 turns 0.9999 into 1. Example: 50 * 60 = 3000 s of capacity, with 2940
            // held, leaves room for 1. Fuel above capacity gives a negative count.
            return (int)Math.Floor((FuelMax * secondsPerWood - fuel) / secondsPerWood + 0.001f);
        }
    }
}
