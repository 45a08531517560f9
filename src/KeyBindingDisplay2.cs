/*
 * Shows the input bindings of the "Action" map in four TextMeshPro labels and keeps them in step
 * with the active control scheme. OnEnable sets up two UniRx value watchers and
 * PlayerInput.onControlsChanged. It then starts a coroutine that waits for an enabled device and
 * picks the first scheme. SwitchControlScheme pairs PlayerInput with the devices for a scheme
 * while the asset is disabled, then relabels a frame later. UpdateBindingsDisplay turns each
 * action's first matching binding into a readable name through the keyboard and per-gamepad
 * tables, and also hands the Parry name to PlayerManager. Each refresh path does nothing while
 * inputRebinding reports a rebind in progress.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using TMPro;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using System.Collections;

public class KeyBindingDisplay2 : MonoBehaviour
{
    // ゲームパッドの種類を列挙型で管理
    public enum GamepadType
    {
        Xbox,       // Xboxコントローラー
        PlayStation, // PlayStationコントローラー
        Switch,     // Nintendo Switch Proコントローラー
        /// <summary>
        /// Unknown is also what DetectGamepadType returns when no gamepad is connected, and it
        /// selects the generic numbered-button table below.
        /// </summary>
        Unknown     // 不明
    }

    // 使用するInputActionAssetをインスペクターで設定
    public InputActionAsset inputActions;

    // 使用するPlayerInputをインスペクターで設定
    public PlayerInput playerInput;

    // 再バインド処理中かどうかの確認に使う
    [SerializeField]
    private InputRebinding inputRebinding;

    // 各アクションのバインド表示用テキスト
    [SerializeField] public TextMeshProUGUI moveText; // 移動
    [SerializeField] public TextMeshProUGUI fireText; // 弾発射
    [SerializeField] public TextMeshProUGUI parryText; // パリィ
    /// <summary>
    /// This label has no action of its own: UpdateBindingsDisplay reads the Parry action for it and
    /// appends a closing hint.
    /// </summary>
    [SerializeField] public TextMeshProUGUI scoreParryText; // パリィ

    // アクションごとのテキストを格納する辞書
    private readonly Dictionary<string, TextMeshProUGUI> actionToTextMap = new Dictionary<string, TextMeshProUGUI>();

    // 説明文テキスト
    public TextMeshProUGUI instructionText;

    /// <summary>
    /// The text references are copied into the map here, so later assignments to the four fields do
    /// not reach the labels. Keys must equal action names in the "Action" map, except ScoreParry.
    /// Clear comes first because Dictionary.Add throws on a key that is already present.
    /// </summary>
    void Awake()
    {
        //ActionMapのNameと、紐づける
        actionToTextMap.Clear();
        actionToTextMap.Add("Move", moveText);
        actionToTextMap.Add("Fire", fireText);
        actionToTextMap.Add("Parry", parryText);
        actionToTextMap.Add("ScoreParry", scoreParryText);
    }

    // 選択された操作スキーム
    [SerializeField]
    private ControlScheme selectedControlScheme = ControlScheme.KeyboardAndMouse;

    // 操作スキームの列挙型
    public enum ControlScheme
    {
        KeyboardAndMouse, // キーボードとマウス
        GamePad          // ゲームパッド
    }

    // 特殊キーの日本語表示名辞書
    private static readonly Dictionary<string, string> specialKeyDisplayNames = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase)
    {
        { "leftctrl", "左Ctrl" },
        { "rightctrl", "右Ctrl" },
        { "leftshift", "左Shift" },
        { "rightshift", "右Shift" },
        { "space", "スペース" },
        { "enter", "Enter" },
        { "leftalt", "左Alt" },
        { "rightalt", "右Alt" },
        { "escape", "Esc" },
        { "tab", "Tab" },
        { "leftbutton", "左クリック" }, // マウス左ボタン
        { "rightbutton", "右クリック" } // マウス右ボタン
    };

    // ゲームパッドごとのボタン表示名の辞書
    private static readonly Dictionary<GamepadType, Dictionary<string, string>> gamepadMappings = new Dictionary<GamepadType, Dictionary<string, string>>
    {
        // Xboxコントローラー
        {
            GamepadType.Xbox,
            new Dictionary<string, string>
            {
                { "<Gamepad>/leftStick", "左スティック" },
                { "<Gamepad>/dpad", "十字キー" },
                { "<Gamepad>/buttonSouth", "A" },
                { "<Gamepad>/buttonEast", "B" }, // CancelがBに相当
                { "<Gamepad>/buttonWest", "X" },
                { "<Gamepad>/buttonNorth", "Y" },
                { "<Gamepad>/rightShoulder", "RB" },
                { "<Gamepad>/leftShoulder", "LB" },
                // D-Padの各方向を明示的にマッピング
                { "<Gamepad>/dpad/up", "D-Pad 上" },
                { "<Gamepad>/dpad/down", "D-Pad 下" },
                { "<Gamepad>/dpad/left", "D-Pad 左" },
                { "<Gamepad>/dpad/right", "D-Pad 右" }
            }
        },
        // PlayStationコントローラー
        {
            GamepadType.PlayStation,
            new Dictionary<string, string>
            {
                { "<Gamepad>/leftStick", "左スティック" },
                { "<Gamepad>/dpad", "十字キー" },
                { "<Gamepad>/buttonSouth", "×" },
                { "<Gamepad>/buttonEast", "○" },
                { "<Gamepad>/buttonWest", "□" },
                { "<Gamepad>/buttonNorth", "△" },
                { "<Gamepad>/rightShoulder", "R1" },
                { "<Gamepad>/leftShoulder", "L1" },
                // D-Padの各方向を明示的にマッピング
                { "<Gamepad>/dpad/up", "D-Pad 上" },
                { "<Gamepad>/dpad/down", "D-Pad 下" },
                { "<Gamepad>/dpad/left", "D-Pad 左" },
                { "<Gamepad>/dpad/right", "D-Pad 右" }
            }
        },
        // Nintendo Switch Proコントローラー
        {
            GamepadType.Switch,
            new Dictionary<string, string>
            {
                { "<Gamepad>/leftStick", "左スティック" },
                { "<Gamepad>/dpad", "十字キー" },
                { "<Gamepad>/buttonSouth", "B" }, // 物理位置に基づく
                { "<Gamepad>/buttonEast", "A" },
                { "<Gamepad>/buttonWest", "Y" },
                { "<Gamepad>/buttonNorth", "X" },
                { "<Gamepad>/rightShoulder", "R" },
                { "<Gamepad>/leftShoulder", "L" },
                // D-Padの各方向を明示的にマッピング
                { "<Gamepad>/dpad/up", "D-Pad 上" },
                { "<Gamepad>/dpad/down", "D-Pad 下" },
                { "<Gamepad>/dpad/left", "D-Pad 左" },
                { "<Gamepad>/dpad/right", "D-Pad 右" }
            }
        },
        // 不明/該当なし
        {
            GamepadType.Unknown,
            new Dictionary<string, string>
            {
                { "<Gamepad>/leftStick", "左スティック" },
                { "<Gamepad>/dpad", "十字キー" },
                { "<Gamepad>/buttonSouth", "ボタン1" },
                { "<Gamepad>/buttonEast", "ボタン2" },
                { "<Gamepad>/buttonWest", "ボタン3" },
                { "<Gamepad>/buttonNorth", "ボタン4" },
                { "<Gamepad>/rightShoulder", "右ショルダー" },
                { "<Gamepad>/leftShoulder", "左ショルダー" },
                // D-Padの各方向を明示的にマッピング
                { "<Gamepad>/dpad/up", "D-Pad 上" },
                { "<Gamepad>/dpad/down", "D-Pad 下" },
                { "<Gamepad>/dpad/left", "D-Pad 左" },
                { "<Gamepad>/dpad/right", "D-Pad 右" }
            }
        }
    };

    // 初期化
    private CompositeDisposable disposables = new CompositeDisposable();

    private void OnEnable()
    {
        if (playerInput == null || inputActions == null || inputRebinding == null)
        {
            Debug.LogError("playerInput, inputActions, または inputRebinding がインスペクターで設定されていません。");
            return;
        }

        if (instructionText == null || moveText == null || fireText == null || parryText == null)
        {
            Debug.LogError("TextMeshProUGUI フィールドがインスペクターで設定されていません。");
            return;
        }

        // Clearing first stops a second OnEnable from stacking duplicate watchers.
        // CompositeDisposable.Clear disposes the old subscriptions but leaves the container
        // usable, unlike Dispose in OnDestroy.
        disposables.Clear(); // 既存の購読をクリア

        // UniRxを使用して操作スキームの変更を監視（gameObjectがアクティブなとき）
        this.ObserveEveryValueChanged(x => x.selectedControlScheme)
            .Where(_ => gameObject.activeSelf) // gameObjectがアクティブなときのみ
            .Subscribe(scheme =>
            {
                // A change made during a rebind is dropped. ObserveEveryValueChanged fires again
                // only when the value changes once more, so the skipped scheme is not applied
                // later.
                if (inputRebinding.IsRebinding) return;
                SwitchControlScheme(scheme);
            })
            .AddTo(disposables);

        // UniRxを使用してcurrentControlSchemeの変更を監視（手動変更を含む）
        playerInput.ObserveEveryValueChanged(x => x.currentControlScheme)
            .DistinctUntilChanged()
            .Subscribe(scheme =>
            {
                if (inputRebinding.IsRebinding) return;
                // Any name other than exactly "GamePad", including null, maps to keyboard and
                // mouse. This path only relabels and does not re-pair devices. Because
                // RefreshDisplay writes selectedControlScheme, the watcher above may then call
                // SwitchControlScheme on a later frame.
                ControlScheme newScheme = scheme == "GamePad" ? ControlScheme.GamePad : ControlScheme.KeyboardAndMouse;
                RefreshDisplay(newScheme);
            })
            .AddTo(disposables);

        // コントロールスキーム変更イベントを登録（互換性のために残す）
        playerInput.onControlsChanged += OnControlsChanged;

        // 初回起動時の初期化を遅延（入力デバイスの安定化を待つ）
        StartCoroutine(InitializeOnStart());
    }

    /// <summary>
    /// Removes the event handler and the watchers but keeps the container reusable, so a later
    /// OnEnable can subscribe again.
    /// </summary>
    private void OnDisable()
    {
        if (playerInput != null)
        {
            playerInput.onControlsChanged -= OnControlsChanged;
        }
        disposables.Clear();
    }

    /// <summary>
    /// Disabling here turns off every action in the shared asset for all its users. After Dispose,
    /// the CompositeDisposable disposes any subscription added to it at once.
    /// </summary>
    void OnDestroy()
    {
        if (playerInput != null)
        {
            playerInput.onControlsChanged -= OnControlsChanged;
        }

        // InputActionの無効化
        if (inputActions != null)
        {
            inputActions.Disable();
        }

        // UniRxのDisposable解放
        disposables.Dispose();
    }

    /// <summary>
    /// Uses the same name mapping as the currentControlScheme watcher, so one scheme change can
    /// relabel twice through both paths.
    /// </summary>
    private void OnControlsChanged(PlayerInput input)
    {
        if (inputRebinding.IsRebinding) return;
        RefreshDisplay(input.currentControlScheme == "GamePad" ? ControlScheme.GamePad : ControlScheme.KeyboardAndMouse);
    }

    //******************************************************
    //こんとろーらが使われれば、勝手にテキスト文を変更するよ！
    private void OnValidate()
    {
        // Unity calls this after inspector edits. It applies the inspector's scheme only in play
        // mode, and only when the PlayerInput user is paired, at least one device is enabled and
        // the "Action" map has actions.
        if (Application.isPlaying &&
            playerInput != null &&
            inputActions != null &&
            playerInput.user.valid && // デバイスが割り当て済み
            InputSystem.devices.Any(d => d.enabled))
        {
            var actionMap = inputActions.FindActionMap("Action");
            if (actionMap != null && actionMap.actions.Any(a => a != null))
            {
                SwitchControlScheme(selectedControlScheme);
            }
            else
            {
                Debug.LogWarning("アクションマップ 'Action' またはアクションが正しく設定されていません！");
            }
        }
    }


    //シーン開始時の一回だけ実行し、最後に使われた方のこんとろーらの説明をする
    private IEnumerator InitializeOnStart()
    {
        // 入力デバイスが有効になるまで待機
        yield return new WaitUntil(() => InputSystem.devices.Any(d => d.enabled));

        // 最後に使用したデバイスに基づいて初期スキームを決定
        ControlScheme initialScheme = (Gamepad.current != null && Gamepad.current.enabled) ? ControlScheme.GamePad : ControlScheme.KeyboardAndMouse;
        // Only Gamepad.current's presence and enabled flag decide the scheme, so a connected but
        // idle controller still yields GamePad.
        selectedControlScheme = initialScheme;

        // 初回のスキーム切り替えを実行
        SwitchControlScheme(initialScheme);
    }

    private void SwitchControlScheme(ControlScheme scheme)
    {
        // activeSelf is the object's own flag, not activeInHierarchy, so an object under an
        // inactive parent still passes this check.
        if (!gameObject.activeSelf)
        {
            Debug.LogWarning("ConfigImage GameObjectが非アクティブまたはnullです。スキーム切り替えをスキップします。");
            return;
        }

        selectedControlScheme = scheme;
        var requiredDevices = GetDevicesForScheme(scheme);

        // Falls back to keyboard and mouse when the requested devices are absent. For example,
        // GamePad with Gamepad.current null gives an empty list. If neither a keyboard nor a mouse
        // exists either, nothing is switched or refreshed, but selectedControlScheme is left at
        // KeyboardAndMouse.
        if (!requiredDevices.Any())
        {
            selectedControlScheme = ControlScheme.KeyboardAndMouse;
            requiredDevices = GetDevicesForScheme(ControlScheme.KeyboardAndMouse);
            if (!requiredDevices.Any())
            {
                return;
            }
        }

        // InputActionの無効化
        inputActions.Disable(); // アクションを無効化

        //ここで、実際に切り替え
        string schemeName = selectedControlScheme == ControlScheme.GamePad ? "GamePad" : "Keyboard&Mouse";
        // These names must match the control scheme names in the asset exactly. The Enable that
        // follows turns on every action in the asset, including any that were disabled before this
        // call.
        playerInput.SwitchCurrentControlScheme(schemeName, requiredDevices.ToArray());

        // InputActionの再有効化
        inputActions.Enable(); // アクションを再有効化

        // 切り替え後に明示的に表示を更新
        StartCoroutine(RefreshAfterSwitch());
    }

    private IEnumerator RefreshAfterSwitch()
    {
        // 1フレーム待機して入力システムの更新を確実にする
        yield return null;
        // Reads selectedControlScheme when the coroutine resumes, not when it was started, so a
        // change during the waiting frame decides the labels.
        RefreshDisplay(selectedControlScheme);
    }

    //なんらか代わった時、その情報を更新する
    public void RefreshDisplay(ControlScheme scheme)
    {
        // Only records the scheme and relabels; PlayerInput's scheme and device pairing are left
        // as they are.
        selectedControlScheme = scheme;
        UpdateBindingsDisplay();
    }

    /// <summary>
    /// Returns the current device of each kind: at most one gamepad, or a keyboard plus a mouse. An
    /// empty list means none of the needed devices exists.
    /// </summary>
    List<InputDevice> GetDevicesForScheme(ControlScheme scheme)
    {
        var devices = new List<InputDevice>();

        if (scheme == ControlScheme.GamePad)
        {
            if (Gamepad.current != null)
            {
                devices.Add(Gamepad.current);
            }
        }
        else if (scheme == ControlScheme.KeyboardAndMouse)
        {
            if (Keyboard.current != null)
            {
                devices.Add(Keyboard.current);
            }
            if (Mouse.current != null)
            {
                devices.Add(Mouse.current);
            }
        }

        return devices;
    }

    //一部テキストを再描画するよ！
    public void UpdateBindingsDisplay()
    {
        if (inputActions == null || playerInput == null)
        {
            Debug.LogWarning("inputActions または playerInput が未割り当てです！");
            return;
        }

        Canvas.ForceUpdateCanvases(); // キャンバスを強制的に更新

        // アクションマップを取得
        var actionMap = inputActions.FindActionMap("Action");
        if (actionMap == null)
        {
            Debug.LogWarning("アクションマップ 'Action' が見つかりません！");
            return;
        }

        // アクションとテキストを更新
        foreach (var entry in actionToTextMap)
        {
            // Both Parry and ScoreParry labels show the Parry binding. The PlayerManager check
            // below tests actionName, not entry.Key, so it runs twice per refresh.
            string actionName = entry.Key == "ScoreParry" ? "Parry" : entry.Key; // ScoreParryをParryにマッピング
            var action = actionMap.FindAction(actionName);
            if (action != null && entry.Value != null)
            {
                // The gamepad type is detected again for each label, from Gamepad.current, even
                // under the keyboard scheme, where GetDisplayString ignores it.
                string displayString = GetBindingDisplayString(
                    action,
                    selectedControlScheme == ControlScheme.GamePad ? "GamePad" : "Keyboard&Mouse",
                    DetectGamepadType()
                );
                if (entry.Key == "ScoreParry")
                {
                    entry.Value.text = displayString + "で画面を閉じる";
                }
                else
                {
                    entry.Value.text = displayString;
                }

                if (actionName == "Parry")
                {
                    // Publishes the Parry binding name to the PlayerManager singleton. This
                    // happens only when both the action and its label exist.
                    KanKikuchi.AudioManager.SingletonMonoBehaviour<PlayerManager>.Instance.parryButtonText = displayString;
                }
            }
            else
            {
                if (action == null)
                {
                    Debug.LogWarning($"アクション '{actionName}' が見つかりません！");
                }
                if (entry.Value == null)
                {
                    Debug.LogWarning($"TextMeshProUGUI for '{entry.Key}' が割り当てられていません！");
                }
            }
        }
    }

    public GamepadType DetectGamepadType()
    {
        // 現在のゲームパッドのデバイス名を取得
        if (Gamepad.current == null) return GamepadType.Unknown;

        // Matching uses lowercase substrings of the current gamepad's name, tested in the order
        // Xbox, PlayStation, Switch.
        string deviceName = Gamepad.current.name.ToLower();

        // デバイス名に基づいて判定
        if (InputSystem.devices.FirstOrDefault(d => d is Gamepad || d is UnityEngine.InputSystem.XInput.XInputController) is UnityEngine.InputSystem.XInput.XInputController ||
            deviceName.Contains("xbox") || deviceName.Contains("xinput"))
        {
            // The first device in InputSystem.devices that is a gamepad or XInput controller can
            // also decide Xbox. For example, an XInput pad listed before a current DualShock still
            // yields Xbox.
            return GamepadType.Xbox;
        }
        else if (deviceName.Contains("dualshock") || deviceName.Contains("playstation"))
        {
            return GamepadType.PlayStation;
        }
        else if (deviceName.Contains("nintendo") || deviceName.Contains("switch"))
        {
            return GamepadType.Switch;
        }

        return GamepadType.Unknown; // 該当しない場合
    }


    //バインド情報を取得
    public string GetBindingDisplayString(InputAction action, string scheme, GamepadType gamepadType)
    {
        if (action == null)
            return "未設定";

        // Gamepad Move is never looked up by binding; it always shows the fixed stick and D-pad
        // text.
        if (scheme == "GamePad" && action.name == "Move")
        {
            return "左スティック / 十字キー";
        }
        if (scheme == "Keyboard&Mouse" && action.name == "Move")
        {
            return GetCustomMoveBindingDisplay(action);
        }

        // 他のアクションの処理
        var binding = action.bindings.FirstOrDefault(b => !b.isComposite && b.groups != null && b.groups.Contains(scheme) && b.effectivePath != "OneModifier");
        // FirstOrDefault returns a default InputBinding when nothing matches, and its
        // effectivePath is null, so this is the no-match test. The group test is a substring
        // Contains on the groups string, and only the first match is shown.
        if (binding.effectivePath != null)
        {
            return GetDisplayString(binding.effectivePath, scheme, gamepadType);
        }

        return "未設定";
    }


    /// <summary>
    /// Reads the first Keyboard&amp;Mouse composite and the bindings stored right after it. It
    /// returns the fixed WASD text when the action has no bindings or no such composite.
    /// </summary>
    private string GetCustomMoveBindingDisplay(InputAction action)
    {
        if (action == null)
            return "未設定";

        // アクションのバインディング配列を全て取得
        var allBindings = action.bindings.ToArray();
        if (allBindings.Length == 0) return "W:↑ / D:→ / S:↓ / A:←";

        // WASD Compositeのインデックスを探す
        var compositeIndex = -1;
        for (int i = 0; i < allBindings.Length; i++)
        {
            if (allBindings[i].isComposite && allBindings[i].groups.Contains("Keyboard&Mouse"))
            {
                compositeIndex = i;
                break;
            }
        }

        if (compositeIndex == -1) return "W:↑ / D:→ / S:↓ / A:←";

        // WASDキーのパスを取得（Composite直後の4つ）
        var upPath = compositeIndex + 1 < allBindings.Length ? allBindings[compositeIndex + 1].effectivePath : "";
        var downPath = compositeIndex + 3 < allBindings.Length ? allBindings[compositeIndex + 3].effectivePath : "";
        var leftPath = compositeIndex + 2 < allBindings.Length ? allBindings[compositeIndex + 2].effectivePath : "";
        var rightPath = compositeIndex + 4 < allBindings.Length ? allBindings[compositeIndex + 4].effectivePath : "";

        // パスが正しく取得できているか確認
        if (string.IsNullOrEmpty(upPath) || string.IsNullOrEmpty(rightPath) || string.IsNullOrEmpty(leftPath) || string.IsNullOrEmpty(downPath))
        {
            return "W:↑ / D:→ / S:↓ / A:←";
        }

        // 各キーの表示キー名を取得
        return $"{GetDisplayString(upPath, "Keyboard&Mouse")}:↑ / " +
            $"{GetDisplayString(downPath, "Keyboard&Mouse")}:↓ / " +
            $"{GetDisplayString(leftPath, "Keyboard&Mouse")}:← / " +
            $"{GetDisplayString(rightPath, "Keyboard&Mouse")}:→";
    }

    //表示形式を変更する！
    public string GetDisplayString(
        string bindingPath,
        string scheme = "Keyboard&Mouse",

        GamepadType gamepadType = GamepadType.Unknown)
    {
        if (string.IsNullOrEmpty(bindingPath))
            return "未設定";

        if (scheme == "Keyboard&Mouse")
        {
            // The path becomes a readable name without its device, then is lowercased with spaces
            // removed before the table lookup. For example, a name such as "Left Button" would
            // become "leftbutton".
            string displayKey = InputControlPath.ToHumanReadableString(bindingPath,
                InputControlPath.HumanReadableStringOptions.OmitDevice).Replace("Keyboard/", "").Replace("Mouse/", "").ToLower().Replace(" ", "");
            if (specialKeyDisplayNames.TryGetValue(displayKey, out var jpDisplayName))
            {
                return jpDisplayName;
            }
            // Single characters are uppercased. Longer names with no table entry are returned
            // lowercased and without spaces.
            if (displayKey.Length == 1)
            {
                return displayKey.ToUpper();
            }
            return displayKey;
        }
        else if (scheme == "GamePad")
        {
            // The key is the raw binding path, so only paths written exactly as in the table
            // match. For example, "<Gamepad>/buttonSouth" gives "A" for Xbox and "B" for Switch.
            if (gamepadMappings[gamepadType].TryGetValue(bindingPath, out var buttonName))
            {
                return buttonName;
            }
            // Other stick or D-pad paths, such as sub-controls not in the table, fall back to the
            // combined text.
            if (bindingPath.Contains("leftStick") || bindingPath.Contains("dpad"))
            {
                return "左スティック / 十字キー";
            }
            return InputControlPath.ToHumanReadableString(bindingPath,
                InputControlPath.HumanReadableStringOptions.OmitDevice).Replace("Gamepad/", "");
        }

        // Any scheme string other than the two known names gives the not-set text.
        return "未設定";
    }

}

public static class StringExtensions
{
    public static string ToUpperIfSingle(this string str)
    {
        // Only a string of exactly one character is uppercased; longer strings are returned
        // unchanged.
        return str.Length == 1 ? str.ToUpper() : str;
    }
}
