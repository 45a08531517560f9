/*
 * Drives one slide-to-confirm button on the result and pause screens. While the game is in the
 * result state or paused, Update streams read the move input: SetValueSlide picks which button the
 * stick points at (setType), and every button whose own sliderType matches fills its image, while
 * the others drain. The sliderType chosen in the Inspector decides what a full slider does:
 * restart the run, open config, reload the scene, or unpause. PlayerManager's gameState and
 * GamePause are the shared state, and changes to them reset the fill.
 */
using DG.Tweening;
using KanKikuchi.AudioManager;
using AudioManager = KanKikuchi.AudioManager;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
public class GameRestertButton : MonoBehaviour
{
    public enum SliderType
    {
        restart, config, nextLevel, returnTitle, pauseOff, newtrall
    }

    GameAction action;

    [SerializeField]
    private float slider;

    [SerializeField]
    private SliderType sliderType;

    [SerializeField]
    private SliderType setType;

    [SerializeField]
    private Image image;

    [SerializeField]
    private Image fadeImage;

    [SerializeField]
    private Image grayOutImage;

    // Start is called before the first frame update
    void Start()
    {
        slider = 0;
        setType = SliderType.newtrall;

        action = AudioManager.SingletonMonoBehaviour<GameAction>.Instance;
        // Whenever gameState changes and the filter passes, the fill and the selection go back to
        // empty, so a new result or pause screen starts from zero.
        this.ObserveEveryValueChanged(_ =>
        AudioManager.SingletonMonoBehaviour<PlayerManager>.Instance.gameState.Value)
            .Where(a=> a != PlayerManager.GameState.result|| !AudioManager.SingletonMonoBehaviour<PlayerManager>.Instance.GamePause)
            .Subscribe(_ =>
        {
            slider = 0;
            image.fillAmount = 0;
            setType = SliderType.newtrall;
        }).AddTo(this.gameObject);

        // Releasing the stick makes every button neutral, so any partial fill drains back down.
        this.UpdateAsObservable()
            .Where(_ => AudioManager.SingletonMonoBehaviour<PlayerManager>.Instance.gameState.Value == PlayerManager.GameState.result
            || AudioManager.SingletonMonoBehaviour<PlayerManager>.Instance.GamePause)
            .Where(_ => !action._moveAction.IsPressed())
            .Subscribe(_ =>
            {
                setType = SliderType.newtrall;
            }).AddTo(this.gameObject);

        // Each frame the stick is held, its direction is passed on so this button can decide
        // whether it is the one selected.
        this.UpdateAsObservable()
            .Where(_ => AudioManager.SingletonMonoBehaviour<PlayerManager>.Instance.gameState.Value == PlayerManager.GameState.result
            || AudioManager.SingletonMonoBehaviour<PlayerManager>.Instance.GamePause)
            .Where(_ => this.gameObject.activeSelf)
            .Where(_ => action._moveAction.IsPressed())
            .Subscribe(_ =>
            {
                SetValueSlide(action._moveAction.ReadValue<Vector2>().x, action._moveAction.ReadValue<Vector2>().y);
            }).AddTo(this.gameObject);

        // Once slider reaches 1 this stream stops, so a full slider stays full until a reset
        // elsewhere sets it back to 0.
        this.UpdateAsObservable()
            .Where(_ => AudioManager.SingletonMonoBehaviour<PlayerManager>.Instance.gameState.Value == PlayerManager.GameState.result
            || AudioManager.SingletonMonoBehaviour<PlayerManager>.Instance.GamePause)
            .Where(_ => slider < 1)
            .Subscribe(_ =>
            {
                if (setType == sliderType)
                {
                    // Fills at 1 per second and drains at 1.2 per second. Holding for 1 s fills
                    // the button; a half fill of 0.5 drains in about 0.42 s after release.
                    slider += Time.deltaTime;
                }
                else
                {
                    slider -= Time.deltaTime * 1.2f;
                }
                slider = Mathf.Clamp(slider, 0f, 1f);

                image.fillAmount = slider;
            }).AddTo(this.gameObject);
        // Each case attaches the action that runs once, when the slider value changes to exactly
        // 1; the Clamp above makes 1 reachable.
        switch (sliderType)
        {
            case SliderType.restart:
                this.ObserveEveryValueChanged(_ => slider)
                    .Where(a => a == 1)
                    .Subscribe(_ =>
                    {
                        AudioManager.SingletonMonoBehaviour<PlayerManager>.Instance.gameRestart.Value = true;
                        ItemUnlockManager.Instance.LockAllSkills();
                        // Leaving the result state also triggers the reset subscription above,
                        // which empties this button.
                        AudioManager.SingletonMonoBehaviour<PlayerManager>.Instance.gameState.Value = PlayerManager.GameState.skillSelect;
                    }).AddTo(this.gameObject);
                break;
            case SliderType.config:
                this.ObserveEveryValueChanged(_ => slider)
                    .Where(a => a == 1)
                    .Subscribe(_ =>
                    {
                        AudioManager.SingletonMonoBehaviour<PlayerManager>.Instance.gameConfig.Value = true;
                    }).AddTo(this.gameObject);
                // When config closes (gameConfig turns false), the slider restarts from 0 so the
                // button can be used again.
                this
                    .ObserveEveryValueChanged(_ => AudioManager.SingletonMonoBehaviour<PlayerManager>.Instance.gameConfig.Value)
                    .Where(a => a == false)
                    .Subscribe(_ =>
                    {
                        slider = 0;
                    }).AddTo(this.gameObject);
                break;
            case SliderType.returnTitle:
                this.ObserveEveryValueChanged(_ => slider)
                    .Where(a => a == 1)
                    .Subscribe(_ =>
                    {
                        // The screen fades to opaque over 1 s while the BGM fades out over 1 s;
                        // the active scene is reloaded only once the music fade completes.
                        fadeImage.DOFade(1, 1);
                        BGMManager.Instance.FadeOut(1, () =>
                        {
                            UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
                        });
                    }).AddTo(this.gameObject);
                break;
            case SliderType.pauseOff:
                // Both branches clear the fill; only the gray overlay differs, hidden while paused
                // and shown otherwise.
                this.ObserveEveryValueChanged(_ => AudioManager.SingletonMonoBehaviour<PlayerManager>.Instance.GamePause)
                    .Subscribe(a =>
                    {
                        if(a == true)
                        {
                            grayOutImage.enabled = false;
                            slider = 0;
                            image.fillAmount = 0;
                        }
                        else
                        {
                            grayOutImage.enabled = true;
                            slider = 0;
                            image.fillAmount = 0;
                        }
                    }).AddTo(this.gameObject);
                this.ObserveEveryValueChanged(_ => slider)
                    .Where(a => a == 1)
                    .Subscribe(_ =>
                    {
                        // Unpausing restores the speed kept in valuedSpeedGameSpeed before
                        // clearing the pause flag.
                        AudioManager.SingletonMonoBehaviour<PlayerManager>.Instance.gameSpeed = AudioManager.SingletonMonoBehaviour<PlayerManager>.Instance.valuedSpeedGameSpeed;
                        AudioManager.SingletonMonoBehaviour<PlayerManager>.Instance.GamePause = false;
                    }).AddTo(this.gameObject);
                break;
            // nextLevel can be selected through SetValueSlide but has no action bound to a full
            // slider.
            case SliderType.nextLevel:
                break;
        }

    }

