// Scene part "KeyConfig" (issue 5): key rebinding and the binding displays, with their UI in the options panel ("ConfigPanel").
// InputRebinding and the displays sit on an always-active object: ConfigPanel hides itself in its first Start, and
// InputRebinding must start with the game (saved bindings, control scheme); the texts and buttons live in the panel.
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

public static partial class Scene
{
    /// <summary>
    /// The rebinding block goes into the options panel when one exists; otherwise it goes on its
    /// own "KeyConfigCanvas". After building, the rebinding and the display are handed to
    /// ConfigPanel and GamepadFocusManager when those exist.
    /// </summary>
    static partial void KeyConfig()
    {
        // Labels take no raycasts, so a click on text lying over the rebind button still reaches
        // the button.
        TextMeshProUGUI Text(string name, Transform parent, float x, float y, string text = "", float w = 400, float h = 40) =>
            Add<TextMeshProUGUI>(NewUI(name, parent, x, y, w, h), new { text, raycastTarget = false });
        Image Mark(string name, Transform parent, float x, float y) => Add<Image>(NewUI(name, parent, x, y, 30, 30), new { raycastTarget = false });

        // GameAction's PlayerInput is preferred, and any PlayerInput is the fallback. With
        // neither, input is null and both displays get null actions.
        var gameAction = Object.FindObjectOfType<GameAction>();
        var input = gameAction != null ? gameAction.playerInput : Object.FindObjectOfType<PlayerInput>();
        var panelObject = GameObject.Find("ConfigPanel");
        var panel = panelObject != null ? panelObject.transform : Canvas("KeyConfigCanvas");

        // the key config block of the options panel
        var group = NewUI("KeyConfigGroup", panel, 0, -120, 760, 320).transform;
        Text("KeyConfigTitleText", group, 0, 140, "KEY CONFIG");
        // The instruction text starts empty; KeyBindingDisplay2 receives it as instructionText.
        var instruction = Text("KeyInstructionText", group, 0, 100, "", 700);
        Text("MoveKeyLabel", group, -280, 50, "移動", 120);
        Text("FireKeyLabel", group, -280, 0, "攻撃", 120);
        Text("ParryKeyLabel", group, -280, -50, "パリイ", 120);
        var moveText = Text("MoveKeyText", group, 40, 50, "", 480);
        var fireText = Text("FireKeyText", group, 40, 0, "", 480);
        var parryText = Text("ParryKeyText", group, 40, -50, "", 480);
        var moveMark = Mark("MoveRebindMark", group, -350, 50);
        var fireMark = Mark("FireRebindMark", group, -350, 0);
        var parryMark = Mark("ParryRebindMark", group, -350, -50);
        var rebind = NewUI("RebindButton", group, 0, -110, 300, 60);
        Add<Image>(rebind);
        var rebindButton = Add<Button>(rebind);
        Text("RebindButtonLabel", rebind.transform, 0, 0, "キー設定", 300, 60);

        // the older display: a key guide beside it
        var guide = NewUI("KeyGuide", group, 260, -110, 220, 120).transform;
        var guideMove = Text("KeyGuideMoveText", guide, 0, 40, "", 220, 30);
        var guideFire = Text("KeyGuideFireText", guide, 0, 0, "", 220, 30);
        var guideParry = Text("KeyGuideParryText", guide, 0, -40, "", 220, 30);

        // the records panel's "close with <Parry>" hint
        var scorePanel = GameObject.Find("GameScorePanel");
        // The "close with Parry" hint goes under GameScorePanel when that object is found and
        // active. Otherwise it falls back into the key config group.
        var scoreParryText = Text("ScoreParryText", scorePanel != null ? scorePanel.transform : group, 0, -250, "", 500);

        var keyConfig = New("KeyConfig");
        // KeyBindingDisplay2 starts on the keyboard-and-mouse scheme and writes the main move,
        // fire and parry texts.
        var display = Add<KeyBindingDisplay2>(keyConfig, new
        {
            inputActions = input != null ? input.actions : null, playerInput = input, moveText, fireText, parryText,
            scoreParryText, instructionText = instruction, selectedControlScheme = KeyBindingDisplay2.ControlScheme.KeyboardAndMouse,
        });
        // InputRebinding gets the same three texts as KeyBindingDisplay2, plus the marks beside
        // them, the UI input module and the EventSystem.
        var rebinding = Add<InputRebinding>(keyConfig, new
        {
            _uiInputModule = Object.FindObjectOfType<InputSystemUIInputModule>(), _playerInput = input,
            _startRebindButton = rebindButton, _keyBindingDisplay = display, _moveText = moveText, _fireText = fireText,
            _parryText = parryText, _moveImage = moveMark, _fireImage = fireMark, _parryImage = parryMark,
            _eventSystem = Object.FindObjectOfType<EventSystem>(),
        });
        // The display and the rebinding refer to each other. The rebinding can only be given the
        // display after both exist, so this back reference is set afterwards by field name.
        Set(display, "inputRebinding", rebinding);
        // The older display writes the same actions into the key guide texts.
        Add<KeyBindingDisplay>(keyConfig, new
        {
            inputActions = input != null ? input.actions : null, playerInput = input,
            moveText = guideMove, fireText = guideFire, parryText = guideParry,
        });

        // ConfigPanel is looked up only on the panel object found by name, so the fallback canvas
        // gets no ConfigPanel wiring.
        var configPanel = panelObject != null ? panelObject.GetComponent<ConfigPanel>() : null;
        if (configPanel != null) Set(configPanel, new { inputRebinding = rebinding, bindingDisplay2 = display });
        var focus = Object.FindObjectOfType<GamepadFocusManager>();
        if (focus != null) Set(focus, "inputRebinding", rebinding);
    }
}
