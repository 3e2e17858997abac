/*
 * Turns a console argument array into a request, setting Valid only when the action is known,
 * every value is in range and no token is left over.
 */
using System;
using System.Linq;

namespace RootsAndRemedies.Foods
{
    internal sealed class FoodCommandRequest
    {
        internal bool Valid;
        internal string Action;
        internal string Id;
        internal int Amount = 1;
        internal int Tier = 1;

        // Console grammar: spawn [food] <id> [amount] [tier].
        internal static FoodCommandRequest Parse(string[] args)
        {
            var r = new FoodCommandRequest();
            // Empty input returns a request with Valid false and a null Action.
            if (args.Length == 0) return r;
            r.Action = args[0].ToLowerInvariant();

            if (r.Action == "list" || r.Action == "status")
            {
                r.Valid = args.Length == 1;          // any extra token must not silently imply success
                return r;
            }
            if (r.Action != "spawn") return r;

            int i = 1;
            if (i < args.Length && args[i].Equals("food", StringComparison.OrdinalIgnoreCase)) i++;
            // The id is optional and only a token beginning with F is treated as one; "spawn food
            // f03 5 2" gives Id "F03", Amount 5, Tier 2 and Valid true, while "spawn 5" leaves Id
            // null with Amount 5.
            if (i < args.Length && args[i].StartsWith("F", StringComparison.OrdinalIgnoreCase))
            {
                r.Id = args[i++].ToUpperInvariant();
                if (!FoodCatalog.All.Any(d => d.Id == r.Id)) return r;
            }
            if (i < args.Length)
            {
                // A failed parse writes 0 into Amount, so this early return leaves an invalid
                // request holding Amount 0.
                if (!int.TryParse(args[i++], out r.Amount) || r.Amount < 1 || r.Amount > 20) return r;
            }
            if (i < args.Length)
            {
                if (!int.TryParse(args[i++], out r.Tier) || r.Tier < 1 || r.Tier > 3) return r;
            }
            r.Valid = i == args.Length;
            return r;
        }
    }
}
