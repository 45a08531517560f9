/*
 * Binds one volume slider to one exposed AudioMixer parameter and keeps its value in PlayerPrefs,
 * with the serialized config choosing BGM, SFX or master. Awake loads the saved value, or a
 * default, into both the slider and the mixer. Start then watches the slider, and SetValue applies
 * and saves each change, converting the 0..1 slider value to decibels.
 */
using KanKikuchi.AudioManager;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class GameOptionConfig : MonoBehaviour
{
    public enum Config
    {
        BGM,
        SFX,
        Master
    }
    [SerializeField]
    public AudioMixer mixer;
    [SerializeField]
    private Slider slider;
    [SerializeField]
    private Config config;
    /// <summary>
    /// Overwritten in Awake by the saved or default volume.
    /// </summary>
    [SerializeField]
    private float baseValue;
    private void Awake()
    {
        slider.minValue = 0;
        slider.maxValue = 1;
        // Each string is both the PlayerPrefs key and the mixer parameter name. The SFX entry uses
        // SE.
        switch (config)
        {
            case Config.BGM:
                baseValue = PlayerPrefs.GetFloat("BGM", 0.35f);
                slider.value = baseValue;
                mixer.SetFloat("BGM", ConvertVolumeToDb(baseValue));
                break;
            case Config.SFX:
                baseValue = PlayerPrefs.GetFloat("SE", 0.25f);
                slider.value = baseValue;
                mixer.SetFloat("SE", ConvertVolumeToDb(baseValue));
                break;
            case Config.Master:
                baseValue = PlayerPrefs.GetFloat("MASTER", 0.5f);
                slider.value = baseValue;
                mixer.SetFloat("MASTER", ConvertVolumeToDb(baseValue));
                break;

        }

    }
    void Start()
    {
        // Skip(1) drops the first emission, which is the value already applied in Awake, so
        // loading neither plays the SFX sample nor rewrites prefs.
        this.ObserveEveryValueChanged(_ => slider.value)
            .Skip(1)
            .Subscribe(a =>
            {
                SetValue(a);
            })
            .AddTo(this.gameObject);
    }
    public void SetValue(float value)
    {
        switch (config)
        {
            case Config.BGM:
                mixer.SetFloat("BGM", ConvertVolumeToDb(value));
                PlayerPrefs.SetFloat("BGM", value);
                break;
            case Config.SFX:
                mixer.SetFloat("SE", ConvertVolumeToDb(value));
                // Plays a sample so the new effects level can be heard.
                SingletonMonoBehaviour<SEManager>.Instance.Play("SE/ThreeWay", 0.35f, 0f, 1f, false, null);
                PlayerPrefs.SetFloat("SE", value);
                break;
            case Config.Master:
                mixer.SetFloat("MASTER", ConvertVolumeToDb(value));
                PlayerPrefs.SetFloat("MASTER", value);
                break;

        }
    }
    /// <summary>
    /// Example: 0.5 gives 20 * log10(0.5) ≈ -6.02 dB. A value of 0 gives negative infinity, which
    /// the final clamp turns into -80 dB.
    /// </summary>
    public float ConvertVolumeToDb(float volume)
    {
        // 音量値を0-1の範囲にクランプしてからdB変換
        float clampedVolume = Mathf.Clamp(volume, 0f, 1f);
        float db = Mathf.Log10(clampedVolume) * 20f;

        // AudioMixerの有効範囲内にクランプ（AudioMixerの一般的な範囲：-80dB ～ 0dB）
        return Mathf.Clamp(db, -80f, 0f);
    }
}
