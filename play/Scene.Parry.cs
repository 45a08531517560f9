// Scene part for issue 9: the shield and its gauges, the parry combo, the slow-motion window's slice line and lock-on
// marks, the prompt text, the impact counter-attack with its damage count-up and grey flash, and the penalty shot
// (FILES.md group E).
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

public static partial class Scene
{
    /// <summary>
    /// Builds the parry objects. When no "Player" object exists, ship is null and the world objects
    /// below get no parent.
    /// </summary>
    static partial void Parry()
    {
        // world objects that follow the ship ride on it ("Player", from the Player part) when it is there
        var player = GameObject.Find("Player");
        var ship = player != null ? player.transform : null;

        // shield: opens on shieldAction, its collider (layer 15, as the impact shot) clears bullets while it is up
        var shield = New("Shield", ship);
        var frame = Add<SpriteRenderer>(shield, new { sprite = ParrySprite() });
        var sparks = Add<ParticleSystem>(New("ShieldSparks", shield.transform));
        var shieldCollider = Add<CircleCollider2D>(shield, new { radius = 1f, enabled = false });
        // Layer 15 is shared with the impact hit circle below.
        shield.layer = 15;
        var shieldMat = ParryMat("ShieldMat");
        // The shader scale starts at 0, matching startScale and resetScale, so the shield is
        // invisible until it opens.
        shieldMat.SetFloat("_Scale", 0f);
        Add<ShieldAction>(shield, new
        {
            ShieldMat = shieldMat, shieldFrame = frame, parieEffect = sparks, shieldCollider, parentScript = true,
            startScale = 0f, matsScale = 0.49f, resetScale = 0f, delay = 0f, duration = 0.15f, interval = 0.3f, timer = 0.6f,
            ease = Ease.OutBack,
        });

        // impact counter-attack: its hit circle (layer 15) grows round the ship; 60 homing shots
        var impact = New("ImpactAttack", ship);
        // The radius starts at 0 and the collider starts disabled, so nothing is hit until the
        // counter-attack grows it.
        var hitColl = Add<CircleCollider2D>(impact, new { radius = 0f, enabled = false });
        impact.layer = 15;
        Add<NextInpactAttack>(impact, new
        {
            hitColl, ps = Add<ParticleSystem>(New("ImpactBurst", impact.transform)), duration = 1f, tackleDur = 0.5f,
            actionDelay = 0.1f, rotCount = 1f, timeEase = Ease.OutSine, tackleEase = Ease.InBack,
        });

        // lock-on mark: closes in on the ship during the slow motion, shakes on setsunaOn, red on lockOn
        var mark = New("LockOnMark");
        Add<LockOnMark>(mark, new { sprite = Add<SpriteRenderer>(mark, new { sprite = ParrySprite() }), startDistance = Vector2.one * 3f, shufflePower = 0.3f });

        // penalty shot: a tracer from a screen corner into the ship
        var penalty = New("PenaltyShot");
        Add<PenaltyShot>(penalty, new
        {
            duration = 0.3f, trail = Add<TrailRenderer>(penalty, new { time = 0.3f, emitting = false }),
            ps = Add<ParticleSystem>(New("PenaltySparks", penalty.transform)),
        });

        // grey flash: a volume of its own whose ColorAdjustments override starts inactive
        var grayVolume = Add<Volume>(New("GrayVolume"));
        grayVolume.profile = new VolumeProfile();
        // Passing true to Add marks every parameter as overridden, so the saturation set below
        // takes effect without setting overrideState.
        var gray = grayVolume.profile.Add<ColorAdjustments>(true);
        gray.saturation.value = -100f;
        // The override exists but is off, so the screen keeps its colour until the flash switches
        // it on.
        gray.active = false;
        Add<GrayAjustment>(grayVolume.gameObject, new { volume = grayVolume });

        var system = New("ParrySystem");
        Add<GameScoreSetter>(system);
        // Five words for five success levels, from the first to the highest.
        Add<ShieldSuccesTextSetter>(system, new { succesTexts = new[] { "NICE", "GREAT", "EXCELLENT", "AMAZING", "LEGEND" } });

        var canvas = Canvas("ParryCanvas");

        // backdrop the banner switches off while it shows
        var backdrop = Add<Image>(NewUI("InpactOffImage", canvas, 0, 0, 1280, 800), new { color = new Color(0f, 0f, 0f, 1f), raycastTarget = false });
        Add<InpactOffObject>(backdrop.gameObject, new { image = backdrop });

        // shield timing gauge with its just window, and the shield gauge segments
        var gauge = NewUI("ShieldGauge", canvas, 0, -320, 300, 20);
        var shieldSlider = Add<Slider>(NewUI("ShieldSlider", gauge.transform, 0, 0, 300, 20));
        var justSlider = Add<Slider>(NewUI("JustSlider", gauge.transform, 0, 0, 300, 20));
        // The three segments below match inpactMaxCount = 3.
        Add<ShieldGage>(gauge, new { shield = shieldSlider, justGage = justSlider, duration = 1f, justTime = 0.3f, minus = 0.05f, inpactMaxCount = 3 });
        var segments = NewUI("ShieldGaugeSegments", canvas, 0, -290, 300, 10);
        for (int i = 0; i < 3; i++)
        {
            // The segment centres are at x = -100, 0 and 100, each 96 wide, which leaves a 4-unit
            // gap between neighbours inside the 300-wide row.
            var seg = NewUI("ShieldSegment" + i, segments.transform, -100 + 100 * i, 0, 96, 10);
            Add<ShieldGageSlider>(seg, new { slider = Add<Slider>(seg) });
        }

        // slice line of the parry window
        var slice = Add<Image>(NewUI("SliceLine", canvas, 0, 0, 1280, 8), new
        {
            type = Image.Type.Filled, fillMethod = Image.FillMethod.Horizontal, fillAmount = 0f, raycastTarget = false,
        });
        Add<SliceLineAnimation>(slice.gameObject, new { image = slice, duration = 0.3f, ease = Ease.OutCubic });

        // prompt text: vertical banner with a wipe
        var banner = NewUI("InpactBanner", canvas, 560, 0, 120, 800);
        var wipe = Add<RawImage>(NewUI("InpactWipe", banner.transform, 0, 0, 120, 800), new { material = ParryMat("InpactWipeMat"), raycastTarget = false });
        var prompt = Add<TextMeshProUGUI>(NewUI("InpactText", banner.transform, 0, 0, 120, 800), new { fontSize = 72f, raycastTarget = false });
        Add<JustInpactSetText>(banner, new
        {
            text = prompt, image = wipe, duration = 0.2f, duration2 = 0.3f, ease = Ease.OutCubic, ease2 = Ease.InCubic,
        });

        // damage count-up after an impact: it counts for 1 s while the pop grows (1.4 × duration on the eased timeline), then holds
        var texts = new List<TextMeshProUGUI>();
        for (int i = 0; i < 2; i++)
            texts.Add(Add<TextMeshProUGUI>(NewUI("ImpactDamage" + i, canvas, 0, 120 - 60 * i, 600, 80), new { raycastTarget = false }));
        Add<ImpactDamageUISetter>(New("ImpactDamageUI", canvas), new
        {
            texts, wait = 0.1f, fontSize = 40f, fontSizeNext = 80f, startSpace = 0f, nextSpace = 40f, duration = 1.2f, interval = 0.6f,
        });
    }

    /// <summary>
    /// A blank 4×4 sprite with a centred pivot, used as a placeholder image for the frame and the
    /// mark.
    /// </summary>
    static Sprite ParrySprite() => Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
    static Material ParryMat(string name) => new Material(Shader.Find("Sprites/Default")) { name = name };
}
