/*
 * Lets the player reassign the Move, Fire and Parry actions of a PlayerInput at runtime, for
 * either the keyboard-and-mouse or the gamepad control scheme, and stores the result with ES3.
 * Start checks references, restores saved or default bindings, picks a scheme from the connected
 * devices and wires a button that launches one chained session: four Move directions, then Fire,
 * then Parry on keyboard, or only Fire then Parry on gamepad. Three reactive waiting flags are the
 * shared state. Their combination drives the instruction text and images, and when it falls back
 * to false, UI input is re-enabled and everything is saved. Device changes switch the scheme only
 * while no session is running.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;
using UnityEngine.InputSystem.UI;
using System.Linq;
using UniRx;
using TMPro;

/// <summary>
/// 入力リバインド管理クラス
/// キーボードとゲームパッドの入力を切り替え、キーリバインド機能を提供する
/// </summary>
public class InputRebinding : MonoBehaviour
{
    #region SerializeField
    /// <summary>
    /// Disabled together with the EventSystem while a session runs, so the keys and buttons being
    /// captured do not also drive the UI; both are re-enabled when every waiting flag is false
    /// again.
    /// </summary>
    [SerializeField] private InputSystemUIInputModule _uiInputModule; // UI入力モジュール
    [SerializeField] private PlayerInput _playerInput; // プレイヤー入力
    [SerializeField] private Button _startRebindButton; // リバインド開始ボタン
    /// <summary>
    /// Supplies the instruction label, the refresh of the binding list and the display string for a
    /// binding path plus scheme.
    /// </summary>
    [SerializeField] private KeyBindingDisplay2 _keyBindingDisplay; // KeyBindingDisplay2への参照
    [SerializeField] private TextMeshProUGUI _moveText; // Moveテキスト（キーマッピング表示、UI専用）
    [SerializeField] private TextMeshProUGUI _fireText; // Fireテキスト（キーマッピング表示、UI専用）
    [SerializeField] private TextMeshProUGUI _parryText; // Parryテキスト（キーマッピング表示、UI専用）
    /// <summary>
    /// Each image is shown only while its own action is waiting for input.
    /// </summary>
    [SerializeField] private Image _moveImage; // Move表示用Image
    [SerializeField] private Image _fireImage; // Fire表示用Image
    [SerializeField] private Image _parryImage; // Parry表示用Image
    [SerializeField] private EventSystem _eventSystem; // EventSystem
    #endregion

    #region 定数
    private const string MOVE_ACTION = "Move"; // Moveアクション名
    private const string FIRE_ACTION = "Fire"; // Fireアクション名
    private const string PARRY_ACTION = "Parry"; // Parryアクション名
    /// <summary>
    /// These strings serve both as scheme names for SwitchCurrentControlScheme and as the group
    /// tags on bindings; group checks below are substring tests on the binding's groups string.
    /// </summary>
    private const string KEYBOARD_MOUSE_SCHEME = "Keyboard&Mouse"; // キーボード＆マウススキーム
    private const string GAMEPAD_SCHEME = "GamePad"; // ゲームパッドスキーム
    /// <summary>
    /// Start treats the save as absent only when both keys are missing.
    /// </summary>
    private const string BINDINGS_SAVE_KEY = "InputBindings"; // バインド設定保存キー
    private const string MOVE_BINDINGS_SAVE_KEY = "MoveBindings"; // Moveバインド設定保存キー
    #endregion

    #region プロパティ
    /// <summary>
    /// Checked by OnDeviceChange so that the scheme cannot change in the middle of a session.
    /// </summary>
    public bool IsRebinding => _isWaitingForMove.Value || _isWaitingForFire.Value || _isWaitingForParry.Value; // リバインド中かどうか
    public string CurrentScheme => _preferredScheme; // 現在のスキーム名
    #endregion

    #region 変数
    /// <summary>
    /// During a handoff the next flag is set before the previous one is cleared, so two flags can
    /// be true for a moment, but their combination never drops to false mid-session.
    /// </summary>
    private readonly ReactiveProperty<bool> _isWaitingForMove = new ReactiveProperty<bool>(false); // Move入力待ちフラグ
    private readonly ReactiveProperty<bool> _isWaitingForFire = new ReactiveProperty<bool>(false); // Fire入力待ちフラグ
    private readonly ReactiveProperty<bool> _isWaitingForParry = new ReactiveProperty<bool>(false); // Parry入力待ちフラグ
    private readonly ReactiveProperty<int> _moveDirectionCount = new ReactiveProperty<int>(0); // Moveの設定済み方向数
    /// <summary>
    /// Holds "Up", "Left", "Down" or "Right" during Move steps, the action name during Fire or
    /// Parry, and an empty string between steps; the instruction text shows it only while Move is
    /// waiting.
    /// </summary>
    private readonly ReactiveProperty<string> _currentRebindingDirection = new ReactiveProperty<string>(""); // 現在のリバインド対象方向
    /// <summary>
    /// Display names captured in the current Move session; an empty name means that direction has
    /// no captured name, and UpdateMoveText leaves it out.
    /// </summary>
    private string _upKey = ""; // 上キーの表示名
    private string _rightKey = ""; // 右キーの表示名
    private string _downKey = ""; // 下キーの表示名
    private string _leftKey = ""; // 左キーの表示名
    /// <summary>
    /// Collects the instruction-text subscriptions, the button subscription and every pending
    /// wait-for-release, all disposed together in OnDestroy.
    /// </summary>
    private CompositeDisposable _disposables = new CompositeDisposable(); // UniRx購読管理
    /// <summary>
    /// Each rebinding step copies this value when it starts and uses the copy for device filtering
    /// and group tagging.
    /// </summary>
    private string _preferredScheme = KEYBOARD_MOUSE_SCHEME; // 優先スキーム
    #endregion

    #region 初期化
    /// <summary>
    /// Any missing reference logs an error and returns before any subscription is made, leaving the
    /// component inactive.
    /// </summary>
    private void Start()
    {
        // 参照チェック
        if (_playerInput == null)
        {
            Debug.LogError("PlayerInput がインスペクターで設定されていません。");
            return;
        }
        if (_startRebindButton == null)
        {
            Debug.LogError("StartRebindButton がインスペクターで設定されていません。");
            return;
        }
        if (_keyBindingDisplay == null)
        {
            Debug.LogError("KeyBindingDisplay2 がインスペクターで設定されていません。");
            return;
        }
        if (_keyBindingDisplay.instructionText == null)
        {
            Debug.LogError("KeyBindingDisplay2 の instructionText がインスペクターで設定されていません。");
            return;
        }
        if (_moveText == null)
        {
            Debug.LogError("MoveText がインスペクターで設定されていません。");
            return;
        }
        if (_fireText == null)
        {
            Debug.LogError("FireText がインスペクターで設定されていません。");
            return;
        }
        if (_parryText == null)
        {
            Debug.LogError("ParryText がインスペクターで設定されていません。");
            return;
        }
        if (_moveImage == null)
        {
            Debug.LogError("MoveImage がインスペクターで設定されていません。");
            return;
        }
        if (_fireImage == null)
        {
            Debug.LogError("FireImage がインスペクターで設定されていません。");
            return;
        }
        if (_parryImage == null)
        {
            Debug.LogError("ParryImage がインスペクターで設定されていません。");
            return;
        }
        if (_eventSystem == null)
        {
            Debug.LogError("EventSystem がインスペクターで設定されていません。");
            return;
        }
        if (_uiInputModule == null)
        {
            Debug.LogError("InputSystemUIInputModule がインスペクターで設定されていません。");
            return;
        }

        // After this, PlayerInput no longer switches schemes on its own when another device is
        // used, so the scheme changes only through the explicit SwitchCurrentControlScheme calls
        // in this class.
        _playerInput.neverAutoSwitchControlSchemes = true; // 自動スキーム切り替えを無効
        _playerInput.actions.Enable(); // アクションを有効化

        // 保存データがない場合の初期化
        if (!ES3.KeyExists(BINDINGS_SAVE_KEY) && !ES3.KeyExists(MOVE_BINDINGS_SAVE_KEY))
        {
            // If only one of the two save keys exists, LoadBindings restores just that part, and
            // the other actions keep the bindings defined in the action asset.
            InitializeDefaultMoveBindings(); // Moveのデフォルト設定
            InitializeDefaultBindings(); // FireとParryのデフォルト設定
        }
        else
        {
            LoadBindings(); // 保存済み設定のロード
        }

        DetectAndSetInitialScheme(); // 初期スキーム設定
        InputSystem.onDeviceChange += OnDeviceChange; // デバイス変更監視
        // Removing the handler first keeps it registered at most once.
        _playerInput.onControlsChanged -= OnControlsChanged; // コントロール変更監視の重複防止
        _playerInput.onControlsChanged += OnControlsChanged; // コントロール変更監視

        _keyBindingDisplay.UpdateBindingsDisplay(); // キーマッピング表示更新
        // Under the gamepad scheme this returns early and leaves the Move text as it is.
        UpdateMoveTextFromBindings(); // Moveテキストをキーボード設定に基づき初期化

        // 初期化時に説明文を「設定画面」に
        _keyBindingDisplay.instructionText.text = "設定画面";
        // Hidden until a step sets its waiting flag.
        _moveImage.enabled = false;
        _fireImage.enabled = false;
        _parryImage.enabled = false;

        // 説明文の状態を監視（UniRx版）
        var isRebinding = _isWaitingForMove
            .CombineLatest(_isWaitingForFire, _isWaitingForParry, (move, fire, parry) => move || fire || parry);

        // The combined stream emits at once on subscribe, because each ReactiveProperty yields its
        // current value. SkipWhile drops that first false, and TakeWhile ends the outer stream at
        // the first false after a session begins. For each true value it passes on, SelectMany
        // subscribes to a combination of the three flags and the direction, which writes the
        // instruction text and shows only the image of the waiting action.
        isRebinding.SkipWhile(rebinding => !rebinding)
             .TakeWhile(rebinding => rebinding)
             .SelectMany(_ => _isWaitingForMove
                 .CombineLatest(_isWaitingForFire, _isWaitingForParry, _currentRebindingDirection,
                     (isMove, isFire, isParry, direction) =>
                     {
                         string newText;
                         // When two flags overlap during a handoff, Move takes precedence over
                         // Fire and Fire over Parry, so the text keeps showing the earlier step
                         // until its flag clears.
                         if (isMove)
                             newText = $"移動（{direction}）のキーを入力してください";
                         else if (isFire)
                             newText = "攻撃ボタンのキーを入力してください";
                         else if (isParry)
                             newText = "パリイボタンのキーを入力してください";
                         else
                             newText = "設定画面";

                         // 各テキストの出力状態を更新
                         _moveImage.enabled = isMove;
                         _fireImage.enabled = isFire;
                         _parryImage.enabled = isParry;

                         return newText;
                     }))
             .Subscribe(text => _keyBindingDisplay.instructionText.text = text)
             .AddTo(_disposables);

        // リバインド完了時に説明文を「設定画面」に
        isRebinding.Where(rebinding => !rebinding)
             .Subscribe(_ =>
             {
                 // 各テキストの出力状態を更新
                 _moveImage.enabled = false;
                 _fireImage.enabled = false;
                 _parryImage.enabled = false;
                 // This handler runs whenever the combined flags are false. That includes once
                 // during Start, because subscribing yields the current false, so bindings are
                 // saved right after they are restored or defaulted.
                 _keyBindingDisplay.instructionText.text = "設定画面";
                 if (_eventSystem != null)
                 {
                     _eventSystem.enabled = true; // EventSystemを有効化
                 }
                 if (_uiInputModule != null)
                 {
                     _uiInputModule.enabled = true; // UI入力を有効化
                 }
                 // Fire/Parry and Move are saved under separate ES3 keys, matching the two keys
                 // that Start and LoadBindings check.
                 SaveBindings(); // バインド設定を保存
                 SaveMoveBindings(); // Moveバインド設定を保存
             })
             .AddTo(_disposables);

        // リバインドボタンのクリックイベント（UniRx版）
        _startRebindButton.OnClickAsObservable()
            .Subscribe(_ =>
            {
                // Input capture begins only after UI input is switched off; the completion handler
                // switches it back on.
                if (_eventSystem != null)
                {
                    _eventSystem.enabled = false; // EventSystemを無効化
                }
                if (_uiInputModule != null)
                {
                    _uiInputModule.enabled = false; // UI入力を無効化
                }
                // On gamepad, only Fire and Parry are rebound, and the keyboard Move bindings are
                // left alone.
                if (_preferredScheme == GAMEPAD_SCHEME)
                {
                    // The flag is raised before the rebinding starts, so the instruction text and
                    // the Fire image appear first.
                    _isWaitingForFire.Value = true;
                    StartRebinding(FIRE_ACTION, () =>
                    {
                        // Parry listening starts only once no gamepad button is held, so the
                        // button still down from the Fire capture is not what Parry records.
                        WaitForReleaseThenProceed(() =>
                        {
                            // Parry is raised before Fire is cleared, so the combined flag stays
                            // true through the handoff.
                            _isWaitingForParry.Value = true;
                            _isWaitingForFire.Value = false;
                            StartRebinding(PARRY_ACTION, () =>
                            {
                                WaitForReleaseThenProceed(() =>
                                {
                                    // Clearing the last flag ends the session, which fires the
                                    // completion handler that saves and re-enables UI input.
                                    _isWaitingForParry.Value = false;
                                    UpdateDisplay();
                                });
                            });
                        });
                    });
                }
                else
                {
                    // The keyboard path rebinds the four Move directions, then Fire and Parry, all
                    // inside StartMoveRebinding.
                    _isWaitingForMove.Value = true;
                    StartMoveRebinding(); // 動的細分化の開始
                }
            })
            .AddTo(_disposables);
    }
    #endregion

    #region デバイス管理
    // デバイスの検出と初期スキーム設定
    private void DetectAndSetInitialScheme()
    {
        // With at least one gamepad connected, the gamepad scheme is chosen and paired with the
        // first entry of Gamepad.all; otherwise the keyboard scheme is used with the current
        // keyboard.
        bool gamepadExists = Gamepad.all.Count > 0; // ゲームパッド存在確認
        _preferredScheme = gamepadExists ? GAMEPAD_SCHEME : KEYBOARD_MOUSE_SCHEME; // スキーム決定
        var initialDevice = gamepadExists && Gamepad.all.Count > 0 ? (InputDevice)Gamepad.all[0] : Keyboard.current; // 初期デバイス
        _playerInput.SwitchCurrentControlScheme(_preferredScheme, initialDevice); // スキーム切り替え
        // Until this is set, OnDeviceChange ignores every event.
        _isInitialized = true; // 初期化完了
    }

    private bool _isInitialized = false; // 初期化フラグ

    // デバイス変更処理
    private void OnDeviceChange(InputDevice device, InputDeviceChange change)
    {
        // Ignoring changes during a session keeps the scheme copied at the start of each step
        // consistent with _preferredScheme.
        if (!_isInitialized || IsRebinding) return; // 初期化前またはリバインド中は無視

        switch (change)
        {
            case InputDeviceChange.Added: // デバイス追加
                // Adding a gamepad while the gamepad scheme is already active changes nothing;
                // other added devices never switch the scheme.
                if (device is Gamepad && _preferredScheme != GAMEPAD_SCHEME)
                {
                    _preferredScheme = GAMEPAD_SCHEME;
                    _playerInput.SwitchCurrentControlScheme(GAMEPAD_SCHEME, device);
                    UpdateDisplay();
                }
                break;
            case InputDeviceChange.Removed: // デバイス削除
                if (device is Gamepad)
                {
                    // Removing a gamepad falls back to keyboard only when none remain, so removing
                    // one of two gamepads keeps the gamepad scheme. Change kinds other than Added
                    // and Removed are ignored.
                    if (Gamepad.all.Count == 0 && _preferredScheme == GAMEPAD_SCHEME)
                    {
                        _preferredScheme = KEYBOARD_MOUSE_SCHEME;
                        _playerInput.SwitchCurrentControlScheme(KEYBOARD_MOUSE_SCHEME, Keyboard.current);
                        UpdateDisplay();
                    }
                }
                break;
        }
    }

    // スキーム変更処理
    private void OnControlsChanged(PlayerInput playerInput)
    {
        if (IsRebinding) return; // リバインド中は無視
    }
    #endregion

    #region バインド設定
    // Moveの4方向をデフォルト（W/A/S/D）に設定
    private void InitializeDefaultMoveBindings()
    {
        var moveAction = _playerInput.actions.FindAction(MOVE_ACTION); // 'Move'アクションを取得
        if (moveAction == null)
        {
            Debug.LogError("アクション 'Move' が見つかりません。InputActionAssetを確認してください。");
            return;
        }

        // Adds the WASD composite only when no composite tagged with the keyboard scheme exists,
        // so bindings already present are left untouched.
        if (!moveAction.bindings.Any(b => b.groups.Contains(KEYBOARD_MOUSE_SCHEME) && b.isComposite))
        {
            moveAction.Disable(); // アクションを無効化
            // The composite lands at the old count and its four parts follow it. For example, with
            // 3 existing bindings the composite is index 3 and Up, Left, Down, Right are 4 to 7.
            var baseIndex = moveAction.bindings.Count;
            moveAction.AddCompositeBinding("2DVector") // 4枠の接続イメージを作る
                .With("Up", "<Keyboard>/w")
                .With("Left", "<Keyboard>/a")
                .With("Down", "<Keyboard>/s")
                .With("Right", "<Keyboard>/d");
            for (int i = baseIndex; i < moveAction.bindings.Count; i++)
            {
                // Every new entry, including the composite itself, is tagged, so later group
                // checks find both the composite and its parts.
                moveAction.ChangeBinding(i).WithGroup(KEYBOARD_MOUSE_SCHEME); // スキームを明確に紐付け
            }
            moveAction.Enable(); // アクションを有効化
            SaveMoveBindings(); // Moveバインド設定を保存
        }
    }

    // FireとParryのデフォルトバインドを設定
    private void InitializeDefaultBindings()
    {
        if (_playerInput != null && _playerInput.actions != null)
        {
            var fireAction = _playerInput.actions.FindAction(FIRE_ACTION); // Fireアクション取得
            var parryAction = _playerInput.actions.FindAction(PARRY_ACTION); // Parryアクション取得

            if (fireAction != null)
            {
                fireAction.Disable(); // アクション無効化
                // Erasing from the end keeps the indices of the bindings not yet visited valid.
                for (int k = fireAction.bindings.Count - 1; k >= 0; k--)
                {
                    fireAction.ChangeBinding(k).Erase(); // 既存バインド削除
                }
                // Each action ends with exactly one keyboard-mouse binding and one gamepad
                // binding, the layout that GetSchemeSpecificBindingIndex and SaveBindings search
                // for.
                fireAction.AddBinding("<Mouse>/leftButton").WithGroup(KEYBOARD_MOUSE_SCHEME);
                fireAction.AddBinding("<Gamepad>/buttonSouth").WithGroup(GAMEPAD_SCHEME);
                fireAction.Enable(); // アクション有効化
            }

            if (parryAction != null)
            {
                parryAction.Disable(); // アクション無効化
                for (int k = parryAction.bindings.Count - 1; k >= 0; k--)
                {
                    parryAction.ChangeBinding(k).Erase(); // 既存バインド削除
                }
                parryAction.AddBinding("<Mouse>/rightButton").WithGroup(KEYBOARD_MOUSE_SCHEME);
                parryAction.AddBinding("<Gamepad>/rightShoulder").WithGroup(GAMEPAD_SCHEME);
                parryAction.Enable(); // アクション有効化
            }
            SaveBindings(); // バインド設定を保存
        }
    }

    // Moveのリバインドセッションを開始（続けてFireとParryもリバインド）
    private void StartMoveRebinding()
    {
        // ゲームパッドスキームの場合は、ゲームパッドのFireとParryのみをリバインドする
        if (_preferredScheme == GAMEPAD_SCHEME)
        {
            // Same Fire then Parry chain as the gamepad branch of the button handler.
            _isWaitingForFire.Value = true;
            StartRebinding(FIRE_ACTION, () =>
            {
                WaitForReleaseThenProceed(() =>
                {
                    _isWaitingForParry.Value = true;
                    _isWaitingForFire.Value = false;
                    StartRebinding(PARRY_ACTION, () =>
                    {
                        WaitForReleaseThenProceed(() =>
                        {
                            _isWaitingForParry.Value = false;
                            UpdateDisplay(); // 表示更新
                        });
                    });
                });
            });
            return;
        }

        _moveText.text = ""; // テキストクリア
        _upKey = ""; _rightKey = ""; _downKey = ""; _leftKey = ""; // キー初期化
        // The button handler has already set this flag; assigning the same value again produces no
        // new emission.
        _isWaitingForMove.Value = true;
        _moveDirectionCount.Value = 0;

        var moveAction = _playerInput.actions.FindAction(MOVE_ACTION); // 'Move'アクション取得
        if (moveAction == null)
        {
            // Clearing the flag here ends the session at once, so the completion handler restores
            // UI input and saves.
            Debug.LogError("アクション 'Move' が見つかりません。リバインドを中止します。");
            _isWaitingForMove.Value = false;
            return;
        }

        // The action stays disabled through all four direction captures and is enabled again only
        // after Right completes or is cancelled.
        moveAction.Disable(); // アクション無効化

        // キーボード用のコンポジットとパートを削除
        for (int i = moveAction.bindings.Count - 1; i >= 0; i--)
        {
            // Removes every keyboard-tagged entry, composite and parts alike, while gamepad
            // bindings of Move stay.
            var binding = moveAction.bindings[i];
            if (binding.groups.Contains(KEYBOARD_MOUSE_SCHEME))
            {
                moveAction.ChangeBinding(i).Erase();
            }
        }

        // 新しいコンポジットバインディングを追加し、インデックスを記録
        var baseIndex = moveAction.bindings.Count;
        // A fresh WASD composite is added before capture, so any direction whose capture is
        // cancelled keeps its default key.
        moveAction.AddCompositeBinding("2DVector")
            .With("Up", "<Keyboard>/w")
            .With("Left", "<Keyboard>/a")
            .With("Down", "<Keyboard>/s")
            .With("Right", "<Keyboard>/d");
        // Indices follow the With order. For example, if two gamepad bindings remain, the
        // composite is index 2 and Up, Left, Down, Right are 3, 4, 5 and 6, which is baseIndex
        // plus 1 to 4 below.
        for (int i = baseIndex; i < moveAction.bindings.Count; i++)
        {
            moveAction.ChangeBinding(i).WithGroup(KEYBOARD_MOUSE_SCHEME); // スキームを明確に紐付け
        }

        // 動的に4方向をリバインド（直列で実行）
        StartSingleDirectionRebinding(moveAction, baseIndex + 1, "Up", () =>
        {
            UpdateMoveText();
            StartSingleDirectionRebinding(moveAction, baseIndex + 2, "Left", () =>
            {
                UpdateMoveText();
                StartSingleDirectionRebinding(moveAction, baseIndex + 3, "Down", () =>
                {
                    UpdateMoveText();
                    StartSingleDirectionRebinding(moveAction, baseIndex + 4, "Right", () =>
                    {
                        UpdateMoveText();
                        // Move is enabled before Fire starts, so the new keyboard directions are
                        // active even if the rest of the session is cancelled.
                        moveAction.Enable(); // アクション有効化
                        _keyBindingDisplay.UpdateBindingsDisplay(); // マッピング更新
                        SaveMoveBindings(); // Moveバインド設定を保存

                        // FireとParryも同一セッションで
                        _isWaitingForFire.Value = true;
                        _isWaitingForMove.Value = false;
                        StartRebinding(FIRE_ACTION, () =>
                        {
                            WaitForReleaseThenProceed(() =>
                            {
                                _isWaitingForParry.Value = true;
                                _isWaitingForFire.Value = false;
                                StartRebinding(PARRY_ACTION, () =>
                                {
                                    WaitForReleaseThenProceed(() =>
                                    {
                                        _isWaitingForParry.Value = false;
                                        UpdateDisplay(); // 表示更新
                                    });
                                });
                            });
                        });
                    });
                });
            });
        });
    }

    // スキーム固有のバインドインデックスを取得（なければ新規追加、既存ならズレ対策で合致を検索）
    private int GetSchemeSpecificBindingIndex(InputAction action, string scheme)
    {
        // Returns the first non-composite binding whose groups contain the scheme. If there is
        // none, it appends a default binding for that scheme and returns its index.
        if (action == null)
        {
            Debug.LogError($"アクションがnullです（スキーム: {scheme}）。インデックスを返せません。");
            return -1;
        }

        // 既存のスキーム固有バインディングを検索（isCompositeでないもの）
        for (int i = 0; i < action.bindings.Count; i++)
        {
            // Null groups are skipped, and composites are excluded because only a plain binding
            // can take a single button.
            if (action.bindings[i].groups != null && action.bindings[i].groups.Contains(scheme) && !action.bindings[i].isComposite)
            {
                return i;
            }
        }

        // 見つからない場合は末尾に新規追加（デフォルトパスを指定してマッチング確率を上げる）
        var newIndex = action.bindings.Count;
        // Parry defaults to the right mouse button or right shoulder, and any other action to the
        // left button or south button. For example, Parry on GamePad with one existing binding
        // gets rightShoulder appended at index 1, and 1 is returned.
        string defaultPath = scheme == KEYBOARD_MOUSE_SCHEME ? "<Mouse>/leftButton" : "<Gamepad>/buttonSouth";
        if (action.name == PARRY_ACTION)
        {
            defaultPath = scheme == KEYBOARD_MOUSE_SCHEME ? "<Mouse>/rightButton" : "<Gamepad>/rightShoulder";
        }
        action.AddBinding(defaultPath).WithGroup(scheme);
        return newIndex;
    }

    // 単一方向のリバインドセッションを開始（キーボードのみ対象）
    private void StartSingleDirectionRebinding(InputAction action, int bindingIndex, string direction, System.Action onComplete)
    {
        // On invalid input the callback still runs, so the chain moves on to the next direction
        // instead of stalling.
        if (action == null)
        {
            Debug.LogError($"アクションがnullです（{direction}）。リバインドを中止します。");
            onComplete?.Invoke();
            return;
        }

        // Only the upper bound is checked, because callers pass baseIndex plus 1 to 4.
        if (bindingIndex >= action.bindings.Count)
        {
            Debug.LogError($"バインディングインデックス {bindingIndex} は範囲外です（{direction}）。");
            onComplete?.Invoke();
            return;
        }

        _currentRebindingDirection.Value = direction;
        // Copied so that the group tag and the display string use the scheme that was active when
        // this step began.
        var currentScheme = _preferredScheme;

        // Rebinding the part index overrides only that direction's path inside the composite.
        action.PerformInteractiveRebinding(bindingIndex)
            .WithControlsExcluding("<Gamepad>") // ゲームパッド入力を除外
            .WithExpectedControlType<KeyControl>() // キーを対象
            .WithCancelingThrough("<Keyboard>/escape")
            .OnMatchWaitForAnother(0.1f) // 入力が安定するまで待機（キーコンフリクト回避）
            .OnPotentialMatch(op =>
            {
                // キーボードの場合、押下されたキーが即座にマッチするように特別に処理
                if (op.selectedControl is ButtonControl button && button.wasPressedThisFrame)
                {
                    op.Complete(); // 即座に完了
                }
            })
            .OnComplete(op =>
            {
                action.ChangeBinding(bindingIndex).WithGroup(currentScheme);
                // effectivePath is the override path when one exists, so the newly captured key is
                // what gets shown and saved.
                var path = action.bindings[bindingIndex].effectivePath;
                var keyName = _keyBindingDisplay.GetDisplayString(path, currentScheme, _keyBindingDisplay.DetectGamepadType());
                // The direction string decides which name field receives the display string; any
                // other value sets none of them.
                switch (direction)
                {
                    case "Up": _upKey = keyName; break;
                    case "Right": _rightKey = keyName; break;
                    case "Down": _downKey = keyName; break;
                    case "Left": _leftKey = keyName; break;
                }
                op.Dispose(); // リバインド操作を破棄
                _currentRebindingDirection.Value = ""; // 方向リセット
                UpdateMoveText(); // Moveテキスト更新
                // The next direction's session starts inside this call, before the save on the
                // following line runs.
                onComplete?.Invoke(); // 次のセッションへ
                SaveMoveBindings(); // バインド設定を保存
            })
            .OnCancel(op =>
            {
                // On Escape, the part keeps its default WASD path and its name field stays empty,
                // so the Move text leaves that direction out while the chain continues.
                op.Dispose(); // リバインド操作を破棄
                _currentRebindingDirection.Value = ""; // 方向リセット
                onComplete?.Invoke(); // 次のセッションへ
            })
            .Start();
    }

    // 汎用リバインドセッション（Fire/Parry用）
    private void StartRebinding(string actionName, System.Action onComplete)
    {
        var action = _playerInput.actions.FindAction(actionName); // アクション取得
        if (action == null)
        {
            Debug.LogError($"アクション '{actionName}' が見つかりません。リバインドを中止します。");
            onComplete?.Invoke();
            return;
        }

        // The action stays disabled until the rebinding completes or is cancelled; both callbacks
        // enable it again.
        action.Disable(); // アクション無効化

        string currentScheme = _preferredScheme;
        int bindingIndex = GetSchemeSpecificBindingIndex(action, currentScheme); // スキーム固有のインデックス取得
        // -1 comes only from a null action, so this exit restores the enabled state and lets the
        // chain continue.
        if (bindingIndex == -1)
        {
            action.Enable(); // アクション有効化
            onComplete?.Invoke();
            return;
        }

        // 表示欄をクリア
        if (actionName == FIRE_ACTION) { _fireText.text = ""; }
        else if (actionName == PARRY_ACTION) { _parryText.text = ""; }

        // Only the Move text formats this value, so for Fire and Parry it has no visible effect
        // beyond the stored state.
        _currentRebindingDirection.Value = actionName; // 対象アクション名をセット

        // 現在のスキームに応じて対象デバイスを絞り込む
        var rebind = action.PerformInteractiveRebinding(bindingIndex);

        if (currentScheme == KEYBOARD_MOUSE_SCHEME)
        {
            // Expecting ButtonControl here admits both keyboard keys and mouse buttons.
            rebind.WithControlsExcluding("<Gamepad>")       // ゲームパッド除外
                .WithExpectedControlType<ButtonControl>()   // ボタン操作を対象
                .OnPotentialMatch(op =>
                {
                    // キーボードの場合、押下されたキーが即座にマッチするように特別に処理
                    if (op.selectedControl is ButtonControl button && button.wasPressedThisFrame)
                    {
                        op.Complete(); // 即座に完了
                    }
                });
        }
        else if (currentScheme == GAMEPAD_SCHEME)
        {
            // Left stick and d-pad are excluded, so a movement input cannot be recorded as Fire or
            // Parry.
            rebind.WithControlsExcluding("<Keyboard>")      // キーボード除外
                .WithControlsExcluding("<Mouse>")           // マウス除外
                .WithControlsExcluding("<Gamepad>/leftStick") // 左スティック除外（Moveに移行したので）
                .WithControlsExcluding("<Gamepad>/dpad")    // 方向キー除外
                .WithExpectedControlType<ButtonControl>()   // ボタン操作を対象（トリガー含む可能性あり）
                .OnPotentialMatch(op =>
                {
                    // ゲームパッドの場合も即座にマッチするように処理
                    if (op.selectedControl is ButtonControl button && button.wasPressedThisFrame)
                    {
                        op.Complete(); // 即座に完了
                    }
                });
        }

        // Escape always cancels. Under the gamepad scheme Start cancels too; under keyboard both
        // cancel paths are Escape.
        rebind.WithCancelingThrough("<Keyboard>/escape")     // ESCでキャンセル
            .WithCancelingThrough(currentScheme == GAMEPAD_SCHEME ? "<Gamepad>/start" : "<Keyboard>/escape") // StartボタンでもキャンセルOKにする
            .OnMatchWaitForAnother(0.1f)                     // 入力を少し待機して安定化（複数入力の誤検知防止）
            .OnComplete(op =>
            {
                // The captured scheme is used for tagging, so a scheme change after the session
                // began cannot mislabel the binding.
                action.ChangeBinding(bindingIndex).WithGroup(currentScheme); // スキームを明確に紐付け
                var path = action.bindings[bindingIndex].effectivePath;
                var keyName = _keyBindingDisplay.GetDisplayString(path, currentScheme, _keyBindingDisplay.DetectGamepadType());

                // テキスト表示を更新
                if (actionName == FIRE_ACTION) { _fireText.text = keyName; }
                else if (actionName == PARRY_ACTION) { _parryText.text = keyName; }

                action.Enable(); // アクション有効化
                op.Dispose(); // リバインド操作を破棄
                _currentRebindingDirection.Value = ""; // 方向リセット
                _keyBindingDisplay.UpdateBindingsDisplay(); // キーマッピング表示を更新
                SaveBindings(); // バインド設定を保存
                // The callback runs last, after the action is enabled and the save is done, so the
                // next step sees the finished state.
                onComplete?.Invoke(); // 完了コールバック実行
            })
            .OnCancel(op =>
            {
                // On cancel, the binding keeps its previous path, or the default that
                // GetSchemeSpecificBindingIndex just added.
                action.Enable(); // アクション有効化
                op.Dispose(); // リバインド操作を破棄
                _currentRebindingDirection.Value = ""; // 方向リセット
                _keyBindingDisplay.UpdateBindingsDisplay(); // キーマッピング表示を更新
                onComplete?.Invoke(); // キャンセル時もコールバック実行
            });

        rebind.Start(); // リバインド開始
    }

    // ゲームパッドのボタンがすべて離されるのを待ってから次へ進む（UniRx版）
    private void WaitForReleaseThenProceed(System.Action onRelease)
    {
        // Each update checks whether no button on any connected gamepad is pressed. With no
        // gamepad connected, the check is true at once, so the keyboard path proceeds on the first
        // update. First delivers a single true and then completes.
        Observable.EveryUpdate()
            .Select(_ => !InputSystem.devices.OfType<Gamepad>().SelectMany(g => g.allControls).OfType<ButtonControl>().Any(b => b.isPressed))
            .DistinctUntilChanged()
            .Where(noButtonsPressed => noButtonsPressed)
            .First()
            .Subscribe(_ => onRelease?.Invoke())
            .AddTo(_disposables);
    }
    #endregion

    #region リソース解放
    private void OnDestroy()
    {
        if (_playerInput != null && _playerInput.actions != null)
        {
            // Pending interactive rebinding operations are not touched here; only the actions, the
            // handlers and the UniRx subscriptions are shut down.
            _playerInput.actions.Disable(); // アクション無効化
            _playerInput.onControlsChanged -= OnControlsChanged; // コントロール変更監視停止
        }
        InputSystem.onDeviceChange -= OnDeviceChange; // デバイス監視停止
        _disposables.Dispose(); // UniRx購読解放
    }
    #endregion

    #region ヘルパーメソッド
    // キーマッピング表示とMoveテキストを更新
    private void UpdateDisplay()
    {
        if (_keyBindingDisplay != null)
        {
            _keyBindingDisplay.UpdateBindingsDisplay();
        }
        // Under the gamepad scheme the Move text is left unchanged.
        UpdateMoveTextFromBindings();
    }

    // 保持しているキー名からMoveテキストを表示
    private void UpdateMoveText()
    {
        string text = "";
        // 取得したキー名をそのまま使用（ハードコードしない）
        if (!string.IsNullOrEmpty(_upKey)) text += $"{_upKey}:↑ / ";
        if (!string.IsNullOrEmpty(_leftKey)) text += $"{_leftKey}:← / ";
        if (!string.IsNullOrEmpty(_downKey)) text += $"{_downKey}:↓ / ";
        if (!string.IsNullOrEmpty(_rightKey)) text += $"{_rightKey}:→";
        // Trimming removes a trailing separator when Right is missing. For example, with only Up
        // named X and Left named Y, "X:↑ / Y:← / " becomes "X:↑ / Y:←".
        _moveText.text = text.TrimEnd(' ', '/');
    }

    // バインド設定からMoveテキストを更新
    private void UpdateMoveTextFromBindings()
    {
        var moveAction = _playerInput.actions.FindAction(MOVE_ACTION); // 'Move'アクション取得
        if (moveAction == null) return;

        // ゲームパッドスキームの場合は移動キーボードバインドを触れない
        if (_preferredScheme == GAMEPAD_SCHEME)
        {
            return;
        }

        // The names are rebuilt from the live bindings, so a name missing from them leaves that
        // direction empty.
        _upKey = "";
        _downKey = "";
        _leftKey = "";
        _rightKey = "";

        foreach (var binding in moveAction.bindings)
        {
            // The composite entry is skipped, and the parts are matched by their part names Up,
            // Down, Left and Right.
            if (binding.groups.Contains(KEYBOARD_MOUSE_SCHEME) && !binding.isComposite)
            {
                var displayString = _keyBindingDisplay.GetDisplayString(binding.effectivePath, KEYBOARD_MOUSE_SCHEME, _keyBindingDisplay.DetectGamepadType());
                if (binding.name == "Up") _upKey = displayString;
                else if (binding.name == "Down") _downKey = displayString;
                else if (binding.name == "Left") _leftKey = displayString;
                else if (binding.name == "Right") _rightKey = displayString;
            }
        }
        UpdateMoveText();
    }

    // バインド設定をセーブ
    private void SaveBindings()
    {
        if (_playerInput != null && _playerInput.actions != null)
        {
            // Keys are "Fire" and "Parry" for keyboard-mouse paths and "Fire_Gamepad" and
            // "Parry_Gamepad" for gamepad paths; LoadBindings reads the same four keys.
            var saveData = new System.Collections.Generic.Dictionary<string, string>();

            // Fireアクションの設定を取得
            var fireAction = _playerInput.actions.FindAction(FIRE_ACTION);
            if (fireAction != null)
            {
                foreach (var binding in fireAction.bindings)
                {
                    if (binding.groups.Contains(KEYBOARD_MOUSE_SCHEME) && !binding.isComposite)
                    {
                        // If several bindings of one scheme match, the last one overwrites the
                        // earlier ones in the dictionary.
                        saveData[FIRE_ACTION] = binding.effectivePath;
                    }
                    else if (binding.groups.Contains(GAMEPAD_SCHEME) && !binding.isComposite)
                    {
                        saveData["Fire_Gamepad"] = binding.effectivePath;
                    }
                }
            }

            // Parryアクションの設定を取得
            var parryAction = _playerInput.actions.FindAction(PARRY_ACTION);
            if (parryAction != null)
            {
                foreach (var binding in parryAction.bindings)
                {
                    if (binding.groups.Contains(KEYBOARD_MOUSE_SCHEME) && !binding.isComposite)
                    {
                        saveData[PARRY_ACTION] = binding.effectivePath;
                    }
                    else if (binding.groups.Contains(GAMEPAD_SCHEME) && !binding.isComposite)
                    {
                        saveData["Parry_Gamepad"] = binding.effectivePath;
                    }
                }
            }

            // Overwrites the whole previous entry, so a scheme with no binding disappears from the
            // save.
            ES3.Save(BINDINGS_SAVE_KEY, saveData);
        }
    }

    // Moveバインド設定をセーブ
    private void SaveMoveBindings()
    {
        var moveAction = _playerInput.actions.FindAction(MOVE_ACTION); // 'Move'アクション取得
        if (moveAction == null)
        {
            return;
        }

        var saveData = new System.Collections.Generic.Dictionary<string, string>();

        foreach (var binding in moveAction.bindings)
        {
            // キーボードスキームのバインドのみを保存
            if (binding.groups.Contains(KEYBOARD_MOUSE_SCHEME) && !binding.isComposite)
            {
                // Keyed by part name, e.g. {"Up": "<Keyboard>/w", "Left": "<Keyboard>/a", ...},
                // which LoadBindings looks up by the same names.
                saveData[binding.name] = binding.effectivePath;
            }
        }

        ES3.Save(MOVE_BINDINGS_SAVE_KEY, saveData);
    }

    // バインド設定をロード
    private void LoadBindings()
    {
        if (_playerInput != null && _playerInput.actions != null)
        {
            // FireとParryの読み込み
            if (ES3.KeyExists(BINDINGS_SAVE_KEY))
            {
                try
                {
                    // Expects the dictionary layout written by SaveBindings.
                    var loadedData = ES3.Load<System.Collections.Generic.Dictionary<string, string>>(BINDINGS_SAVE_KEY);

                    var fireAction = _playerInput.actions.FindAction(FIRE_ACTION);
                    var parryAction = _playerInput.actions.FindAction(PARRY_ACTION);

                    // Fireアクションのリセットと新バインド追加
                    if (fireAction != null)
                    {
                        fireAction.Disable();
                        // Every existing binding is erased, including those from the action asset,
                        // so afterwards only the saved entries exist.
                        for (int i = fireAction.bindings.Count - 1; i >= 0; i--)
                        {
                            fireAction.ChangeBinding(i).Erase();
                        }

                        // When an entry is missing, that scheme has no binding until a rebinding
                        // step adds the default through GetSchemeSpecificBindingIndex.
                        if (loadedData.ContainsKey(FIRE_ACTION))
                        {
                            fireAction.AddBinding(loadedData[FIRE_ACTION]).WithGroup(KEYBOARD_MOUSE_SCHEME);
                        }
                        if (loadedData.ContainsKey("Fire_Gamepad"))
                        {
                            fireAction.AddBinding(loadedData["Fire_Gamepad"]).WithGroup(GAMEPAD_SCHEME);
                        }
                        fireAction.Enable();
                    }

                    // Parryアクションのリセットと新バインド追加
                    if (parryAction != null)
                    {
                        parryAction.Disable();
                        for (int i = parryAction.bindings.Count - 1; i >= 0; i--)
                        {
                            parryAction.ChangeBinding(i).Erase();
                        }

                        if (loadedData.ContainsKey(PARRY_ACTION))
                        {
                            parryAction.AddBinding(loadedData[PARRY_ACTION]).WithGroup(KEYBOARD_MOUSE_SCHEME);
                        }
                        if (loadedData.ContainsKey("Parry_Gamepad"))
                        {
                            parryAction.AddBinding(loadedData["Parry_Gamepad"]).WithGroup(GAMEPAD_SCHEME);
                        }
                        parryAction.Enable();
                    }
                }
                catch (System.Exception e)
                {
                    Debug.LogError("キー設定のロードに失敗しました: " + e.Message);
                    // The defaults erase whatever was partly loaded and add the standard pair for
                    // each action.
                    InitializeDefaultBindings(); // エラー時は初期設定にフォールバック
                }
            }

            // Moveバインドの読み込み
            if (ES3.KeyExists(MOVE_BINDINGS_SAVE_KEY))
            {
                try
                {
                    var moveAction = _playerInput.actions.FindAction(MOVE_ACTION);
                    if (moveAction != null)
                    {
                        moveAction.Disable();

                        // 既存のキーボードBindingを削除
                        for (int i = moveAction.bindings.Count - 1; i >= 0; i--)
                        {
                            var binding = moveAction.bindings[i];
                            // Only keyboard-tagged entries are removed, so Move's gamepad bindings
                            // survive the reload.
                            if (binding.groups.Contains(KEYBOARD_MOUSE_SCHEME))
                            {
                                moveAction.ChangeBinding(i).Erase();
                            }
                        }

                        // 新規キーボードBinding追加
                        var baseIndex = moveAction.bindings.Count;
                        var comp = moveAction.AddCompositeBinding("2DVector");
                        var loadedData = ES3.Load<System.Collections.Generic.Dictionary<string, string>>(MOVE_BINDINGS_SAVE_KEY);

                        // Each missing part falls back to its WASD key, so a save holding only
                        // "Up" still yields a full composite.
                        comp.With("Up", loadedData.ContainsKey("Up") ? loadedData["Up"] : "<Keyboard>/w");
                        comp.With("Left", loadedData.ContainsKey("Left") ? loadedData["Left"] : "<Keyboard>/a");
                        comp.With("Down", loadedData.ContainsKey("Down") ? loadedData["Down"] : "<Keyboard>/s");
                        comp.With("Right", loadedData.ContainsKey("Right") ? loadedData["Right"] : "<Keyboard>/d");

                        for (int i = baseIndex; i < moveAction.bindings.Count; i++)
                        {
                            moveAction.ChangeBinding(i).WithGroup(KEYBOARD_MOUSE_SCHEME);
                        }
                        moveAction.Enable();
                    }
                }
                catch (System.Exception e)
                {
                    Debug.LogError("Moveバインドのロードに失敗しました: " + e.Message);
                    // The default composite is added only if no keyboard-tagged composite remains
                    // on Move.
                    InitializeDefaultMoveBindings(); // エラー時は初期設定にフォールバック
                }
            }
        }
    }
    #endregion
}
