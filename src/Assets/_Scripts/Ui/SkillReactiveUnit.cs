/*
 * Base class for units whose values change with unlocked skills. Each running skill owns a stream
 * subscription that is tracked locally and registered with ItemUnlockManager. Skills start from
 * MessageBroker unlock messages or, on enable, from skills already unlocked. They stop on lock
 * messages, on disable, or when their stream completes. Every start or stop restores the default
 * snapshot and the registered restorers, then has the subclass reapply each still-active skill, so
 * effects are rebuilt rather than stacked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

public abstract class SkillReactiveUnit : MonoBehaviour
{
    /// <summary>
    /// Holds one subscription per running skill, added by both start methods and removed by
    /// StopSkillStream.
    /// </summary>
    protected readonly Dictionary<SkillType, IDisposable> _skillStreams = new Dictionary<SkillType, IDisposable>();
    private readonly HashSet<SkillType> _activeSkills = new HashSet<SkillType>();
    protected readonly Dictionary<SkillType, Subject<UniRx.Unit>> skillSubjects = new Dictionary<SkillType, Subject<UniRx.Unit>>();
    protected readonly CompositeDisposable disposables = new CompositeDisposable();
    /// <summary>
    /// Keeps the switch subscriptions apart from disposables, so stopping skills never releases
    /// them and only OnDestroy does.
    /// </summary>
    private readonly CompositeDisposable _switchDisposables = new CompositeDisposable();
    /// <summary>
    /// Stays null until a subclass assigns it, and while it is null the reset-and-reapply step does
    /// nothing.
    /// </summary>
    protected SkillSnapshot? _defaultSnapshot;
    private readonly List<Action> _defaultRestorers = new List<Action>();

    #region Lifecycle
    protected virtual void Awake() { }

    protected virtual void Start()
    {
        SubscribeToSkillUnlockEvents();
    }

    /// <summary>
    /// Restorers are never removed, so registering the same action twice runs it twice on every
    /// reset.
    /// </summary>
    protected void RegisterDefaultRestorer(Action restorer)
    {
        _defaultRestorers.Add(restorer);
    }
    #endregion

    #region イベント購読
    private void SubscribeToSkillUnlockEvents()
    {
        MessageBroker.Default.Receive<ItemUnlockManager.SkillUnlockEvent>()
            .Subscribe(e =>
            {
                if (e.IsUnlocked)
                    StartSkillStream(e.Type);
                else
                    StopSkillStream(e.Type);
            })
            .AddTo(disposables);
    }
    protected virtual void OnEnable()
    {
        // Walks every SkillType except None and All and starts only the skills that
        // ItemUnlockManager reports as unlocked.
        IEnumerable<SkillType> skillTypes = (SkillType[])Enum.GetValues(typeof(SkillType));

        foreach (var skill in skillTypes)
        {
            if (skill == SkillType.None || skill == SkillType.All) continue;
            if (ItemUnlockManager.Instance.IsSkillUnlocked(skill))
                StartSkillStream(skill);
        }
    }

    protected virtual void OnDisable()
    {
        // Iterates over a copy because StopSkillStream removes entries from _activeSkills.
        foreach (var skill in new List<SkillType>(_activeSkills))
            StopSkillStream(skill);

        foreach (var subject in skillSubjects.Values)
        {
            subject.OnCompleted();
            subject.Dispose();
        }
        skillSubjects.Clear();
    }

    protected virtual void OnDestroy()
    {
        disposables.Dispose();
        _switchDisposables.Dispose();

        foreach (var subject in skillSubjects.Values)
            subject.Dispose();
        skillSubjects.Clear();
    }
    #endregion

    #region スキル共通 Subject
    protected Subject<UniRx.Unit> GetOrCreateSubject(SkillType type)
    {
        if (!skillSubjects.TryGetValue(type, out var subject))
        {
            subject = new Subject<UniRx.Unit>();
            skillSubjects[type] = subject;
        }
        return subject;
    }
    #endregion

    #region Reset & Reapply
    /// <summary>
    /// Restores scale from the snapshot, runs each restorer in registration order, then calls
    /// OnReapplySkill for every active skill over a copy of the set, so the set may change during
    /// the loop.
    /// </summary>
    private void ResetToDefaultAndReapplyAll()
    {
        if (!_defaultSnapshot.HasValue) return;

        // =========================
        // Raw状態に戻す
        // =========================
        transform.localScale = _defaultSnapshot.Value.Scale;

        // 個別の初期化（speed・gauge・damage・effect など）
        foreach (var restorer in _defaultRestorers)
            restorer?.Invoke();

        // =========================
        // スキル適用状態（extraItem確定状態）を再適用
        // =========================
        foreach (var skill in _activeSkills.ToList())
            ReapplySkillEffect(skill);
    }


    private void ReapplySkillEffect(SkillType skill)
    {
        // スキルIDをキーに、extraItemを再計算してメソッドを呼び出す
        OnReapplySkill(skill);
    }

    /// <summary>
    /// Called once per active skill after every reset, so an override applies its effect on top of
    /// freshly restored base values.
    /// </summary>
    protected virtual void OnReapplySkill(SkillType skill) { }
    #endregion

    #region Stream 管理
    protected virtual IDisposable StartSkillStream(SkillType type)
    {
        // A skill that is already running is left alone, and the caller gets an empty disposable
        // instead of the existing subscription.
        if (_activeSkills.Contains(type)) return Disposable.Empty;

        StopSkillStream(type);
        var stream = CreateSkillStream(type);
        if (stream == null) return Disposable.Empty;

        // Emitted values are ignored. On completion the skill is dropped from the active set and
        // the effects are rebuilt without it.
        var sub = stream
            .Subscribe(_ => { }, ex => Debug.LogError($"[エラー] {type}: {ex}"), () =>
            {
                _activeSkills.Remove(type);
                ResetToDefaultAndReapplyAll();
            })
            .AddTo(disposables);

        _skillStreams[type] = sub;
        _activeSkills.Add(type);

        ItemUnlockManager.Instance.RegisterSkillStream(type, sub);
        // The reset runs after the skill is marked active, so OnReapplySkill includes it.
        ResetToDefaultAndReapplyAll();
        return sub;
    }

    private IDisposable StartSwitchableSkillStream(SkillType type, Func<IObservable<UniRx.Unit>> streamFactory)
    {
        // Unlike StartSkillStream, an active skill is stopped and replaced rather than kept,
        // because the factory passed in may differ between calls.
        if (_activeSkills.Contains(type)) StopSkillStream(type);
        var stream = streamFactory();
        if (stream == null) return Disposable.Empty;

        var sub = stream
            .Subscribe(_ => { }, ex => Debug.LogError($"[SwitchStream エラー] {type}: {ex}"), () =>
            {
                _activeSkills.Remove(type);
                _skillStreams.Remove(type);
                ResetToDefaultAndReapplyAll();
            })
            .AddTo(disposables);

        _skillStreams[type] = sub;
        _activeSkills.Add(type);

        // ★ ここでアイテム管理クラスに登録（機能するように）
        ItemUnlockManager.Instance.RegisterSkillStream(type, sub);

        ResetToDefaultAndReapplyAll();
        return sub;
    }


    /// <summary>
    /// Also works for a skill with no subscription; in that case it only clears the active flag and
    /// resets.
    /// </summary>
    protected virtual void StopSkillStream(SkillType type)
    {
        if (_skillStreams.TryGetValue(type, out var sub))
        {
            ItemUnlockManager.Instance.UnregisterSkillStream(type, sub);
            sub.Dispose();
            disposables.Remove(sub);
            _skillStreams.Remove(type);
        }

        _activeSkills.Remove(type);
        ResetToDefaultAndReapplyAll();
    }
    #endregion

    #region Switch登録
    /// <summary>
    /// Starts the slot immediately and restarts it on every lock or unlock message for
    /// triggerSkill, with each restart held in _switchDisposables until destroy.
    /// </summary>
    protected void RegisterSwitch(
        SkillType triggerSkill,
        Func<IObservable<UniRx.Unit>> lockedStream,
        Func<IObservable<UniRx.Unit>> unlockedStream)
    {
        RestartSwitchableStream(triggerSkill, lockedStream, unlockedStream);

        MessageBroker.Default.Receive<ItemUnlockManager.SkillUnlockEvent>()
            .Where(e => e.Type == triggerSkill)
            .Subscribe(e =>
            {
                Debug.Log($"[RegisterSwitch] {triggerSkill} -> {(e.IsUnlocked ? "UNLOCK" : "LOCK")}");
                RestartSwitchableStream(triggerSkill, lockedStream, unlockedStream);
            })


            .AddTo(_switchDisposables);
    }
    private void RestartSwitchableStream(
    SkillType triggerSkill,
    Func<IObservable<UniRx.Unit>> lockedStream,
    Func<IObservable<UniRx.Unit>> unlockedStream)
    {
        // 再起動前に既存のストリームを停止
        StopSkillStream(triggerSkill);

        // 次フレームに切り替え
        Observable.NextFrame()
            .Subscribe(_ =>
            {
                // Unlock state is read when the next-frame callback runs, so a change made later
                // in the same frame still selects the matching factory.
                var streamFactory = ItemUnlockManager.Instance.IsSkillUnlocked(triggerSkill)
                                    ? unlockedStream
                                    : lockedStream;
                StartSwitchableSkillStream(triggerSkill, streamFactory);
            })
            .AddTo(_switchDisposables);
    }

    #endregion

    #region 最初に当てるスナップショットを作る
    /// <summary>
    /// The default stream is empty and completes at once; subclasses return longer-lived streams
    /// for skills that have lasting effects.
    /// </summary>
    protected virtual IObservable<UniRx.Unit> CreateSkillStream(SkillType type) => Observable.Empty<UniRx.Unit>();
    protected virtual SkillSnapshot CreateSnapshot(SkillType type) => new SkillSnapshot();
    #endregion

    #region 適応方法を記載する
    protected virtual void ApplySnapshot(SkillType type, SkillSnapshot snapshot) { }

    #endregion

    public struct SkillSnapshot
    {
        public Vector3 Scale;
        public float Speed;
        public int MaxGauge;
        public int BaseAttack;
        public float invincibleTime;
        public int optionBulletCount;
        public int PlayerBulletCount;

    }
}
