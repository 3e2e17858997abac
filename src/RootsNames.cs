using System;
using System.Collections.Generic;
using HarmonyLib;

namespace RootsAndRemedies.Foods
{
    /// <summary>
    /// Item, recipe, station, piece and plant names are declared in code and used as
    /// their own language keys. They are translated where they are read: every localized
    /// string passes through Translate. Only the names are touched; a quality label in
    /// brackets after a name is translated along with it.
    /// </summary>
    internal static class RootsNames
    {
        // Names the mod declares outside the catalogs.
        private static readonly string[] Others = new string[]
        {
            Tr.N("Mosquito Trap"), Tr.N("Rosemary Planter"), Tr.N("Potted Flytrap"),
            Tr.N("Oyster Mushroom Wall Planter"), Tr.N("Wicker Drying Rack"), Tr.N("Clay Smokehouse"),
            Tr.N("Clay Salt Pan"), Tr.N("Screw Press"), Tr.N("Sunflower"), Tr.N("Mugwort"),
        };

        private static HashSet<string> names;
        private static HashSet<string> labels;

        private static void Fill()
        {
            names = new HashSet<string>(Others);
            foreach (var d in FoodCatalog.All)
                names.Add(d.Name);
            foreach (var p in PlantCatalog.Items)
                names.Add(p.Name);
            foreach (var p in PlantCatalog.PlantNames)
                names.Add(p);
            foreach (var n in GardenObjects.Names)
                names.Add(n);
            // The quality labels printed after a name.
            labels = new HashSet<string> { Tr.N("Poor"), Tr.N("Fine"), Tr.N("Best") };
        }

        internal static string Translate(string text)
        {
            // In English the names are already their own text, so nothing is looked up.
            if (string.IsNullOrEmpty(text) || Tr.Language == "English") return text;
            // The set is filled once, on the first non-English call, from the catalogs as they are
            // at that time.
            if (names == null) Fill();
            if (names.Contains(text)) return Tr.T(text);
            if (text.EndsWith("]"))
            {
                // "Salted Fish [Fine]" splits into the name "Salted Fish" and the label "Fine". sp
                // > 0 requires a non-empty name.
                int sp = text.LastIndexOf(" [");
                if (sp > 0)
                {
                    // Length minus sp minus 3 drops the " [" and the closing "]".
                    string kind = text.Substring(sp + 2, text.Length - sp - 3);
                    string name = text.Substring(0, sp);
                    if (labels.Contains(kind) && names.Contains(name))
                        return Tr.T(name) + " [" + Tr.T(kind) + "]";
                }
            }
            return text;
        }
    }

    // Every localized string is handed to Translate once the game has localized it.
    [HarmonyPatch(typeof(Localization), "Localize", new Type[] { typeof(string) })]
    internal static class RootsNamesPatch
    {
        private static void Postfix(ref string __result)
        {
            // On any exception, the game's localized text is kept.
            try { __result = RootsNames.Translate(__result); }
            catch (Exception) { /* a label never spoils the string it decorates */ }
        }
    }
}
