using RootsAndRemedies.Foods.Quests;
using UnityEngine;
using UnityEngine.UI;

namespace RootsAndRemedies.Foods
{
    // The look of the mod's windows: the game's own panel and button sprites when they can be
    // found, plain colours otherwise. Positions are in the panel's units: buttons from its
    // bottom-left corner, insets from its top-left corner and braids from its top centre. The
    // class is not static so that the quest window's skin can derive from it and share these.
    internal class WindowSkin
    {
        internal static readonly Color EdgeGold = new Color(0.9f, 0.7f, 0.3f, 1f);

        protected static Sprite panelSprite;
        protected static Sprite buttonSprite;

        // Looks the game's UI sprites up by name; the ones not found stay null.
        internal static void Discover()
        {
            if (panelSprite && buttonSprite)
            {
                return;
            }
            foreach (Sprite sprite in Resources.FindObjectsOfTypeAll<Sprite>())
            {
                if (!sprite)
                {
                    continue;
                }
                if (sprite.name == "woodpanel_trophys")
                {
                    panelSprite = sprite;
                }
                else if (sprite.name == "button")
                {
                    buttonSprite = sprite;
                }
            }
        }

        // A panel of the given size, centred on the parent.
        internal static GameObject Panel(Transform parent, Vector2 size)
        {
            Vector2 centre = new Vector2(0.5f, 0.5f);
            Image image = QuestUi.Box("Panel", parent, centre, centre, Vector2.zero, size, new Color(0.14f, 0.11f, 0.08f, 0.94f));
            Dress(image, panelSprite);
            return image.gameObject;
        }

        internal static Button Button(string name, Transform parent, Vector2 pos, Vector2 size, out Text label)
        {
            Vector2 corner = Vector2.zero;
            Image image = QuestUi.Box(name, parent, corner, corner, pos, size, new Color(0.3f, 0.22f, 0.14f, 1f));
            Dress(image, buttonSprite);
            Button button = image.gameObject.AddComponent<Button>();
            button.targetGraphic = image;

            label = QuestUi.Label("Text", image.transform, corner, corner, Vector2.zero, Vector2.zero,
                18, QuestUi.Orange, TextAnchor.MiddleCenter);
            QuestUi.Stretch(label.rectTransform, 4f);
            return button;
        }

        // A thin frame around a graphic.
        internal static void Edge(RectTransform target, Color color)
        {
            Outline outline = target.gameObject.AddComponent<Outline>();
            outline.effectColor = color;
            outline.effectDistance = new Vector2(2f, -2f);
        }

        // A gold line across the middle of the given area, as under a title.
        internal static void Braid(RectTransform parent, Vector2 pos, Vector2 size)
        {
            Vector2 top = new Vector2(0.5f, 1f);
            Image line = QuestUi.Box("Braid", parent, top, top, new Vector2(pos.x, pos.y - size.y / 2f + 1f),
                new Vector2(size.x, 2f), EdgeGold);
            line.raycastTarget = false;
        }

        // A dark, see-through box sunk into the panel.
        internal static Image Inset(string name, Transform parent, Vector2 pos, Vector2 size, float alpha)
        {
            Vector2 topLeft = new Vector2(0f, 1f);
            return QuestUi.Box(name, parent, topLeft, topLeft, pos, size, new Color(0f, 0f, 0f, alpha));
        }

        private static void Dress(Image image, Sprite sprite)
        {
            if (!sprite)
            {
                return;
            }
            image.sprite = sprite;
            image.type = Image.Type.Sliced;
            image.color = Color.white;
        }
    }

    // The quest window's skin: the same panel and buttons, with reward slots and a dump of its parts.
    internal sealed class QuestSkin : WindowSkin
    {
        // The colour of an enabled button's label, as Button writes it.
        internal static readonly Color ButtonColor = QuestUi.Orange;

        // A reward slot from the parent's top-left corner: the item's icon in a dark square, the
        // amount in its corner and the name under it.
        internal static void Slot(RectTransform parent, Vector2 pos, Sprite icon, string label, int amount, out Vector2 size)
        {
            size = new Vector2(64f, 70f);
            Vector2 topLeft = new Vector2(0f, 1f);
            RectTransform slot = QuestUi.Rect("Slot", parent, topLeft, topLeft, pos, size);
            Image square = Inset("Square", slot, new Vector2(8f, 0f), new Vector2(48f, 48f), 0.5f);
            Edge(square.rectTransform, EdgeGold);
            if (icon)
            {
                Image image = QuestUi.Box("Icon", square.transform, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
                    Vector2.zero, new Vector2(40f, 40f), Color.white);
                image.sprite = icon;
                image.raycastTarget = false;
            }
            Text count = QuestUi.Label("Amount", square.transform, new Vector2(1f, 0f), new Vector2(1f, 0f),
                new Vector2(-2f, 1f), new Vector2(44f, 18f), 14, Color.white, TextAnchor.MiddleRight, true);
            count.text = amount.ToString();
            Text name = QuestUi.Label("Name", slot, topLeft, topLeft, new Vector2(0f, -50f), new Vector2(64f, 20f),
                12, QuestUi.Body, TextAnchor.MiddleCenter, false, false);
            name.text = label;
        }

        // Prints which of the game's sprites the skin found and the colours it uses.
        internal static void Dump(Terminal terminal)
        {
            Discover();
            terminal.AddString("Quest window skin:");
            terminal.AddString("  panel: " + (panelSprite ? panelSprite.name : "not found, plain colour"));
            terminal.AddString("  button: " + (buttonSprite ? buttonSprite.name : "not found, plain colour"));
            terminal.AddString("  button label #" + QuestUi.Hex(ButtonColor) + ", disabled #" + QuestUi.Hex(QuestUi.Grey) + ", edge #" + QuestUi.Hex(EdgeGold));
        }
    }
}
