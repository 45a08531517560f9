/*
 * Holds the settings a sound player needs as inspector fields, each with a plain get/set property,
 * and leaves playback to subclasses. Start calls Play only when auto-play is on, so a subclass
 * that overrides Start must call the base to keep that behaviour.
 */
using UnityEngine;

/// <summary>
/// サウンドプレイヤー共通情報を格納するクラス
/// 継承先でPlayメソッドを実装
/// </summary>
public abstract class AudioAssistant : MonoBehaviour
{
    #region アクセサプロパティ

    [SerializeField]
    protected AudioClip _audioClip;

    public AudioClip AudioClip
    {
        get { return _audioClip; }
        set { _audioClip = value; }
    }

    [SerializeField]
    protected bool _isAutoPlay;

    public bool IsAutoPlay
    {
        get { return _isAutoPlay; }
        set { _isAutoPlay = value; }
    }

    /// <summary>
    /// Volume rate and pitch default to 1, and delay and fade-in default to 0.
    /// </summary>
    [SerializeField]
    protected float _volumeRate = 1;

    public float VolumeRate
    {
        get { return _volumeRate; }
        set { _volumeRate = value; }
    }

    [SerializeField]
    protected float _delay;

    public float Delay
    {
        get { return _delay; }
        set { _delay = value; }
    }

    [SerializeField]
    protected float _pitch = 1;

    public float Pitch
    {
        get { return _pitch; }
        set { _pitch = value; }
    }
    [SerializeField]
    protected float _fadeInDuration;

    public float FadeInDuration
    {
        get { return _fadeInDuration; }
        set { _fadeInDuration = value; }
    }
    #endregion

    /// <summary>
    /// 音楽を再生する処理
    /// 継承先で必ず実装する
    /// </summary>
    public abstract void Play();

    /// <summary>
    /// 自動再生が有効な時は音楽を再生
    /// </summary>
    protected virtual void Start()
    {
        if (_isAutoPlay)
            Play();
    }
}