    /// <summary>
    /// Maps a stick direction onto a selection: a component past ±0.9 selects the button for that
    /// direction, but only on the instance whose sliderType matches. For example, x = 0.95 on the
    /// nextLevel button selects it unless takeDownCount equals gameMaxTake or the game is over. The
    /// method changes only setType; the Update stream in Start does the filling.
    /// </summary>
    public void SetValueSlide(float x = 0, float y = 0)
    {
        if (0.9f < x && sliderType == SliderType.nextLevel)
        {
            if (AudioManager.SingletonMonoBehaviour<PlayerManager>.Instance.takeDownCount.Value == AudioManager.SingletonMonoBehaviour<PlayerManager>.Instance.gameMaxTake.Value)
            {
                return;
            }
            if(AudioManager.SingletonMonoBehaviour<PlayerManager>.Instance.gameOver.Value)
            {
                return;
            }
            setType = SliderType.nextLevel;
        }
        if (0.9f < x && sliderType == SliderType.pauseOff)
        {
            // The unpause button can be selected only while the game is actually paused.
            if(!AudioManager.SingletonMonoBehaviour<PlayerManager>.Instance.GamePause)
            {
                return;
            }
            setType = SliderType.pauseOff;
        }

        if (x < -0.9f && sliderType == SliderType.restart)
            setType = SliderType.restart;

        if (0.9f < y && sliderType == SliderType.config)
            setType = SliderType.config;

        if (y < -0.9f && sliderType == SliderType.returnTitle)
            setType = SliderType.returnTitle;

        // A centered stick clears the selection even when the input is still reported as pressed.
        if (x == 0 && y == 0)
            setType = SliderType.newtrall;

        slider = Mathf.Clamp(slider, 0f, 1f);
    }
}
