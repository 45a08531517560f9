/*
 * Shows the current key or button bindings for the Move, Fire and Parry actions in three text
 * labels and keeps them in step with the active control scheme. Once enabled, a coroutine waits
 * for an enabled input device, switches the PlayerInput to the selected scheme and redraws the
 * labels. Each later controls-changed event from PlayerInput repeats that switch and redraw.
 * Binding paths are turned into labels through a fixed lookup table first, falling back to the
 * Input System's readable names. StartRebinding lets one action be rebound interactively, after
 * which the labels are refreshed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

public class KeyBindingDisplay : MonoBehaviour
{
    [Header("Input Actions")]
    public InputActionAsset inputActions;

    [Header("UI")]
    public TextMeshProUGUI moveText;
    [Header("UI")]
    public TextMeshProUGUI fireText;
    [Header("UI")]
    public TextMeshProUGUI parryText;

    [Header("Control Scheme")]
    public string controlScheme = "Keyboard&Mouse";

    [SerializeField]
    private PlayerInput playerInput;
    [SerializeField]
    private ControlScheme selectedControlScheme = ControlScheme.KeyboardAndMouse;
    private enum ControlScheme
    {
        KeyboardAndMouse,
        GamePad
    }

    /// <summary>
    /// Exact binding paths mapped to fixed labels; several paths share a label, so WASD and the
    /// arrow keys both show as arrows.
    /// </summary>
    private readonly Dictionary<string, string> keyMappings = new Dictionary<string, string>
    {
        { "<Keyboard>/w", "↑" },
        { "<Keyboard>/s", "↓" },
        { "<Keyboard>/a", "←" },
        { "<Keyboard>/d", "→" },
        { "<Keyboard>/q", "Q" },
        { "<Keyboard>/e", "E" },
        { "<Keyboard>/space", "スペース" },
        { "<Keyboard>/upArrow", "↑" },
        { "<Keyboard>/downArrow", "↓" },
        { "<Keyboard>/leftArrow", "←" },
        { "<Keyboard>/rightArrow", "→" },
        { "<Mouse>/leftButton", "左クリック" },
        { "<Mouse>/rightButton", "右クリック" },
        { "<Gamepad>/buttonSouth", "Aボタン" },
        { "<Gamepad>/rightShoulder", "Rボタン" },
        { "<Gamepad>/dpad/up", "上" },
        { "<Gamepad>/dpad/down", "下" },
        { "<Gamepad>/dpad/left", "左" },
        { "<Gamepad>/dpad/right", "右" },
        { "<Gamepad>/leftStick", "左スティック" }
    };

    /// <summary>
    /// Set once the start coroutine has been launched, so later re-enables subscribe again but do
    /// not start a second one.
    /// </summary>
    private bool isInitialized = false; // 初期化フラグ

    private void OnEnable()
    {
        if (playerInput != null && inputActions != null)
        {
            // Subscribed on every enable and removed in OnDisable, so each enable adds at most one
            // handler.
            playerInput.onControlsChanged += OnControlsChanged;
            if (!isInitialized)
            {
                StartCoroutine(ApplyControlSchemeOnStart());
                isInitialized = true;
            }
        }
        else
        {
            Debug.LogError("PlayerInput または InputActions が null です！");
        }
    }

    private void OnDisable()
    {
        if (playerInput != null)
        {
            playerInput.onControlsChanged -= OnControlsChanged;
        }
    }

    private void OnControlsChanged(PlayerInput input)
    {
        // Any scheme name other than exactly "GamePad" is treated as keyboard and mouse.
        selectedControlScheme = input.currentControlScheme == "GamePad" ? ControlScheme.GamePad : ControlScheme.KeyboardAndMouse;
        ApplyControlScheme();
        UpdateBindingsDisplay();
    }

    private void OnValidate()
    {
        // エディタ内の変更時は初期化しない（PlayerInput の準備待ち）
        if (Application.isPlaying && playerInput != null && inputActions != null)
        {
            // Only reapplies once the player's input user exists and some device is enabled,
            // matching the wait used at start.
            if (playerInput.user.valid && InputSystem.devices.Any(d => d.enabled))
            {
                ApplyControlScheme();
                UpdateBindingsDisplay();
            }
        }
    }

    private IEnumerator ApplyControlSchemeOnStart()
    {
        // PlayerInput とデバイスが完全に準備されるまで待機
        yield return new WaitUntil(() => InputSystem.devices.Any(d => d.enabled));
        ApplyControlScheme();
        UpdateBindingsDisplay();
    }

    /// <summary>
    /// Picks devices for the selected scheme, switches PlayerInput to them and refreshes the
    /// labels. If GamePad is selected but no enabled gamepad exists, the selection itself is reset
    /// to keyboard and mouse, so the labels then show keyboard bindings.
    /// </summary>
    private void ApplyControlScheme()
    {
        string schemeName = selectedControlScheme == ControlScheme.GamePad ? "GamePad" : "Keyboard&Mouse";
        List<InputDevice> devices = new List<InputDevice>();

        // デバイスの状態をログ
        Debug.Log($"デバイス状態: Keyboard={Keyboard.current?.enabled ?? false}, Mouse={Mouse.current?.enabled ?? false}, Gamepad={Gamepad.current?.enabled ?? false}");

        if (selectedControlScheme == ControlScheme.GamePad)
        {
            if (Gamepad.current != null && Gamepad.current.enabled)
            {
                devices.Add(Gamepad.current);
            }
            else
            {
                Debug.LogWarning("ゲームパッドが見つかりません。Keyboard&Mouse にフォールバックします。");
                schemeName = "Keyboard&Mouse";
                selectedControlScheme = ControlScheme.KeyboardAndMouse;
                if (Keyboard.current != null && Keyboard.current.enabled) devices.Add(Keyboard.current);
                if (Mouse.current != null && Mouse.current.enabled) devices.Add(Mouse.current);
            }
        }
        else
        {
            if (Keyboard.current != null && Keyboard.current.enabled) devices.Add(Keyboard.current);
            if (Mouse.current != null && Mouse.current.enabled) devices.Add(Mouse.current);
        }

        // With no enabled device the switch is skipped entirely, but the labels are still redrawn
        // below.
        if (devices.Count == 0)
        {
            Debug.LogWarning($"スキーム {schemeName} に有効なデバイスがありません。UI のみ更新します。");
        }
        else
        {
            try
            {
                // A failed switch is only logged, so the labels still refresh.
                playerInput.SwitchCurrentControlScheme(schemeName, devices.ToArray());
            }
            catch (System.Exception e)
            {
                Debug.LogError($"制御スキームの切り替えに失敗: {e.Message}");
                // エラー時でも UI を更新（補助ロジック）
            }
        }

        // PlayerInput の状態に依存せず UI を常に更新
        UpdateBindingsDisplay();
    }

    public void UpdateBindingsDisplay()
    {
        if (inputActions == null || playerInput == null)
        {
            Debug.LogError("InputActions または PlayerInput が null です！");
            return;
        }

        // The action map must be named "Action"; its absence stops the whole update.
        InputActionMap actionMap = inputActions.FindActionMap("Action", false);
        if (actionMap == null)
        {
            Debug.LogError("アクションマップ 'Action' が見つかりません！");
            return;
        }

        // Each label reads only the bindings whose groups contain this scheme name or have no
        // groups.
        string currentScheme = selectedControlScheme == ControlScheme.GamePad ? "GamePad" : "Keyboard&Mouse";
        UpdateActionBindingDisplay(actionMap.FindAction("Move", false), moveText, "Move", currentScheme);
        UpdateActionBindingDisplay(actionMap.FindAction("Fire", false), fireText, "Fire", currentScheme);
        UpdateActionBindingDisplay(actionMap.FindAction("Parry", false), parryText, "Parry", currentScheme);
    }

    private void UpdateActionBindingDisplay(InputAction action, TextMeshProUGUI text, string actionName, string scheme)
    {
        if (action == null || text == null)
        {
            Debug.LogError($"{actionName} のアクションまたはテキストが null です！");
            return;
        }

        // Clearing before the assignment means an exception in the lookup leaves an empty label
        // rather than an outdated one.
        text.text = ""; // テキストをクリア

        text.text = $"{actionName}: {GetBindingDisplayString(action, scheme)}";
    }

    private string GetBindingDisplayString(InputAction action, string scheme)
    {
        Debug.Log($"Processing action: {action.name}, scheme: {scheme}, bindings count: {action.bindings.Count}");

        // The first matching composite wins, and its part bindings are read instead of any plain
        // binding.
        int compositeIndex = action.bindings.IndexOf(b =>
            b.isComposite &&
            (string.IsNullOrEmpty(b.groups) || b.groups.Contains(scheme)) &&
            b.effectivePath != "OneModifier"); // OneModifier を除外

        if (compositeIndex >= 0)
        {
            Debug.Log($"Found composite binding at index: {compositeIndex}");
            HashSet<string> partStrings = new HashSet<string>();
            // Part bindings directly follow their composite, so the scan stops at the end of the
            // list or at the next composite.
            for (int i = compositeIndex + 1; i < action.bindings.Count && !action.bindings[i].isComposite; i++)
            {
                var binding = action.bindings[i];
                if (string.IsNullOrEmpty(binding.groups) || binding.groups.Contains(scheme))
                {
                    // Collecting into a set drops repeated labels: w and upArrow both map to "↑",
                    // so a Move composite with WASD and arrow parts gives four labels rather than
                    // eight.
                    string displayString = GetDisplayString(binding.effectivePath);
                    if (partStrings.Add(displayString))
                        Debug.Log($"Added part: {binding.effectivePath} -> {displayString}");
                }
            }
            // "未設定" is shown when no part matches the scheme.
            return partStrings.Any() ? string.Join(" / ", partStrings) : "未設定";
        }

        // コンポジットでない場合、OneModifier を除外
        var singleBinding = action.bindings
            .FirstOrDefault(b => !b.isComposite &&
                                 (string.IsNullOrEmpty(b.groups) || b.groups.Contains(scheme)) &&
                                 b.effectivePath != "OneModifier");
        // When nothing matches, FirstOrDefault yields a default binding whose effectivePath is
        // null, which produces "未設定".
        Debug.Log($"Single binding: {singleBinding.effectivePath ?? "None"}");
        return singleBinding.effectivePath != null ? GetDisplayString(singleBinding.effectivePath) : "未設定";
    }

    private string GetDisplayString(string bindingPath)
    {
        if (keyMappings.TryGetValue(bindingPath, out string mappedString))
            return mappedString;

        // Unmapped paths get the Input System's readable name without the device prefix.
        string displayString = InputControlPath.ToHumanReadableString(bindingPath, InputControlPath.HumanReadableStringOptions.OmitDevice);
        // A one-character name such as "f" is upper-cased to "F".
        if (displayString.Length == 1)
            displayString = displayString.ToUpper();
        if (displayString.StartsWith("Keyboard/"))
            displayString = displayString.Replace("Keyboard/", "");

        return displayString;
    }

    /// <summary>
    /// Looks the action up in the "Action" map by name and rebinds it from the next control the
    /// player presses.
    /// </summary>
    public void StartRebinding(string actionName, TextMeshProUGUI displayText)
    {
        InputActionMap actionMap = inputActions.FindActionMap("Action", false);
        InputAction action = actionMap?.FindAction(actionName, false);

        if (action == null)
        {
            Debug.LogError($"アクション {actionName} が見つかりません！");
            return;
        }

        // The action is disabled while the rebinding runs and re-enabled in both the complete and
        // cancel callbacks.
        action.Disable();
        action.PerformInteractiveRebinding()
            .WithControlsExcluding("<Keyboard>/escape")
            .OnMatchWaitForAnother(0.1f)
            .OnComplete(operation =>
            {
                action.Enable();
                // Only a completed rebind refreshes the labels; a cancelled one leaves them
                // unchanged.
                UpdateBindingsDisplay();
                // Disposing releases the operation once the action has been re-enabled.
                operation.Dispose();
            })
            .OnCancel(operation =>
            {
                action.Enable();
                operation.Dispose();
            })
            .Start();
    }
}
