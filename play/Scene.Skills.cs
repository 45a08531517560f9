// Scene part: skill pick between rounds (issue 6): ItemUnlockManager, SkillDatabase with its SkillData assets,
// and the skill selection UI (SkillSelectionManager, SkillSelectionUI, three ChoiceUIPanel cards with SizeUpFadeTrail).
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scene
{
    static partial void Skills()
    {
        // Built before Player and Enemies: its Awake (Instance) runs before any SkillReactiveUnit's OnEnable.
        Add<ItemUnlockManager>(New("ItemUnlockManager"));
        Add<SkillDatabase>(New("SkillDatabase"), new { skills = SkillAssets() });

        var canvas = Canvas("SkillCanvas");
        var root = NewUI("SkillSelection", canvas, 0, 0, 1280, 800);
        var manager = Add<SkillSelectionManager>(root);
        var panels = new ChoiceUIPanel[3];
        // Each card is 340 wide and centred at x = −400 + 400·i, so the cards sit at −400, 0 and
        // 400, leaving a 60-unit gap between neighbours.
        for (int i = 0; i < 3; i++) panels[i] = SkillCard(root.transform, i, -400 + 400 * i);
        // SkillSelectionUI gets the manager and the cards in index order, so panels[0] is the
        // left-hand card.
        Add<SkillSelectionUI>(root, new { selectionManager = manager, choicePanels = panels });

        // Pad focus: once the cards are up, SkillSelectionUI asks GamepadFocusManager (Title part) to restore focus;
        // the first card's Select button is a candidate after the Title part's own ones.
        var focus = Object.FindObjectOfType<GamepadFocusManager>();
        if (focus != null)
        {
            // firstSelectedCandidates is an instance field that is not public, so it is read and
            // written through reflection with matching binding flags.
            var field = typeof(GamepadFocusManager).GetField("firstSelectedCandidates",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            // A null array becomes an empty list. The existing candidates are copied in order, so
            // the new button is appended after them; if the Title part has already set its three,
            // this one becomes the fourth.
            var list = new List<GameObject>((GameObject[])field.GetValue(focus) ?? new GameObject[0]);
            list.Add(panels[0].SelectButton.gameObject);
            // The field holds a GameObject array, so the list is turned back into a new array
            // before it is written.
            field.SetValue(focus, list.ToArray());
        }
    }

    /// <summary>One SkillData per SkillType member but None and All; descriptions are ChoiceUIPanel templates.</summary>
    static List<SkillData> SkillAssets()
    {
        // A 4×4 texture with a rect over all of it and a centred pivot. This single sprite is
        // captured by the local function below, so every skill shares it.
        Sprite icon = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
        icon.name = "SkillIcon";
        // type.ToString() gives the member name, for example "ShieldBreak", which is passed as the
        // asset's first argument. skillValue fills [value] in the templates.
        SkillData Skill(SkillType type, int tier, string name, float value, string description) =>
            Asset<SkillData>(type.ToString(), new { skillType = type, skillTier = tier, skillName = name, skillValue = value, description, icon });
        // Nine entries with tiers from 0 to 2. For Size Down, [value*100] is 0.75 × 100 = 75; for
        // Size Up it is 1.5 × 100 = 150.
        return new List<SkillData>
        {
            Skill(SkillType.HitChaiser, 0, "Hit Chaser", 1f, "[name]: your normal shots that hit an enemy send chaser shots after it. Tier [tier]."),
            Skill(SkillType.ChargeHoming, 1, "Charge Homing", 1f, "[name]: each charge step makes the enemies on screen draw chaser shots. Tier [tier]."),
            Skill(SkillType.PlayerCounter, 1, "Counter", 1f, "[name]: when you are hit, every enemy on screen draws chaser shots. Tier [tier]."),
            Skill(SkillType.ShieldBreak, 0, "Shield Break", 1f, "[name]: shots chip the boss shield by [value] + your parry successes. Tier [tier]."),
            Skill(SkillType.EnergyChaffCollect, 0, "Energy Collect", 1f, "[name]: energy left after OverDrive flies to you. Tier [tier]."),
            Skill(SkillType.PlayerAutoCharge, 2, "Auto Charge", 3f, "[name]: OverDrive fires by itself when the [value]-step gauge is full. Tier [tier]."),
            Skill(SkillType.PlayerLimitTimerStop, 2, "Time Stop", 2f, "[name]: the limit timer refills instead of running down; [value] s invincible after a hit. Tier [tier]."),
            Skill(SkillType.PlayerSizeDown, 1, "Size Down", 0.75f, "[name]: your ship shrinks to [value*100]% and moves faster. Tier [tier]."),
            Skill(SkillType.PlayerSizeUp, 1, "Size Up", 1.5f, "[name]: your ship grows to [value*100]%, attack up, speed halved. Tier [tier]."),
        };
    }

    /// <summary>A skill card: background (dissolve material), icon, name, description, selected flash, Select and Reroll.</summary>
    static ChoiceUIPanel SkillCard(Transform parent, int i, float x)
    {
        // The card covers 340×480 centred on (x, 0). Every child below is positioned relative to
        // it.
        var card = NewUI($"SkillCard{i}", parent, x, 0, 340, 480);
        Add<CanvasGroup>(card);
        // Each call creates a new Material, so the three cards never share one background material
        // instance.
        var background = Add<Image>(NewUI($"SkillCard{i}Background", card.transform, 0, 0, 340, 480),
            new { material = new Material(Shader.Find("Sprites/Default")) { name = "SkillCardDissolve" } });
        var icon = Add<Image>(NewUI($"SkillCard{i}Icon", card.transform, 0, 140, 120, 120));
        var name = Add<TextMeshProUGUI>(NewUI($"SkillCard{i}Name", card.transform, 0, 50, 300, 50));
        var description = Add<TextMeshProUGUI>(NewUI($"SkillCard{i}Description", card.transform, 0, -50, 300, 150));
        // The flash object covers the whole card. Its Image is passed both as SizeUpFadeTrail's
        // targetImage and as ChoiceUIPanel's dummyImage.
        var flash = NewUI($"SkillCard{i}Flash", card.transform, 0, 0, 340, 480);
        var dummy = Add<Image>(flash);
        var trail = Add<SizeUpFadeTrail>(flash, new { targetImage = dummy });
        // Select sits at y −160 and Reroll below it at −220. Each gets an Image so the button has
        // a raycast-target graphic to receive clicks.
        var select = Add<Button>(NewUI($"SkillCard{i}Select", card.transform, 0, -160, 260, 60));
        Add<Image>(select.gameObject);
        var reroll = Add<Button>(NewUI($"SkillCard{i}Reroll", card.transform, 0, -220, 200, 40));
        Add<Image>(reroll.gameObject);
        // The panel is returned so Skills can reach SelectButton on panels[0].
        return Add<ChoiceUIPanel>(card, new
        {
            iconImage = icon, nameText = name, descriptionText = description, backgroundImage = background,
            dummyImage = dummy, sizeUpFadeTrail = trail, selectButton = select, rerollButton = reroll,
        });
    }
}
