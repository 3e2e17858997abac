using System.Linq;
using UnityEngine;

namespace RootsAndRemedies.Foods
{
    /// <summary>
    /// The looks of the garden items and pieces: each model a blank placeholder object named after
    /// it, with a renderer and no mesh, seen (and hidden) as a model is. The originals are hidden
    /// by the callers.
    /// </summary>
    internal static class GardenVisual
    {
        // One model per GardenObjects.Ids index.
        private static readonly string[] ItemModels = { "net", "root", "flytrap", "mushroom", "mycelium", "clay", "fly", "sprigs", "kaolin", "bile", "oil", "crank" };

        // One list per piece index. The planters with a Pickable (1 and 3) have the trimmed model
        // first and the grown one second.
        private static readonly string[][] PieceModels =
        {
            new[] { "mosquito trap" }, new[] { "rosemary trimmed", "rosemary grown" }, new[] { "flytrap" },
            new[] { "oyster trimmed", "oyster grown" }, new[] { "drying rack" }, new[] { "smokehouse" },
            new[] { "salt pan" }, new[] { "screw press" },
        };

        internal static void Item(GameObject item, int index) => PlaceModel(item, ItemModels[index], 1, Vector3.zero, Vector3.zero);

        internal static GameObject[] Piece(GameObject piece, int index) =>
            PieceModels[index].Select(model => PlaceModel(piece, model, 1, Vector3.zero, Vector3.zero)).ToArray();

        internal static GameObject PlaceModel(GameObject host, string model, float scale, Vector3 offset, Vector3 euler)
        {
            var visual = new GameObject(model) { layer = host.layer };
            visual.transform.SetParent(host.transform, false);
            visual.transform.localPosition = offset;
            visual.transform.localRotation = Quaternion.Euler(euler);
            visual.transform.localScale = Vector3.one * scale;
            visual.AddComponent<MeshFilter>();
            visual.AddComponent<MeshRenderer>();
            return visual;
        }
    }
}
