/*
 * Builds and runs a food-machine window for smelters that carry an RnrFoodMachine component, and
 * lets it take over from another plugin's MachineWindow. An Interact prefix opens this window on
 * alternate or Shift interact. It sets Handled for the rest of that call, so the Open prefix that
 * Hook patches in skips the other window's Open. Open builds the UI once and refills it through
 * Fill on every tab change. Ticked item names live as comma-separated sets on the machine's ZDO,
 * so every player using the same machine sees the same choices.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using WindowUi = RootsAndRemedies.Foods.Quests.QuestUi;

namespace RootsAndRemedies.Foods
{
    // The window opened on one of our food machines. It shows the machine's recipes in three
    // tabs (health, stamina, eitr) and lets the player tick which inputs are taken from chests
    // and which outputs are put into chests. When Runeheim QOL is installed, its own machine
    // window is held back while this one opens, and a button leads over to it.
    internal static class FoodWindow
    {
        /// <summary>
        /// Window size in reference units, before WindowUi.Scale is applied in Open.
        /// </summary>
        private const float W = 760f;
        private const float H = 580f;

        private static readonly string[] TabNames = { "HP", "Stamina", "Eitr" };

        // Measured food values keyed by the input prefab's name; they take precedence over the
        // item's own shared data when a recipe is sorted into a tab.
        internal static readonly Dictionary<string, Vector3> FeastValues = new Dictionary<string, Vector3>();

        /// <summary>
        /// ZDO keys for the input and output sets that Get and Put read and write.
        /// </summary>
        private const string In = "rhui_auto_in", Out = "rhui_auto_out";
        /// <summary>
        /// Plugin GUID that RuneheimQol looks up in the chainloader; the Interact prefix stays
        /// inactive unless it is present.
        /// </summary>
        private const string Guid = "welnelix.runeheimqol";

        /// <summary>
        /// Set by the Interact prefix once this window has opened, and cleared by that patch's
        /// postfix. While it is true, the patched foreign Open is skipped.
        /// </summary>
        internal static bool Handled;

        /// <summary>
        /// Guards Hook so the foreign Open gets at most one prefix, however many interactions call
        /// Hook.
        /// </summary>
        private static bool hooked;
        /// <summary>
        /// Built lazily on the first successful Open, then reused. Close only deactivates it.
        /// </summary>
        private static GameObject root;
        private static RectTransform panel;
        private static Image back;
        /// <summary>
        /// The smelter currently shown. Fill, View, Get and Put all read it, and Close sets it back
        /// to null.
        /// </summary>
        private static Smelter machine;
        private static int tab;
        /// <summary>
        /// Whether this window currently holds the GUI input block. It keeps the BlockInput(true)
        /// and BlockInput(false) calls paired across repeated Open calls.
        /// </summary>
        private static bool blocked;

        /// <summary>
        /// Looks up the foreign window's static Open method by reflection and prefixes it with
        /// FoodWindowQolOpen.Prefix. If that type is missing, nothing is patched and both windows
        /// can open on the same interaction.
        /// </summary>
        internal static void Hook()
        {
            if (hooked)
            {
                return;
            }
            hooked = true;

            MethodInfo open = System.Type.GetType("RuneheimQOL.MachineWindow, RuneheimQOL")
                ?.GetMethod("Open", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            if (open == null)
            {
                Plugin.Instance.LogWarn("Food window: Runeheim QOL's window not found, both windows will open.");
                return;
            }

            new Harmony("pl.rootsandremedies.foodwindow")
                .Patch(open, prefix: new HarmonyMethod(typeof(FoodWindowQolOpen).GetMethod(
                    "Prefix", BindingFlags.NonPublic | BindingFlags.Static)));
        }

        /// <summary>
        /// Null-safe: it is false before the first Open has built root.
        /// </summary>
        internal static bool IsOpen
        {
            get { return root && root.activeSelf; }
        }

        // Whether Runeheim QOL is loaded.
        internal static bool RuneheimQol
        {
            get
            {
                try { return Chainloader.PluginInfos.ContainsKey(Guid); }
                catch (System.Exception) { return false; }
            }
        }

        /// <summary>
        /// True only for a non-null smelter carrying RnrFoodMachine, which is how only these
        /// machines are diverted here.
        /// </summary>
        internal static bool Ours(Smelter smelter)
        {
            return smelter && smelter.GetComponent<RnrFoodMachine>() != null;
        }

        // The tab a recipe belongs to: any eitr makes it an eitr food, otherwise whichever of
        // stamina and health is larger decides. The output's values are used, falling back to
        // the input's when the output gives nothing.
        internal static int Category(Smelter.ItemConversion conversion)
        {
            // Measured FeastValues win. Otherwise the output's shared food values are used, and
            // the input's only when the output's three values sum to zero or less. Example: health
            // 20, stamina 30, eitr 0 gives 1, the stamina tab. Any positive eitr gives 2. A tie
            // between health and stamina falls to 0.
            float health = 0f;
            float stamina = 0f;
            float eitr = 0f;
            Vector3 measured;
            if (conversion.m_from && FeastValues.TryGetValue(conversion.m_from.name, out measured))
            {
                health = measured.x;
                stamina = measured.y;
                eitr = measured.z;
            }
            else
            {
                ItemDrop.ItemData.SharedData shared =
                    (conversion.m_to ? conversion.m_to : conversion.m_from).m_itemData.m_shared;
                health = shared.m_food;
                stamina = shared.m_foodStamina;
                eitr = shared.m_foodEitr;
                if (health + stamina + eitr <= 0f && conversion.m_from)
                {
                    ItemDrop.ItemData.SharedData raw = conversion.m_from.m_itemData.m_shared;
                    health = raw.m_food;
                    stamina = raw.m_foodStamina;
                    eitr = raw.m_foodEitr;
                }
            }

            if (eitr > 0f)
            {
                return 2;
            }
            return stamina > health ? 1 : 0;
        }

        /// <summary>
        /// Returns false without building anything when there is no local player, no front canvas,
        /// a headless game or no smelter. The caller then lets the normal interaction run.
        /// </summary>
        internal static bool Open(Smelter smelter)
        {
            if (!Player.m_localPlayer || GUIManager.CustomGUIFront == null || GUIManager.IsHeadless() || !smelter)
            {
                return false;
            }
            machine = smelter;

            // Created once. Later opens reuse the same root, back and panel, and only their
            // contents are rebuilt.
            if (!root)
            {
                WindowSkin.Discover();
                Vector2 centre = new Vector2(0.5f, 0.5f);

                // A transparent full-screen layer that catches clicks behind the panel.
                Image dim = WindowUi.Box("RNR_FoodWindow", GUIManager.CustomGUIFront.transform,
                    centre, centre, Vector2.zero, Vector2.zero, new Color(0f, 0f, 0f, 0f));
                WindowUi.Stretch(dim.rectTransform);
                dim.raycastTarget = true;

                root = dim.gameObject;
                root.AddComponent<FoodWindowKeys>();
                back = WindowUi.Box("Back", root.transform, centre, centre, Vector2.zero,
                    new Vector2(W, H), new Color(0.05f, 0.04f, 0.03f, 0.88f));
                back.raycastTarget = false;
                panel = (RectTransform)WindowSkin.Panel(root.transform, new Vector2(W, H)).transform;
            }

            // Every open starts on the health tab.
            tab = 0;
            Fill();

            // The window is scaled about its centre so that it stays centred at any size.
            panel.localScale = Vector3.one * WindowUi.Scale();
            // The backdrop gets the same scale as the skinned panel, so the two stay the same
            // size.
            back.rectTransform.localScale = panel.localScale;

            root.SetActive(true);
            root.transform.SetAsLastSibling();
            // Blocks input and frees the cursor only on the first open. A reopen while already
            // open does not stack a second block.
            if (!blocked)
            {
                blocked = true;
                GUIManager.BlockInput(true);
                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.None;
            }
            return true;
        }

        /// <summary>
        /// Safe to call when already closed. Input and cursor are restored only if Open took the
        /// block.
        /// </summary>
        internal static void Close()
        {
            if (!IsOpen)
            {
                return;
            }
            root.SetActive(false);
            machine = null;
            // Restores game input and relocks the cursor for normal play.
            if (!blocked)
            {
                return;
            }
            blocked = false;
            GUIManager.BlockInput(false);
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
        }

        // ----- Construction -----

        private static void Fill()
        {
            // Clears the panel so Fill can be called again on every tab click without piling up
            // old widgets.
            for (int i = panel.childCount - 1; i >= 0; i--)
            {
                Object.Destroy(panel.GetChild(i).gameObject);
            }

            Vector2 topLeft = new Vector2(0f, 1f);
            Vector2 top = new Vector2(0.5f, 1f);

            WindowUi.Label("Title", panel, top, top, new Vector2(0f, -16f), new Vector2(700f, 36f),
                27, WindowUi.Title, TextAnchor.MiddleCenter, true, true).text = Localization.instance.Localize(machine.m_name);

            WindowSkin.Braid(panel, new Vector2(0f, -54f), new Vector2(520f, 14f));

            WindowUi.Label("Note", panel, top, top, new Vector2(0f, -72f), new Vector2(700f, 24f),
                15, WindowUi.Grey, TextAnchor.MiddleCenter)
                .text = Tr.T("Ticked items are moved automatically every few seconds.");

            // Tab buttons sit side by side at x = 24, 190 and 356.
            for (int t = 0; t < TabNames.Length; t++)
            {
                // The loop variable is copied because the click delegate runs later. Capturing t
                // directly would see its final value, 3, which is past the last tab.
                int index = t;
                Button tabButton = WindowSkin.Button("Tab" + t, panel, new Vector2(24f + t * 166f, 444f),
                    new Vector2(156f, 40f), out Text tabLabel);
                tabLabel.text = Tr.T(TabNames[t]);
                if (t == tab)
                {
                    // The chosen tab is the one with the gold edge.
                    WindowSkin.Edge((RectTransform)tabButton.transform, WindowSkin.EdgeGold);
                }
                // Switching tabs rebuilds the whole panel, which also moves the gold edge to the
                // new tab.
                tabButton.onClick.AddListener(delegate { tab = index; Fill(); });
            }

            // Column headings: inputs on the left, outputs on the right.
            WindowUi.Label("Take", panel, topLeft, topLeft, new Vector2(34f, -150f), new Vector2(330f, 22f),
                15, WindowUi.Orange, TextAnchor.MiddleLeft, false, true).text = Tr.T("Take from chests").ToUpperInvariant();
            WindowUi.Label("Put", panel, topLeft, topLeft, new Vector2(396f, -150f), new Vector2(330f, 22f),
                15, WindowUi.Orange, TextAnchor.MiddleLeft, false, true).text = Tr.T("Put into chests").ToUpperInvariant();

            // One row per input and one per output, each list ascending by the name it shows,
            // the fuel first on the input side.
            List<Smelter.ItemConversion> here = machine.m_conversion
                .Where(c => c.m_from && c.m_to && Category(c) == tab).ToList();
            // Several recipes can share an input prefab, so inputs are grouped by prefab name and
            // one item is kept per name. The list is then sorted by localized display name in the
            // current culture. Outputs get the same treatment below.
            List<ItemDrop> inputs = here.Select(c => c.m_from).GroupBy(i => i.name)
                .Select(g => g.First()).OrderBy(i => Localization.instance.Localize(i.m_itemData.m_shared.m_name),
                System.StringComparer.CurrentCulture).ToList();
            List<ItemDrop> outputs = here.Select(c => c.m_to).GroupBy(i => i.name)
                .Select(g => g.First()).OrderBy(i => Localization.instance.Localize(i.m_itemData.m_shared.m_name),
                System.StringComparer.CurrentCulture).ToList();

            RectTransform takeContent;
            RectTransform putContent;
            // The returned frames are not needed; only the content transforms are filled with
            // rows.
            List("ListTake", 24f, out takeContent);
            List("ListPut", 386f, out putContent);

            // The fuel item gets an input row only when the machine actually takes fuel. It comes
            // before the sorted inputs.
            if (machine.m_fuelItem && machine.m_maxFuel > 0)
            {
                Row(takeContent, machine.m_fuelItem, false);
            }
            foreach (ItemDrop item in inputs)
            {
                Row(takeContent, item, false);
            }
            foreach (ItemDrop item in outputs)
            {
                Row(putContent, item, true);
            }

            // This placeholder depends only on the recipe inputs, so it can appear beneath a fuel
            // row.
            if (inputs.Count == 0)
            {
                WindowUi.Label("None", takeContent, topLeft, topLeft, Vector2.zero, new Vector2(0f, 30f),
                    16, WindowUi.Grey).text = Tr.T("Nothing in this category.");
            }

            Button qol = WindowSkin.Button("Runeheim", panel, new Vector2(24f, 18f), new Vector2(250f, 46f), out Text qolLabel);
            qolLabel.text = Tr.T("Runeheim window");
            qol.onClick.AddListener(delegate
            {
                // The machine is kept locally because Close sets the machine field to null before
                // the other window is opened.
                Smelter current = machine;
                Close();
                OpenRuneheim(current);
            });

            Button close = WindowSkin.Button("Close", panel, new Vector2(531f, 18f), new Vector2(205f, 46f), out Text closeLabel);
            closeLabel.text = Tr.T("Close");
            close.onClick.AddListener(Close);
        }

        /// <summary>
        /// Opens the foreign window through reflection with the smelter and false as arguments. Any
        /// failure, including one thrown inside it, is only logged.
        /// </summary>
        private static void OpenRuneheim(Smelter m)
        {
            try
            {
                MethodInfo open = System.Type.GetType("RuneheimQOL.MachineWindow, RuneheimQOL")
                    ?.GetMethod("Open", BindingFlags.Public | BindingFlags.Static);
                open?.Invoke(null, new object[] { m, false });
            }
            catch (System.Exception e)
            {
                Plugin.Instance.LogWarn("Runeheim window: " + e.Message);
            }
        }

        private static Sprite listSprite;
        private const float ListW = 350f;

        /// <summary>
        /// Makes a 4×4 plain white sprite once and caches it. Each list frame tints it with its own
        /// colour.
        /// </summary>
        private static Sprite ListSprite()
        {
            if (listSprite)
            {
                return listSprite;
            }

            Texture2D texture = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "RNR_FoodList" };
            texture.wrapMode = TextureWrapMode.Clamp;
            Color[] pixels = new Color[16];
            for (int i = 0; i < 16; i++)
            {
                pixels[i] = Color.white;
            }
            texture.SetPixels(pixels);
            texture.Apply();

            listSprite = Sprite.Create(texture, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f), 100f);
            listSprite.name = "RNR_FoodList";
            return listSprite;
        }

        // A dark inset box holding a scrolling list of rows.
        private static RectTransform List(string name, float x, out RectTransform content)
        {
            Image frame = WindowSkin.Inset(name, panel, new Vector2(x, -174f), new Vector2(ListW, 328f), 0.5f);
            frame.sprite = ListSprite();
            frame.type = Image.Type.Simple;
            frame.color = new Color(0.03f, 0.025f, 0.02f, 0.9f);

            RectTransform tray = frame.rectTransform;
            ScrollRect scroll = WindowUi.Scroll("List", tray, Vector2.zero, Vector2.zero, out content, 2f);
            scroll.scrollSensitivity = 150f;

            RectTransform rows = (RectTransform)scroll.transform;
            WindowUi.Stretch(rows, 0f);
            rows.offsetMin = new Vector2(6f, 6f);
            rows.offsetMax = new Vector2(-4f, -6f);
            // Lets the scroll background catch raycasts, so the wheel and dragging also work over
            // gaps between rows.
            scroll.GetComponent<Image>().raycastTarget = true;
            return tray;
        }

        // The toggle, the picture and the name.
        private static void Row(RectTransform content, ItemDrop item, bool output)
        {
            Vector2 topLeft = new Vector2(0f, 1f);
            RectTransform row = WindowUi.Rect("Row", content, topLeft, topLeft, Vector2.zero, new Vector2(0f, 34f));
            LayoutElement height = row.gameObject.AddComponent<LayoutElement>();
            height.minHeight = 34f;
            height.preferredHeight = 34f;

            string name = item.name;
            if (output)
            {
                // An output's tier variants are ticked together with it.
                string[] family = { name, name + "_T2", name + "_T3" };
                Tick(row, 8f, delegate { return Get(Out).Contains(name); },
                    delegate(bool on) { Put(Out, family, on); });
            }
            else
            {
                Tick(row, 8f, delegate { return Get(In).Contains(name); },
                    delegate(bool on) { Put(In, new[] { name }, on); });
            }

            Picture(row, 40f, item);
            Name(row, 74f, item);
        }

        /// <summary>
        /// Builds a 24-unit checkbox. get supplies the starting state, and set runs only when the
        /// player changes it.
        /// </summary>
        private static void Tick(RectTransform row, float x, System.Func<bool> get, System.Action<bool> set)
        {
            Image button = WindowUi.Box("Tick", row, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(x, -5f),
                new Vector2(24f, 24f), new Color(0f, 0f, 0f, 0.55f));
            WindowSkin.Edge(button.rectTransform, new Color(0.77f, 0.59f, 0.35f, 0.9f));
            Image mark = WindowUi.Box("On", button.transform, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
                Vector2.zero, new Vector2(14f, 14f), WindowUi.Orange);
            mark.raycastTarget = false;
            Toggle toggle = button.gameObject.AddComponent<Toggle>();
            toggle.targetGraphic = button;
            toggle.graphic = mark;
            toggle.transition = Selectable.Transition.None;
            // Sets the first state without notifying listeners, so building a row never writes
            // back to the ZDO. The mark's visibility is then driven by hand here and in the
            // listener.
            toggle.SetIsOnWithoutNotify(get());
            mark.enabled = toggle.isOn;
            toggle.onValueChanged.AddListener(delegate(bool on)
            {
                mark.enabled = on;
                set(on);
            });
        }

        private static void Picture(RectTransform row, float x, ItemDrop item)
        {
            Vector2 topLeft = new Vector2(0f, 1f);
            Image icon = WindowUi.Box("Icon", row, topLeft, topLeft, new Vector2(x, -3f), new Vector2(28f, 28f), Color.white);
            icon.sprite = item.m_itemData.GetIcon();
            icon.preserveAspect = true;
            icon.raycastTarget = false;
        }

        private static void Name(RectTransform row, float x, ItemDrop item)
        {
            Vector2 topLeft = new Vector2(0f, 1f);
            Text name = WindowUi.Label("Name", row, topLeft, topLeft, new Vector2(x, -4f), new Vector2(262f, 26f),
                17, WindowUi.Body, TextAnchor.MiddleLeft);
            name.text = Localization.instance.Localize(item.m_itemData.m_shared.m_name);
            // Long names spill past the label's width instead of wrapping onto a second line.
            name.horizontalOverflow = HorizontalWrapMode.Overflow;
        }

        // ----- Stored on the machine's ZDO -----

        private static ZNetView View()
        {
            // Null once the window has closed, which makes Get return an empty set and Put do
            // nothing.
            if (!machine)
            {
                return null;
            }
            // Looks on the smelter first, then up its parents.
            return machine.GetComponent<ZNetView>() ?? machine.GetComponentInParent<ZNetView>();
        }

        /// <summary>
        /// Splits the stored comma-separated string into a set, dropping empty entries. No valid
        /// view or no stored value gives an empty set.
        /// </summary>
        private static HashSet<string> Get(string key)
        {
            ZNetView net = View();
            string value = net && net.IsValid() ? net.GetZDO().GetString(key, "") : "";
            return new HashSet<string>(value.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Ownership is claimed before writing so this client's ZDO change takes effect. Then the
        /// full set is read, changed and written back as one joined string. Duplicate names
        /// collapse in the set, and removing an absent name does nothing.
        /// </summary>
        private static void Put(string key, IEnumerable<string> names, bool on)
        {
            ZNetView net = View();
            if (!net || !net.IsValid())
            {
                return;
            }
            if (!net.IsOwner())
            {
                net.ClaimOwnership();
            }
            HashSet<string> set = Get(key);
            foreach (string name in names)
            {
                if (on)
                {
                    set.Add(name);
                }
                else
                {
                    set.Remove(name);
                }
            }
            net.GetZDO().Set(key, string.Join(",", set));
        }
    }

    // Closes the window on Escape, or when the local player is gone or dead.
    internal sealed class FoodWindowKeys : MonoBehaviour
    {
        /// <summary>
        /// This component lives on root, so it runs only while the window is active. A closed
        /// window does not poll.
        /// </summary>
        private void Update()
        {
            Player player = Player.m_localPlayer;
            if (Input.GetKeyDown(KeyCode.Escape) || !player || player.IsDead())
            {
                FoodWindow.Close();
            }
        }
    }

    // Alternate interact, or interact with Shift held, on one of our machines opens this window
    // instead of Runeheim QOL's.
    [HarmonyPatch(typeof(Player), "Interact")]
    internal static class FoodWindowInteract
    {
        [HarmonyPriority(Priority.First)]
        [HarmonyBefore("welnelix.runeheimqol")]
        private static bool Prefix(Player __instance, GameObject go, bool hold, bool alt)
        {
            try
            {
                // Holding interact, a missing object or a non-local player passes straight
                // through.
                if (hold || !go || __instance != Player.m_localPlayer)
                {
                    return true;
                }
                if (!alt && !Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.RightShift))
                {
                    return true;
                }
                // Without the foreign plugin the diversion is not needed, so the normal
                // interaction runs.
                if (!FoodWindow.RuneheimQol)
                {
                    return true;
                }
                Smelter smelter = go.GetComponentInParent<Smelter>();
                if (!FoodWindow.Ours(smelter))
                {
                    return true;
                }

                // Hooking is deferred to the first diverted interaction, when the foreign plugin
                // is known to be loaded.
                FoodWindow.Hook();
                if (!FoodWindow.Open(smelter))
                {
                    return true;
                }
                FoodWindow.Handled = true;
                return false;
            }
            catch (System.Exception e)
            {
                Plugin.Instance.LogWarn("Food window: " + e.Message);
                return true;
            }
        }

        /// <summary>
        /// Runs even when the prefix skipped the original, so Handled never outlasts the Interact
        /// call that set it.
        /// </summary>
        private static void Postfix()
        {
            FoodWindow.Handled = false;
        }
    }

    /// <summary>
    /// Not an attribute patch: Hook applies it to the foreign Open. Returning false while Handled
    /// is set skips that window.
    /// </summary>
    internal static class FoodWindowQolOpen
    {
        private static bool Prefix()
        {
            return !FoodWindow.Handled;
        }
    }
}
