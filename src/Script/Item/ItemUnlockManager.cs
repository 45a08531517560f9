/*
 * Keeps one reactive boolean per skill flag, seeded from an inspector bit mask, and relays each
 * change as a SkillUnlockEvent on MessageBroker.Default and as a recount into PlayerManager's
 * UnLockSkillCount. Awake settles the singleton, copies the mask into a reactive property, builds
 * the per-skill properties from it, then watches the mask so edits during play lock or unlock
 * skills. When the mask locks a skill, the disposables other code registered for it are disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KanKikuchi.AudioManager;
using UniRx;
using UnityEngine;

[DisallowMultipleComponent]
public class ItemUnlockManager : MonoBehaviour
{
    [SerializeField]
    private SkillType _debugInitialFlags;

    /// <summary>
    /// Reactive copy of the inspector mask; setup seeds from it and IsSkillUnlocked falls back to
    /// it.
    /// </summary>
    private readonly ReactiveProperty<SkillType> debugInitialFlags = new ReactiveProperty<SkillType>();

    public struct SkillUnlockEvent
    {
        public SkillType Type;
        public bool      IsUnlocked;

        public SkillUnlockEvent(SkillType type, bool isUnlocked)
        {
            Type       = type;
            IsUnlocked = isUnlocked;
        }
    }

    public static ItemUnlockManager Instance { get; private set; }

    private readonly Dictionary<SkillType, ReactiveProperty<bool>> _unlockedSkills
        = new Dictionary<SkillType, ReactiveProperty<bool>>();

    /// <summary>
    /// Disposables registered per skill, disposed by ApplyDebugFlags when the mask locks that
    /// skill.
    /// </summary>
    private readonly Dictionary<SkillType, List<IDisposable>> _globalSkillStreams
        = new Dictionary<SkillType, List<IDisposable>>();

    void Awake()
    {
        // --- 複数存在する場合（秒差生成や残存対策） ---
        var others      = FindObjectsOfType<ItemUnlockManager>().Where(x => x != Instance); // 登録済みのInstanceは残す
        // others leaves out the registered Instance, so these pick other copies in this scene or
        // in a scene with build index -1, such as the DontDestroyOnLoad scene.
        var sameScene   = others.Where(x => x != this && x.gameObject.scene == gameObject.scene);
        var badInstance = others.Where(x => x != this && x.gameObject.scene.buildIndex == -1);
        foreach (var dup in sameScene.Concat(badInstance))
        {
            Destroy(dup.gameObject);
        }

        // --- シングルトン登録ガード ---
        if (Instance != null && Instance != this)
        {
            // An existing Instance wins: this copy removes itself and skips setup.
            Destroy(gameObject);
            return;
        }
        Instance = this;

        // --- フラグの初期化と監視 ---
        debugInitialFlags.Value = _debugInitialFlags;
        // The mask is assigned first because InitializeSkills seeds from it; the subscription
        // below then fires at once with the same mask and changes nothing.
        InitializeSkills();

        debugInitialFlags
            .Subscribe(flags => ApplyDebugFlags(flags))
            .AddTo(this);

    }
    // 初期化処理をメソッド化（再利用・保守のため）
    void InitializeSkills()
    {
        _unlockedSkills.Clear();
        _globalSkillStreams.Clear();

        foreach (SkillType type in Enum.GetValues(typeof(SkillType)))
        {
            // Entries hold single flags; a mask containing only A seeds A true and every other
            // entry false.
            if (type == SkillType.None || type == SkillType.All) continue;

            var prop = new ReactiveProperty<bool>((debugInitialFlags.Value & type) != 0);
            _unlockedSkills[type] = prop;

            // マネージャの状態変化を受けて、発行用の通知ストリームとして機能させる（中継ビジネスロジック）
            prop.Subscribe(isUnlocked =>
            {
                MessageBroker.Default.Publish(new SkillUnlockEvent(type, isUnlocked));
            }).AddTo(this);
        }

        // プロパティが初期化完了してから購読を行う
        foreach (var kv in _unlockedSkills)
        {
            // Like the broker subscription above, this fires once immediately, so the count is
            // recomputed per entry during setup and again after every later change.
            kv.Value.Subscribe(_ => UpdatePlayerUnlockCount()).AddTo(this);
        }

        // 最後に1回最新化して確定
        UpdatePlayerUnlockCount();
    }

    void OnValidate()
    {
        // Only during play does an inspector edit flow through the mask into ApplyDebugFlags.
        if (debugInitialFlags != null && Application.isPlaying)
        {
            debugInitialFlags.Value = _debugInitialFlags;
        }
    }

    // --- 監視（他スクリプトからはReadOnly Propertyを要求） ---
    public IReadOnlyReactiveProperty<bool> GetUnlockObservable(SkillType type)
    {
        // Seeded types return their existing property; any other value, such as None or a
        // combination of flags, gets a new one from the mask without broker or count
        // subscriptions.
        if (!_unlockedSkills.ContainsKey(type))
        {
            // デバッグフラグから初期値を設定
            bool initial = (debugInitialFlags.Value & type) != 0;
            _unlockedSkills[type] = new ReactiveProperty<bool>(initial);
        }
        return _unlockedSkills[type];
    }

    // 外部から個別に解放（デバッグ用など）
    public void Unlock(SkillType type) => SetSkill(type, true);
    public void Lock(SkillType type)   => SetSkill(type, false);

    private void SetSkill(SkillType type, bool value)
    {
        // Unknown types and unchanged values are ignored; a change also recounts through the
        // property's own subscription.
        if (_unlockedSkills.TryGetValue(type, out var prop))
        {
            if (prop.Value != value)
            {
                prop.Value = value;
                UpdatePlayerUnlockCount();
            }
        }
    }

    private void ApplyDebugFlags(SkillType flags)
    {
        // すべてのSkillTypeをチェック
        foreach (SkillType type in Enum.GetValues(typeof(SkillType)))
        {
            if (type == SkillType.None || type == SkillType.All) continue;

            bool isEnabled = (flags & type) != 0;
            if (_unlockedSkills.TryGetValue(type, out var prop))
            {
                if (prop.Value != isEnabled)
                {
                    prop.Value = isEnabled;

                    // IsEnabled == false のとき、すべてのストリームを即時破棄
                    if (!isEnabled && _globalSkillStreams.TryGetValue(type, out var streams))
                    {
                        // Iterates a copy so the list may change during disposal, for instance
                        // through UnregisterSkillStream.
                        foreach (var s in streams.ToArray()) // 複数あっても全部潰す
                        {
                            s.Dispose();
                            Debug.Log($"[グローバルDispose] {type}");
                        }
                        streams.Clear(); // 中身だけクリア（登録形式は据え置き）
                    }
                }
            }
        }
    }
    public void RegisterSkillStream(SkillType type, IDisposable stream)
    {
        // Equality uses the disposable's Equals, so the same reference is stored once per skill.
        if (!_globalSkillStreams.ContainsKey(type))
        {
            _globalSkillStreams[type] = new List<IDisposable>();
        }

        // 多重登録防止
        if (!_globalSkillStreams[type].Contains(stream))
        {
            _globalSkillStreams[type].Add(stream);
        }
    }

    public void UnregisterSkillStream(SkillType type, IDisposable stream)
    {
        if (_globalSkillStreams.TryGetValue(type, out var streams))
        {
            // 同一参照が複数入っていても全部除去
            while (streams.Remove(stream)) { }

            // 空になったらキーも掃除
            if (streams.Count == 0)
            {
                _globalSkillStreams.Remove(type);
            }
        }
    }

    /// <summary>
    /// バリアシステムなど、外部から特定のスキルが解放されているか確認するためのメソッド
    /// </summary>
    public bool IsSkillUnlocked(SkillType type)
    {
        // For a value without an entry, such as A | B, the fallback is true when any of its bits
        // is in the mask.
        if (_unlockedSkills.TryGetValue(type, out var prop))
        {
            return prop.Value;
        }
        // デバッグやエディタ等で渡されたフラグから直接判定
        return (debugInitialFlags.Value & type) != 0;
    }

    /// <summary>
    /// すべてのスキルをロックし、Noneの状態に戻す
    /// </summary>
    public void LockAllSkills()
    {
        // Each change publishes an event and triggers a recount; registered streams stay
        // undisposed.
        foreach (var kv in _unlockedSkills)
        {
            kv.Value.Value = false;
        }
    }

    private void UpdatePlayerUnlockCount()
    {
        // Requires PlayerManager's singleton, since this runs from Awake onward.
        int unlockCount = _unlockedSkills.Values.Count(p => p.Value);
        SingletonMonoBehaviour<PlayerManager>.Instance.UnLockSkillCount.Value = unlockCount;
    }
}
