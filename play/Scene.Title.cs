// Scene part "Title" (issue 4): the title intro, the title and difficulty menus, the monitor opening, the records panel,
// the options panel ("ConfigPanel", KeyConfig puts its UI into it) with the volume sliders, and Quit.
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using State = PlayerManager.GameState;

public static partial class Scene
{
    /// <summary>
    /// Builds the title screen: nearly all of its UI goes onto one TitleCanvas, while the lights
    /// and the battle field are standalone objects. The menu buttons are wired to open the records
    /// and options panels, and the pad focus list is seeded at the end.
    /// </summary>
    static partial void Title()
    {
        // Every call returns a fresh Sprites/Default material that differs only in name, so each
        // animation can change its own material without affecting another.
        Material Mat(string name) => new Material(Shader.Find("Sprites/Default")) { name = name };
        // Labels have raycastTarget off, so a label never takes a click meant for the button under
        // it. The size defaults to 400×50.
        TextMeshProUGUI Text(string name, Transform parent, float x, float y, string text, float w = 400, float h = 50) =>
            Add<TextMeshProUGUI>(NewUI(name, parent, x, y, w, h), new { text, raycastTarget = false });
        Image Picture(string name, Transform parent, float x, float y, float w, float h, Material material = null)
        {
            var image = Add<Image>(NewUI(name, parent, x, y, w, h), new { raycastTarget = false });
            // The Image keeps its default material unless one is passed.
            if (material != null) image.material = material;
            return image;
        }
        // A 300×80 button matches the cellSize of both grids. The button's own Image takes the
        // clicks, because its label child does not raycast.
        Button MenuButton(string name, Transform parent, float x, float y, string label)
        {
            var go = NewUI(name, parent, x, y, 300, 80);
            Add<Image>(go);
            var button = Add<Button>(go);
            Text(name + "Label", go.transform, 0, 0, label, 300, 80);
            return button;
        }

        // Any of these lookups can return null. Only gameAction is null-checked (at the
        // UISelectionManager); events and module are passed as found.
        var events = Object.FindObjectOfType<EventSystem>();
        var module = Object.FindObjectOfType<InputSystemUIInputModule>();
        var gameAction = Object.FindObjectOfType<GameAction>();
        var canvas = Canvas("TitleCanvas");

        // endless background scroll, the gameplay camera's picture through the monitor lens, the monitor frame
        var scroll = Add<RawImage>(NewUI("BGScroll", canvas, 0, 0, 1280, 800), new { raycastTarget = false });
        Add<BGScrollAnimation>(scroll.gameObject, new
        {
            material = Mat("BGScrollMat"), rawImage = scroll, durationX = 2f, durationY = 4f, interval = 1f,
            SlideCountX = 1f, SlideCountY = 1f, ease = Ease.InOutSine,
        });
        // This RawImage is handed to MainMonitarAnimation as mainCameraTexture, together with a
        // new 1280×800 RenderTexture with a 24-bit depth buffer, the same size as this panel.
        var lensTexture = Add<RawImage>(NewUI("MainCameraTexture", canvas, 0, 0, 1280, 800), new { raycastTarget = false });
        var monitarBG = Picture("MonitarBG", canvas, 0, 0, 1280, 800);
        var monitarFrame = Picture("MonitarFrame", canvas, 0, 0, 1280, 800);
        // The Filled type makes the frame image's fillAmount take effect.
        monitarFrame.type = Image.Type.Filled;

        // title: Earth, background blend, title lettering (_Switch), logo
        var earth = Picture("Earth", canvas, 0, -300, 900, 900);
        var titleBG = Picture("TitleBG", canvas, 0, 0, 1280, 800, Mat("TitleBGMat"));
        // The lettering, the texts and the logo sit under one CanvasGroup, so EarthAnimation can
        // fade all of them through titleCanvas with a single alpha.
        var titleGroup = Add<CanvasGroup>(NewUI("TitleGroup", canvas, 0, 0, 1280, 800));
        var lettering = Add<RawImage>(NewUI("TitleTextImage", titleGroup.transform, 0, 200, 800, 200), new { raycastTarget = false });
        lettering.material = Mat("TitleTextMat");
        var titleText = Text("TitleText", titleGroup.transform, 0, 120, "RADY", 600, 80);
        var titleEnText = Text("TitleEnText", titleGroup.transform, 0, 70, "Reaction And Defense Yard", 600, 40);
        var logo = Picture("TitleLogo", titleGroup.transform, 0, 200, 200, 200);
        var subLogo = Picture("TitleSubLogo", titleGroup.transform, 0, 30, 400, 40);
        // The sub-logo starts hidden; ZAnimation receives it as TitleObj.
        subLogo.gameObject.SetActive(false);
        // The logo moves from y 600 down to y 200, its own placement, and turns 360° on z, with 1
        // s for the move and 1 s for the rotation.
        Add<ZAnimation>(logo.gameObject, new
        {
            rect = logo.rectTransform, StartPos = new Vector3(0, 600, 0), SetPostion = new Vector3(0, 200, 0),
            setRotate = new Vector3(0, 0, 360), MoveDuration = 1f, RotDuration = 1f, loopCount = 1, ease = Ease.OutQuad,
            TitleObj = subLogo.gameObject,
        });
        // The clip holds 4 × 44100 samples per channel at 44100 Hz, which is 4 seconds of stereo;
        // no sample data is written to it here.
        Add<EarthAnimation>(earth.gameObject, new
        {
            earthImage = earth, bgImage = titleBG, textTitleRawImage = lettering, volume, text = titleText, enText = titleEnText,
            titleCanvas = titleGroup, clip = AudioClip.Create("JingleCut", 4 * 44100, 2, 44100, false),
            duration = 1.5f, step = 0.35f, monitarDuration = 1f, startDepth = 300f, ease = Ease.OutQuad, titleEase = Ease.OutQuad,
            startColor = new Color(0.1f, 0.1f, 0.2f, 1f), setColor = Color.white, gameStartColor = new Color(0.4f, 0.4f, 0.5f, 1f),
            _customEasing = AnimationCurve.EaseInOut(0, 0, 1, 1),
        });

        // monitor: its score and gear canvases fade in while the lens opens, the gauge slides up
        var scoreCanvas = Add<CanvasGroup>(NewUI("MonitarScoreCanvas", canvas, 480, 200, 300, 300));
        var hud = new (string name, BattleUISetter.BattleUIType type)[]
        {
            ("HUDWave", BattleUISetter.BattleUIType.Wave), ("HUDMaxOption", BattleUISetter.BattleUIType.MaxOption),
            ("HUDAttack", BattleUISetter.BattleUIType.attack), ("HUDDrop", BattleUISetter.BattleUIType.drop),
            ("HUDTimer", BattleUISetter.BattleUIType.timer), ("HUDBullet", BattleUISetter.BattleUIType.bullet),
        };
        for (int i = 0; i < hud.Length; i++)
        {
            // Rows step down 45 units from y 120: i = 0 (Wave) sits at 120 and i = 5 (Bullet) at
            // 120 − 225 = −105, inside the 300-tall canvas.
            var label = Text(hud[i].name, scoreCanvas.transform, 0, 120 - i * 45, "", 300, 40);
            Add<BattleUISetter>(label.gameObject, new { text = label, uIType = hud[i].type });
        }
        // The gear canvas mirrors the score canvas at x −480 and is passed to the animation as
        // hagurumaCanvas.
        var gearCanvas = Add<CanvasGroup>(NewUI("MonitarGearCanvas", canvas, -480, 200, 200, 200));
        var gauge = NewUI("MonitarGauge", canvas, 0, -100, 600, 40);
        // This 10×10 object only carries the animation; everything it drives is passed in by
        // reference.
        Add<MainMonitarAnimation>(NewUI("MainMonitar", canvas, 0, 0, 10, 10), new
        {
            _MonitarMat = Mat("MonitarMat"), mainCameraTexture = lensTexture, bgImage = monitarBG, frameImage = monitarFrame,
            LensCamera = camera, render = new RenderTexture(1280, 800, 24), scoreCanvas, hagurumaCanvas = gearCanvas,
            gargeObj = (RectTransform)gauge.transform, rectangle = new Vector2(1f, 1f),
            duration = 1f, lerp = 1f, moveDuration = 0.6f, delay = 0.2f, ease = Ease.OutQuad,
        });

        // title menu (two columns: Start/Records, Options/Quit) and difficulty menu (Normal/Hard, Extra/Close)
        var titleGrid = Add<GridLayoutGroup>(NewUI("TitleMenu", canvas, 0, -200, 650, 200),
            new { cellSize = new Vector2(300, 80), spacing = new Vector2(50, 20) });
        var start = MenuButton("StartButton", titleGrid.transform, -175, 50, "START");
        var score = MenuButton("ScoreButton", titleGrid.transform, -175, -50, "RECORDS");
        var option = MenuButton("ConfigButton", titleGrid.transform, 175, 50, "OPTIONS");
        var quit = MenuButton("QuitButton", titleGrid.transform, 175, -50, "QUIT");
        // All four TitleButtons share the grid and a spacing of 50. startButton is kept so its
        // PressButton can become the click handler.
        var startButton = Add<TitleButton>(start.gameObject, new { select = TitleButton.SelectButton.start, GLG = titleGrid, spacing = 50f });
        Add<TitleButton>(score.gameObject, new { select = TitleButton.SelectButton.score, GLG = titleGrid, spacing = 50f });
        Add<TitleButton>(option.gameObject, new { select = TitleButton.SelectButton.option, GLG = titleGrid, spacing = 50f });
        Add<TitleButton>(quit.gameObject, new { select = TitleButton.SelectButton.quit, GLG = titleGrid, spacing = 50f });
        var gameEnd = Add<GameEnd>(quit.gameObject);
        // Only Start and Quit are wired here; Records and Options get their listeners once their
        // panels exist.
        start.onClick.AddListener(startButton.PressButton);
        quit.onClick.AddListener(gameEnd.GameQuit);
        var titleButtons = new List<Button> { start, score, option, quit };
        // One list in one order feeds both the navigation (two buttons per group, vertical
        // looping) and the alpha animation, which opens on startSelecter and closes on title.
        Add<UINavigationBuilder>(titleGrid.gameObject, new { buttons = titleButtons, buttonsPerGroup = 2, loopVertical = true, layoutType = LayoutType.VerticalGroups });
        Add<ButtonAlphaAnimations>(titleGrid.gameObject, new { buttons = titleButtons, openState = State.startSelecter, closeState = State.title });

        // The horizontal step between cells is cellSize 300 plus spacing −300, which is 0.
        var difGrid = Add<GridLayoutGroup>(NewUI("DifficultyMenu", canvas, 0, -200, 650, 200),
            new { cellSize = new Vector2(300, 80), spacing = new Vector2(-300, 20) });
        var difButtons = new List<Button>();
        foreach (var (name, x, y, label, dif) in new[]
        {
            ("NormalButton", -175f, 50f, "NORMAL", DifSetButton.SetDifficultyButton.normal),
            ("HardButton", -175f, -50f, "HARD", DifSetButton.SetDifficultyButton.hard),
            ("ExtraButton", 175f, 50f, "EXTRA", DifSetButton.SetDifficultyButton.exstra),
            ("CloseButton", 175f, -50f, "CLOSE", DifSetButton.SetDifficultyButton.close),
        })
        {
            var button = MenuButton(name, difGrid.transform, x, y, label);
            // Each difficulty button carries its setting, the grid, a spacing of 50 and a 0.05 s
            // delay, and SetAnimation runs on click.
            var dsb = Add<DifSetButton>(button.gameObject, new { setDifficulty = dif, GLG = difGrid, spacing = 50f, delay = 0.05f });
            button.onClick.AddListener(dsb.SetAnimation);
            difButtons.Add(button);
        }
        Add<UINavigationBuilder>(difGrid.gameObject, new { buttons = difButtons, buttonsPerGroup = 2, loopVertical = true, layoutType = LayoutType.VerticalGroups });
        // This menu opens on difSelecter and closes on title, like the title menu's pair.
        Add<ButtonAlphaAnimations>(difGrid.gameObject, new { buttons = difButtons, openState = State.difSelecter, closeState = State.title });

        // records panel: slides in from the left with the saved runs of the chosen difficulty; Parry closes it
        var scorePanel = NewUI("GameScorePanel", canvas, 0, 0, 700, 600);
        Add<Image>(scorePanel, new { raycastTarget = false });
        var st = scorePanel.transform;
        // The panel starts on the normal level. Its texts form a grid at x −150, 0 and 150, in
        // rows from y 250 down to −150.
        var scorePanelScript = Add<GameScorePanel>(scorePanel, new
        {
            rectTransform = (RectTransform)st, ease = AnimationCurve.EaseInOut(0, 0, 1, 1), transitionThreshold = 0.5f,
            level = PlayerManager.Gamelevel.normal, eventSystem = events,
            nando = Text("ScoreLevelText", st, 0, 250, ""), bestTime = Text("ScoreBestTimeText", st, -150, 170, ""),
            heikinTime = Text("ScoreAverageTimeText", st, 150, 170, ""), parryFast = Text("ScoreParryFastText", st, -150, 100, ""),
            parryHeikin = Text("ScoreParryAverageText", st, 150, 100, ""), parrySuccesPer = Text("ScoreParryRateText", st, -150, 30, ""),
            hitPer = Text("ScoreHitRateText", st, 150, 30, ""), takeDown = Text("ScoreTakeDownText", st, 0, -40, ""),
            scoreRankB = Text("ScoreRankBText", st, -150, -150, ""), scoreRankM = Text("ScoreRankMText", st, 0, -150, ""),
            scoreRankT = Text("ScoreRankTText", st, 150, -150, ""),
        });
        score.onClick.AddListener(() => scorePanelScript.SetIsActive(true));

        // options panel: volume sliders kept in PlayerPrefs; the Options button opens it, its Close button closes it
        var configPanel = NewUI("ConfigPanel", canvas, 0, 0, 800, 700);
        Add<Image>(configPanel, new { raycastTarget = false });
        var ct = configPanel.transform;
        var panel = Add<ConfigPanel>(configPanel, new { rectTransform = (RectTransform)ct, eventSystem = events });
        Text("ConfigTitleText", ct, 0, 310, "OPTIONS");
        var sliders = new List<GameObject>();
        // The rows are 60 apart at y 240, 180 and 120. Labels sit at x −250, and each 400-wide
        // slider at x 100 spans −100 to 300.
        foreach (var (name, label, y, config) in new[]
        {
            ("BGMSlider", "BGM", 240f, GameOptionConfig.Config.BGM),
            ("SESlider", "SE", 180f, GameOptionConfig.Config.SFX),
            ("MasterSlider", "MASTER", 120f, GameOptionConfig.Config.Master),
        })
        {
            Text(name + "Label", ct, -250, y, label, 200, 40);
            var slider = Add<Slider>(NewUI(name, ct, 100, y, 400, 30));
            // Each slider gets its own GameOptionConfig with the shared mixer and its channel.
            Add<GameOptionConfig>(slider.gameObject, new { mixer, slider, config });
            // sliders[0], the BGM slider, becomes the first focus candidate below.
            sliders.Add(slider.gameObject);
        }
        var close = MenuButton("ConfigCloseButton", ct, 0, -300, "CLOSE");
        // Close and Options call the same SetConfig with false and true.
        close.onClick.AddListener(() => panel.SetConfig(false));
        option.onClick.AddListener(() => panel.SetConfig(true));

        // lights, post effects, battle-only objects
        var mainLight = Add<Light2D>(New("TitleLight"));
        // The battle light starts at intensity 0. TitleLightSetter receives both lights under its
        // own field names.
        var battleLight = Add<Light2D>(New("BattleLight"), new { intensity = 0f });
        Add<TitleLightSetter>(New("TitleLightSetter"), new { mainLight, battlLight = battleLight, duration = 1f, titleInsanity = 1f, battleInsanity = 1f });
        Add<OpenVignette>(New("OpenVignette"), new { volume, postExpose = 0.5f, forcusDistance = 5f });
        var field = New("BattleField");
        // The field's sprite is a blank 4×4 texture built the same way as the skill icon.
        Add<SpriteRenderer>(field, new { sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f)) });
        Add<BattleObject>(field);

        // menu input: mouse/pad arbitration, UI sounds, pad focus (InputRebinding is found at Awake)
        var ui = New("TitleUI");
        // playerInput is null when no GameAction exists in the scene.
        Add<UISelectionManager>(ui, new { playerInput = gameAction != null ? gameAction.playerInput : null, eventSystem = events, inputModule = module });
        Add<UISEManager>(ui);
        // Candidates in order: the BGM slider, Start and the first difficulty button. The Skills
        // part appends its first card's Select button when it finds this manager.
        Add<GamepadFocusManager>(New("GamepadFocusManager"), new
        {
            firstSelectedCandidates = new[] { sliders[0], start.gameObject, difButtons[0].gameObject },
        });
    }
}
