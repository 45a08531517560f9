// Scene part for issue 10: energy drops (DropItemManager + EnergyItem prefab), the lane setter, the lane icons and
// power-up bars, and the charge gauge segments (FILES.md group G).
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scene
{
    static partial void Energy()
    {
        // the pickup: an inactive template with its pool member; drifts down, homes in on the player when near
        var item = New("EnergyItem", null, false);
        item.transform.localScale = Vector3.one * 0.5f;
        var baseLook = New("EnergyBase", item.transform);
        Add<SpriteRenderer>(baseLook, new { sprite = EnergySprite(), material = EnergyMat("EnergyMat") });
        var odLook = New("EnergyOverDrive", item.transform, false);
        Add<SpriteRenderer>(odLook, new { sprite = EnergySprite(), material = EnergyMat("EnergyODMat") });
        var unit = Add<Unit>(item);
        Add<EnergyItem>(item, new { duration = 0.5f, speed = -1f, matObj = odLook, baseMatObj = baseLook });
        Add<DropItemManager>(New("DropItemManager"), new { energyItem = unit });

        var canvas = Canvas("EnergyCanvas");

        // lanes by the player's height: energy (top), bullet, attack, collect (bottom); icon and bar at the lane's centre
        var allBoost = NewUI("AllBoostImage", canvas, -560, 0, 60, 760, false);
        Add<Image>(allBoost, new { color = new Color(1f, 0.9f, 0.3f, 0.5f) });
        Add<EnergyLineSetter>(New("EnergyLineSetter"), new { parryImage = allBoost });

        EnergyLane("Energy", UIPositionActive.OptionType.energyBoost, canvas, -600, 280);
        EnergyLane("Bullet", UIPositionActive.OptionType.bulletBoost, canvas, -600, 80);
        EnergyLane("Attack", UIPositionActive.OptionType.attackBoost, canvas, -600, -80);
        EnergyLane("Collect", UIPositionActive.OptionType.collectBoost, canvas, -600, -280);
        EnergyLane("Option", UIPositionActive.OptionType.addOption, canvas, 600, -360);

        // charge gauge: one segment per unit of PM.ChaffChrge (ChargeGaugeMax = 5), in sibling order
        var gauge = NewUI("ChargeGauge", canvas, 0, -370, 500, 20);
        for (int i = 0; i < 5; i++)
        {
            var seg = NewUI("ChargeSegment" + i, gauge.transform, -200 + 100 * i, 0, 96, 20);
            var slider = Add<Slider>(seg);
            Add<ZankiUIMater>(seg, new { slider, slideType = ZankiUIMater.SlideType.main });
        }
    }

    /// <summary>One lane's icon (UIPositionActive: opening line, triangle gauges) and its power-up bar (PowerUpBarUI).</summary>
    static void EnergyLane(string name, UIPositionActive.OptionType type, Transform canvas, float x, float y)
    {
        var root = NewUI(name + "Lane", canvas, x, y, 80, 120);
        var line = NewUI(name + "Line", root.transform, 0, 0, 80, 120);
        Image Part(string part, float px) =>
            Add<Image>(NewUI(name + part, line.transform, px, 0, 40, 120), new { type = Image.Type.Filled, fillMethod = Image.FillMethod.Vertical });
        var left = Part("Left", -20);
        var right = Part("Right", 20);
        var leftSlider = Part("LeftSlider", -20);
        var rightSlider = Part("RightSlider", 20);
        var mat = EnergyMat(name + "TriMat");
        mat.SetFloat("_TriWidth", 0f);
        Add<UIPositionActive>(root, new
        {
            optionType = type, left, right, leftSlider, rightSlider, rect = (RectTransform)root.transform,
            duration = 0.3f, ease = Ease.OutBack, lineObj = line, mat,
        });

        var bar = NewUI(name + "Bar", root.transform, 60, 0, 20, 120);
        var slider = Add<Slider>(bar, new { minValue = 0f, maxValue = 100f });
        var icon = Add<Image>(NewUI(name + "Icon", root.transform, 0, 70, 30, 30), new { sprite = EnergySprite() });
        Add<PowerUpBarUI>(bar, new { slider, icon, color = new Color(0.4f, 0.4f, 0.4f, 1f), optionType = type });
    }

    static Sprite EnergySprite() => Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
    static Material EnergyMat(string name) => new Material(Shader.Find("Sprites/Default")) { name = name };
}
