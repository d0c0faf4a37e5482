/*
 * Builds the element picker: a registry row per element with display name, hex colour, an
 * implemented flag and ordered effect prefab names; disc icons generated from pixel math and
 * cached per element; a guard that forwards effect spawns only for implemented elements; and a
 * wheel MonoBehaviour. The wheel builds its own overlay canvas on the first frame with a local
 * player. After that, each frame it animates, resyncs with ElementRegistry.Current and toggles on
 * the menu key. Picking a disc writes ElementRegistry.Current and the SelectedElement config
 * entry, then closes the wheel, while IsMenuVisible tells other input code whether it is open.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace MTClasses;

/// <summary>
/// Procedural icons per element, so classes are readable at combat speed.
/// Each icon is a tinted disc with a white glyph for its element.
/// </summary>
internal static class ElementIcons
{
    /// <summary>
    /// Icons are Size by Size pixels, and the centre, radius and glyph stroke widths in Build all
    /// scale from it.
    /// </summary>
    private const int Size = 128;
    /// <summary>
    /// Holds one sprite per element for the process lifetime, so each icon texture is generated at
    /// most once unless its sprite gets destroyed.
    /// </summary>
    private static readonly Dictionary<Element, Sprite> Cache = new();

    internal static Sprite Get(Element element)
    {
        // Unity's overloaded equality makes a destroyed sprite compare equal to null, so a stale
        // entry falls through and is rebuilt and overwritten.
        if (Cache.TryGetValue(element, out Sprite s) && s != null)
        {
            return s;
        }

        s = Build(element, ElementRegistry.Get(element).Tint);
        Cache[element] = s;
        return s;
    }

    internal static Sprite Hub()
    {
        if (_hub != null)
        {
            return _hub;
        }

        // The hub reuses Build with a dark fixed tint and no glyph; the element argument only
        // feeds the sprite name, which is replaced on the next line.
        _hub = Build(Element.Lightning, new Color(0.10f, 0.11f, 0.14f), false);
        _hub.name = "MT_ElementHub";
        return _hub;
    }

    /// <summary>
    /// Built lazily once and then shared, like the entries in Cache.
    /// </summary>
    private static Sprite _hub;

    private static Sprite Build(Element element, Color tint, bool drawGlyph = true)
    {
        var px = new Color32[Size * Size];
        // c is the exact pixel centre (63.5 for 128) and r the disc radius, about 58.9 pixels,
        // leaving a transparent margin.
        float c = (Size - 1) / 2f;
        float r = Size * 0.46f;

        for (int y = 0; y < Size; y++)
        {
            for (int x = 0; x < Size; x++)
            {
                float dx = x - c, dy = y - c;
                float dist = Mathf.Sqrt((dx * dx) + (dy * dy));
                // Ramps alpha over the outermost 2 pixels for a soft edge: a pixel at dist 57.9
                // gets 0.5, one at 56.9 or closer gets 1; pixels past r keep the array default of
                // transparent black.
                float disc = Mathf.Clamp01((r - dist) / 2f);
                if (disc <= 0f)
                {
                    continue;
                }

                // Darker centre, brighter rim.
                float shade = Mathf.Lerp(0.55f, 1.05f, dist / r);
                Color col    = tint * shade;
                // The body is slightly translucent; glyph pixels below switch to the full disc
                // alpha so the white strokes stand out.
                float alpha   = disc * 0.92f;

                if (drawGlyph)
                {
                    // Glyph strokes drawn in normalized coords.
                    float u = x / (Size - 1f);
                    // Texture rows start at the bottom in Unity, so v grows upward and glyph
                    // coordinates near 1 sit at the top of the icon.
                    float v = y / (Size - 1f);
                    if (InGlyph(element, u, v))
                    {
                        col   = Color.white;
                        alpha = disc;
                    }
                }

                px[(y * Size) + x] = new Color(col.r, col.g, col.b, alpha);
            }
        }

        // No mip chain is generated, and clamp wrapping stops edge pixels from sampling the
        // opposite side.
        var tex = new Texture2D(Size, Size, TextureFormat.RGBA32, false)
        {
            wrapMode = TextureWrapMode.Clamp
        };
        tex.SetPixels32(px);
        // Apply uploads the pixel array; SetPixels32 alone only changes the CPU-side copy.
        tex.Apply();

        Sprite sprite = Sprite.Create(tex,
            new Rect(0, 0, Size, Size),
            new Vector2(0.5f, 0.5f));
        sprite.name = "MT_ElementIcon_" + element;
        return sprite;
    }

    // Crude vector-ish glyphs per element, in normalized 0..1 space.
    // Lightning = bolt, Fire = flame, Wind = bars.
    private static bool InGlyph(Element element, float x, float y)
    {
        switch (element)
        {
            // Each stroke is a capsule of points within 0.045 of a segment, roughly 5.7 pixels
            // either side at this size.
            case Element.Lightning:
            {
                // Z-shaped bolt: tick, diagonal, tick.
                return DistanceToSegment(x, y, 0.58f, 0.84f, 0.40f, 0.54f) < 0.045f
                    || DistanceToSegment(x, y, 0.40f, 0.54f, 0.60f, 0.50f) < 0.045f
                    || DistanceToSegment(x, y, 0.60f, 0.50f, 0.42f, 0.16f) < 0.045f;
            }

            // The second triangle has its apex at 0.62 and its base at 0.28, below the body's base
            // at 0.34, so it cuts a wedge up from the bottom and leaves a notch between two
            // prongs.
            case Element.Fire:
            {
                // A teardrop flame: a triangle body with a notched tongue.
                return InTriangle(x, y, 0.50f, 0.86f, 0.28f, 0.34f, 0.72f, 0.34f)
                    && !InTriangle(x, y, 0.50f, 0.62f, 0.42f, 0.28f, 0.58f, 0.28f);
            }

            // Bars use a thinner 0.035 tolerance; their lengths are 0.52, 0.40 and 0.26 from top
            // to bottom, y 0.62 being highest since v grows upward.
            case Element.Wind:
            {
                // Three horizontal bars, shorter towards the bottom.
                return DistanceToSegment(x, y, 0.24f, 0.62f, 0.76f, 0.62f) < 0.035f
                    || DistanceToSegment(x, y, 0.30f, 0.50f, 0.70f, 0.50f) < 0.035f
                    || DistanceToSegment(x, y, 0.36f, 0.38f, 0.62f, 0.38f) < 0.035f;
            }

            // Any element without a case here gets a plain disc with no glyph.
            default:
                return false;
        }
    }

    /// <summary>
    /// Projects p onto line a–b and clamps t to 0..1, so points beyond an end measure to that
    /// endpoint. Example: p (0.9, 0.62) against the top Wind bar gives t 1 and distance 0.14 to
    /// (0.76, 0.62). A zero-length segment uses t 0 and measures to a.
    /// </summary>
    private static float DistanceToSegment(float px, float py, float ax, float ay, float bx, float by)
    {
        float vx = bx - ax, vy = by - ay;
        float wx = px - ax, wy = py - ay;
        float len2 = (vx * vx) + (vy * vy);
        float t = len2 <= 0f ? 0f : Mathf.Clamp01(((wx * vx) + (wy * vy)) / len2);
        float dx = wx - (vx * t), dy = wy - (vy * t);
        return Mathf.Sqrt((dx * dx) + (dy * dy));
    }

    /// <summary>
    /// Tests which side of each edge p lies on; p is inside when the three signs never disagree,
    /// which works for either winding, and a point exactly on an edge gives a zero and counts as
    /// inside.
    /// </summary>
    private static bool InTriangle(float px, float py, float ax, float ay, float bx, float by, float cx, float cy)
    {
        float d1 = Sign(px, py, ax, ay, bx, by);
        float d2 = Sign(px, py, bx, by, cx, cy);
        float d3 = Sign(px, py, cx, cy, ax, ay);
        bool hasNeg = d1 < 0f || d2 < 0f || d3 < 0f;
        bool hasPos = d1 > 0f || d2 > 0f || d3 > 0f;
        return !(hasNeg && hasPos);
    }

    /// <summary>
    /// Cross product of (p−b) and (a−b); its sign tells which side of line a–b the point lies on.
    /// </summary>
    private static float Sign(float px, float py, float ax, float ay, float bx, float by)
        => ((px - bx) * (ay - by)) - ((ax - bx) * (py - by));
}

/// <summary>
/// One element = one row in this registry.
/// The selector wheel, the icons and the VFX all iterate <see cref="All"/>, so adding
/// an element is one entry here. The prefab name arrays are
/// ordered by priority: the first one that resolves in ZNetScene wins.
/// </summary>
internal sealed class ElementDef
{
    internal Element Id { get; }
    internal string Name { get; }
    internal string ColorHex { get; }
    /// <summary>
    /// Unimplemented elements still get a wheel button and icon, but ElementFx.Spawn ignores them.
    /// </summary>
    internal bool Implemented { get; }
    internal string[] BoltPrefabs { get; }
    internal string[] AoePrefabs { get; }
    internal string[] SparkPrefabs { get; }

    internal ElementDef(Element id, string name, string colorHex, bool implemented,
                        string[] boltPrefabs, string[] aoePrefabs, string[] sparkPrefabs)
    {
        Id = id;
        Name = name;
        ColorHex = colorHex;
        Implemented = implemented;
        BoltPrefabs = boltPrefabs;
        AoePrefabs = aoePrefabs;
        SparkPrefabs = sparkPrefabs;
    }

    /// <summary>
    /// Re-parsed from ColorHex on every read; nothing is cached here.
    /// </summary>
    internal Color Tint => MTClassesPlugin.ParseColor(ColorHex);
}

internal static class ElementRegistry
{
    /// <summary>Indexed by the element's enum value.</summary>
    internal static readonly ElementDef[] All =
    {
        new ElementDef(Element.Lightning, "Foudre", "59BFFF", true,
            new[] { "fx_Lightning" }, new[] { "lightningAOE" }, new[] { "fx_chainlightning_hit" }),
        new ElementDef(Element.Wind, "Vent", "7CFF9B", false,
            Array.Empty<string>(), Array.Empty<string>(), Array.Empty<string>()),
        new ElementDef(Element.Fire, "Feu", "FF7A3C", true,
            new[] { "fireball_explosion", "fx_fireball_explosion", "fx_groundfire", "fx_burning" },
            new[] { "fx_groundfire" }, new[] { "fx_sword_fire_hit", "fx_burning" })
    };

    /// <summary>
    /// Looks up by position, so each entry must sit at the index equal to its enum value; a value
    /// with no entry throws IndexOutOfRangeException.
    /// </summary>
    internal static ElementDef Get(Element id) => All[(int)id];

    /// <summary>Save strings are element names ("Foudre"), enum names are accepted too.</summary>
    internal static Element Parse(string name)
    {
        // Null or empty input falls back to Lightning.
        if (string.IsNullOrEmpty(name))
        {
            return Element.Lightning;
        }

        foreach (ElementDef def in All)
        {
            // Matching is case-insensitive against both names, so "feu", "Feu" and "FIRE" all give
            // Element.Fire; anything unmatched falls through to Lightning below.
            if (string.Equals(def.Name, name, StringComparison.OrdinalIgnoreCase)
             || string.Equals(def.Id.ToString(), name, StringComparison.OrdinalIgnoreCase))
            {
                return def.Id;
            }
        }

        return Element.Lightning;
    }

    /// <summary>The wheel writes it, the class reads it.</summary>
    internal static Element Current { get; set; } = Element.Lightning;
}

internal static class ElementFx
{
    /// <summary>One place that maps an element to its transient ZNetScene prefab candidates.</summary>
    internal static void Spawn(Element element, Vector3 pos, float duration, float radius, float height, Color color)
    {
        ElementDef def = ElementRegistry.Get(element);
        // Wind has Implemented false and empty prefab arrays, so its spawns stop here before
        // reaching ElementVfx.
        if (!def.Implemented)
        {
            return;
        }

        ElementVfx.Spawn(def, pos, duration, radius, height, color);
    }
}

/// <summary>
/// The element wheel: a disc for every element around a hub showing the current one.
/// The menu key toggles it; picking an element closes it.
/// </summary>
internal sealed class ElementSelectorUi : MonoBehaviour
{
    /// <summary>
    /// Distance from the wheel centre to each button centre, in the canvas scaler's reference
    /// units.
    /// </summary>
    private const float WheelRadius = 132f;
    private const float ButtonSize = 116f;
    private const float HubSize = 132f;
    /// <summary>
    /// Animation progress per unscaled second, so a full open or close takes 1/6 s.
    /// </summary>
    private const float AnimSpeed = 6f;

    /// <summary>
    /// One slot per registry entry, filled by CreateButton at the matching index; RefreshVisuals
    /// skips null slots if the build stopped early.
    /// </summary>
    private readonly Image[] _icons = new Image[ElementRegistry.All.Length];
    private readonly TextMeshProUGUI[] _labels = new TextMeshProUGUI[ElementRegistry.All.Length];

    private GameObject _panel;
    private RectTransform _panelRect;
    private CanvasGroup _group;
    private TextMeshProUGUI _hubLabel;
    private Image _hub;
    /// <summary>
    /// Set at the start of TryBuild, so a failed build happens once and is never retried.
    /// </summary>
    private bool _built;
    private bool _open;
    private float _anim;
    private float _animTarget;
    /// <summary>
    /// The element the visuals were last drawn for; Update compares it with ElementRegistry.Current
    /// to catch changes made elsewhere.
    /// </summary>
    private Element _lastRendered;

    /// <summary>Read by the class inputs so the menu key here never is also a cast.</summary>
    internal static bool IsMenuVisible { get; private set; }

    /// <summary>
    /// Any exception from building, animating or input handling is logged and ends this frame's
    /// work.
    /// </summary>
    private void Update()
    {
        try
        {
            if (!_built)
            {
                if (Player.m_localPlayer == null)   // world up, UI not: build on landing
                {
                    return;
                }

                TryBuild();
                // Returns right after building, so the first animation step and key check happen
                // next frame.
                return;
            }

            // Runs before the player check so a close started when the player disappears still
            // plays out and deactivates the panel.
            Animate();

            if (Player.m_localPlayer == null)       // back to the main menu etc: close
            {
                if (_open)
                {
                    SetVisible(false);
                }
                return;
            }

            // Keep the wheel in sync when the element is changed elsewhere.
            if (_lastRendered != ElementRegistry.Current)
            {
                RefreshVisuals();
            }

            // The key is ignored while TextInput reports visible, so typing there does not toggle
            // the wheel.
            if (!TextInput.IsVisible() && MTClassesPlugin.IsMenuKeyDown())
            {
                SetVisible(!_open);
            }
        }
        catch (Exception ex)
        {
            MTClassesPlugin.Log.LogError("ElementSelectorUi.Update failed: " + ex);
        }
    }

    private void TryBuild()
    {
        _built = true;

        TMP_FontAsset font = ResolveFont();
        if (font == null)
        {
            MTClassesPlugin.Log.LogWarning("Element menu: no TextMeshPro font found, UI disabled.");
            return;
        }

        // Own canvas, above the native HUD, scaled with the screen size so it
        // holds its proportions at any resolution.
        var rootGo = new GameObject("MT_ElementMenu");
        // Keeps the canvas across scene loads, since it is built only once.
        DontDestroyOnLoad(rootGo);

        Canvas canvas = rootGo.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 30000;

        CanvasScaler scaler = rootGo.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920f, 1080f);
        // A match of 0.5 weighs width and height equally against the 1920×1080 reference.
        scaler.matchWidthOrHeight = 0.5f;
        rootGo.AddComponent<GraphicRaycaster>();

        // The scene may not have an event system with an input module.
        EnsureEventSystem();

        // 132×2 + 116 + 60 gives a 440-unit square: room for buttons on both sides of the circle
        // plus a margin.
        float panel = WheelRadius * 2f + ButtonSize + 60f;

        _panel = new GameObject("Wheel", typeof(RectTransform));
        _panel.transform.SetParent(rootGo.transform, false);
        _panelRect = (RectTransform)_panel.transform;
        _panelRect.anchorMin = new Vector2(0.5f, 0.5f);
        _panelRect.anchorMax = new Vector2(0.5f, 0.5f);
        _panelRect.pivot = new Vector2(0.5f, 0.5f);
        _panelRect.anchoredPosition = Vector2.zero;
        _panelRect.sizeDelta = new Vector2(panel, panel);

        // The CanvasGroup lets ApplyAnim fade the whole wheel with one alpha value.
        _group = _panel.AddComponent<CanvasGroup>();

        CreateHub(font);

        for (int i = 0; i < ElementRegistry.All.Length; i++)
        {
            CreateButton(font, i);
        }

        // SetVisible(false) leaves progress and target both at 0, so the next Animate call
        // deactivates the panel and the wheel starts hidden.
        RefreshVisuals();
        SetVisible(false);
    }

    private void CreateHub(TMP_FontAsset font)
    {
        _hub = CreateDisc(_panel.transform, "Hub", ElementIcons.Hub(), HubSize);
        // The hub is decoration only; clicks pass through it.
        _hub.raycastTarget = false;

        // "Classe" is a placeholder until RefreshVisuals writes the current element's name.
        _hubLabel = CreateText(_panel.transform, font, "Classe", 24f, TextAlignmentOptions.Center);
        RectTransform rt = _hubLabel.rectTransform;
        rt.anchorMin = new Vector2(0.5f, 0.5f);
        rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.sizeDelta = new Vector2(HubSize, 40f);
        rt.anchoredPosition = Vector2.zero;
    }

    /// <summary>
    /// Places the buttons evenly on a full circle, the first one at the top,
    /// going clockwise.
    /// </summary>
    private void CreateButton(TMP_FontAsset font, int index)
    {
        ElementDef def = ElementRegistry.All[index];
        int count = ElementRegistry.All.Length;
        // Angles start at 90° (top) and decrease, i.e. clockwise; with three entries index 0 sits
        // at 90°, 1 at −30° (lower right) and 2 at −150° (lower left).
        float degrees = 90f - (index * (360f / count));
        float angle = degrees * Mathf.Deg2Rad;
        var dir = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));

        var go = new GameObject("Element_" + def.Id, typeof(RectTransform));
        go.transform.SetParent(_panel.transform, false);

        var rt = (RectTransform)go.transform;
        rt.anchorMin = new Vector2(0.5f, 0.5f);
        rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.sizeDelta = new Vector2(ButtonSize, ButtonSize);
        // For index 1 this is about (114, −66) from the wheel centre.
        rt.anchoredPosition = dir * WheelRadius;

        Image image = go.AddComponent<Image>();
        image.sprite = ElementIcons.Get(def.Id);
        image.raycastTarget = true;

        Button button = go.AddComponent<Button>();
        button.targetGraphic = image;
        // Each listener captures this button's own element id.
        Element captured = def.Id;
        button.onClick.AddListener(() => Select(captured));

        TextMeshProUGUI label = CreateText(go.transform, font, def.Name, 20f, TextAlignmentOptions.Center);
        RectTransform lrt = label.rectTransform;
        lrt.anchorMin = new Vector2(0.5f, 0.5f);
        lrt.anchorMax = new Vector2(0.5f, 0.5f);
        lrt.pivot = new Vector2(0.5f, 0.5f);
        lrt.sizeDelta = new Vector2(220f, 26f);
        // The label is a child of the button, so this offset is 70 units outward from the button
        // centre, just past the icon's 58-unit half-width, keeping names outside the ring.
        lrt.anchoredPosition = dir * 70f;

        _icons[index] = image;
        _labels[index] = label;
    }

    private static Image CreateDisc(Transform parent, string name, Sprite sprite, float size)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        var rt = (RectTransform)go.transform;
        rt.anchorMin = new Vector2(0.5f, 0.5f);
        rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.sizeDelta = new Vector2(size, size);
        rt.anchoredPosition = Vector2.zero;

        Image image = go.AddComponent<Image>();
        image.sprite = sprite;
        return image;
    }

    private static TextMeshProUGUI CreateText(Transform parent, TMP_FontAsset font, string text,
                                              float size, TextAlignmentOptions align)
    {
        var go = new GameObject("Text", typeof(RectTransform));
        go.transform.SetParent(parent, false);

        TextMeshProUGUI t = go.AddComponent<TextMeshProUGUI>();
        t.font = font;
        t.fontSize = size;
        t.text = text;
        t.alignment = align;
        t.color = Color.white;
        // Labels ignore raycasts so clicks reach the button image beneath them.
        t.raycastTarget = false;
        return t;
    }

    private void Select(Element element)
    {
        // Picking the element that is already current skips both writes but still refreshes and
        // closes the wheel.
        if (element != ElementRegistry.Current)
        {
            ElementRegistry.Current = element;
            try
            {
                // Stores the display name, which Parse accepts back, e.g. "Feu" for Fire.
                MTClassesPlugin.SelectedElement.Value = ElementRegistry.Get(element).Name;
            }
            catch (Exception ex)
            {
                // Selection still applies this session, only persistence failed.
                MTClassesPlugin.Log.LogError("Element menu: could not persist selection: " + ex);
            }
        }

        RefreshVisuals();
        SetVisible(false);
    }

    private void RefreshVisuals()
    {
        // Recorded first so Update stops calling this until Current changes again.
        _lastRendered = ElementRegistry.Current;

        for (int i = 0; i < _icons.Length; i++)
        {
            bool active = ElementRegistry.All[i].Id == ElementRegistry.Current;

            if (_icons[i] != null)
            {
                _icons[i].color = active ? Color.white : new Color(1f, 1f, 1f, 0.60f);
                // The active icon is fully opaque and scaled to 1.12; the others are 60% opaque at
                // normal size.
                _icons[i].rectTransform.localScale = Vector3.one * (active ? 1.12f : 1f);
            }

            if (_labels[i] != null)
            {
                _labels[i].color = active ? Color.white : new Color(0.75f, 0.75f, 0.75f, 1f);
            }
        }

        if (_hubLabel != null)
        {
            _hubLabel.text = ElementRegistry.Get(ElementRegistry.Current).Name;
        }

        if (_hub != null)
        {
            // Moves the hub colour 35% from white toward the current element's tint; Image colour
            // multiplies the dark hub sprite, so it stays dark with a hint of the element.
            _hub.color = Color.Lerp(Color.white, ElementRegistry.Get(ElementRegistry.Current).Tint, 0.35f);
        }
    }

    private void SetVisible(bool visible)
    {
        // Nothing exists when no font was found, so opening does nothing and IsMenuVisible stays
        // false.
        if (_panel == null)
        {
            return;
        }

        _open = visible;
        // Set at once, not after the animation, so input code sees the new state from this frame
        // on.
        IsMenuVisible = visible;
        _animTarget = visible ? 1f : 0f;

        if (visible)
        {
            if (_panel != null && !_panel.activeSelf)
            {
                _panel.SetActive(true);
            }

            if (_anim <= 0f)
            {
                _anim = 0.0001f;          // fresh open: start the ease from closed
            }

            // Applies the current progress immediately instead of waiting for the next Animate
            // call.
            ApplyAnim(_anim);
            RefreshVisuals();
        }
        // Closing leaves the panel active: Animate() plays the hide and
        // deactivates the panel when it finishes.
    }

    /// <summary>
    /// The wheel grows out of the middle of the screen and falls back in:
    /// scale 0.72 → 1, a slight spin, and a smoothstep ease so it settles rather than snaps.
    /// </summary>
    private void Animate()
    {
        // At rest, an open wheel stays as it is and a closed one keeps its panel inactive; repeat
        // calls are cheap because Deactivate checks activeSelf.
        if (Mathf.Approximately(_anim, _animTarget))
        {
            if (_animTarget <= 0f)
            {
                Deactivate();
            }
            return;
        }

        // Unscaled time keeps the animation running when the game's time scale is zero; a reversal
        // mid-way continues from the current progress.
        _anim = Mathf.MoveTowards(_anim, _animTarget, Time.unscaledDeltaTime * AnimSpeed);
        ApplyAnim(_anim);

        if (_anim <= 0f)
        {
            Deactivate();
        }
    }

    private void ApplyAnim(float t)
    {
        // Smoothstep 3t²−2t³ has zero slope at both ends: t 0.25 gives 0.156 and t 0.5 gives 0.5.
        float e = t * t * (3f - (2f * t));   // smoothstep

        if (_group != null)
        {
            _group.alpha = e;
        }

        if (_panelRect != null)
        {
            // Scale runs from 0.72 to 1 and rotation from −8° to 0°; at e 0.5 that is 0.86 and
            // −4°.
            _panelRect.localScale = Vector3.one * (0.72f + (0.28f * e));
            _panelRect.localRotation = Quaternion.Euler(0f, 0f, -8f * (1f - e));
        }
    }

    private void Deactivate()
    {
        if (_panel != null && _panel.activeSelf)
        {
            _panel.SetActive(false);
        }
    }

    private static void EnsureEventSystem()
    {
        // Adds an event system only when neither EventSystem.current nor any instance exists;
        // without one, Unity UI would not dispatch the button clicks.
        if (EventSystem.current != null || UnityEngine.Object.FindFirstObjectByType<EventSystem>() != null)
        {
            return;
        }

        var go = new GameObject("MT_EventSystem");
        DontDestroyOnLoad(go);
        go.AddComponent<EventSystem>();
        go.AddComponent<StandaloneInputModule>();
    }

    private static TMP_FontAsset ResolveFont()
    {
        // Prefers TextMeshPro's configured default font, then borrows the font of any loaded
        // TextMeshProUGUI, inactive ones included, and returns null when there is none.
        if (TMP_Settings.defaultFontAsset != null)
        {
            return TMP_Settings.defaultFontAsset;
        }

        foreach (TextMeshProUGUI any in Resources.FindObjectsOfTypeAll<TextMeshProUGUI>())
        {
            if (any != null && any.font != null)
            {
                return any.font;
            }
        }

        return null;
    }
}
