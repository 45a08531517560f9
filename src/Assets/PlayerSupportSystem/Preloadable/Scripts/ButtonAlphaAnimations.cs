using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using KanKikuchi.AudioManager;

/// <summary>
/// Fades a list of buttons in and out on game state changes, staggered per button. Buttons stay
/// non-interactable until the fade-in finishes.
/// </summary>
public class ButtonAlphaAnimations : MonoBehaviour
{
    private PlayerManager playerManager;

    // 外からアニメーションをさせたいボタンの配列（UIオブジェクト）
    [SerializeField]
    private List<Button> buttons;

    // 開くアニメーションを実行するゲームの状態
    [SerializeField]
    private PlayerManager.GameState openState;

    // 閉じるアニメーションを実行するゲームの状態
    [SerializeField]
    private PlayerManager.GameState closeState;

    // ボタン間のアニメーションの時間差（ディレイ）
    [SerializeField]
    private float delay = 0.05f;

    // 各ボタンのアニメーションの継続時間
    [SerializeField]
    private float duration = 0.3f;

    // 状態変更の間にスキップするフレーム数
    [SerializeField]
    private int delayFrame = 1;

    // アニメーションの加速度・減速度の設定
    [SerializeField]
    private Ease ease = Ease.OutQuad;

    private Sequence currentSequence;

    [ContextMenu("Test Open")]
    private void TestOpen()
    {
        PlayOpenAnimation();
    }

    [ContextMenu("Test Close")]
    private void TestClose()
    {
        PlayCloseAnimation();
    }

    private void Start()
    {
        playerManager = SingletonMonoBehaviour<PlayerManager>.Instance;

        // Each ObserveEveryValueChanged also emits the current state when subscribed, so the
        // matching animation can run on the first frame.
        this.ObserveEveryValueChanged(_ => playerManager.gameState.Value)
            .Where(state => state == openState)
            .Subscribe(_ => PlayOpenAnimation())
            .AddTo(this);

        // Any state other than openState and closeState fades the buttons out after delayFrame
        // frames. closeState hides them at once instead.
        this.ObserveEveryValueChanged(_ => playerManager.gameState.Value)
            .Where(state => state != openState && state != closeState)
            .DelayFrame(delayFrame)
            .Subscribe(_ => PlayCloseAnimation())
            .AddTo(this);

        this.ObserveEveryValueChanged(_ => playerManager.gameState.Value)
        .Where(state => state == closeState)
        .Subscribe(_ => PlayInstantCloseAnimation())
        .AddTo(this);
    }

    public void PlayOpenAnimation()
    {
        KillCurrentSequence();
        currentSequence = DOTween.Sequence();

        for (int i = 0; i < buttons.Count; i++)
        {
            int index = i;
            var button = buttons[i];
            var image = button.GetComponent<Image>();
            var text = button.GetComponentInChildren<TextMeshProUGUI>();

            // A button without an Image is skipped entirely and is never activated.
            if (image == null) continue;

            button.gameObject.SetActive(true);
            // Kept non-interactable until OnComplete re-enables it.
            button.enabled = false;
            image.color = new Color(image.color.r, image.color.g, image.color.b, 0f);
            if (text != null)
            {
                text.color = new Color(text.color.r, text.color.g, text.color.b, 0f);
            }

            // Staggered start: with delay 0.05 and duration 0.3, the fourth button (index 3)
            // starts at 0.15s and the sequence ends at 0.45s. Text alpha copies the image alpha on
            // each update.
            var seq = image.DOFade(1f, duration)
                .SetEase(ease)
                .SetDelay(delay * index)
                .OnUpdate(() =>
                {
                    if (text != null)
                    {
                        text.color = new Color(text.color.r, text.color.g, text.color.b, image.color.a);
                    }
                });

            // Joined so OnComplete waits for the last button.
            currentSequence.Join(seq);
        }

        currentSequence.OnComplete(() =>
        {
            foreach (var button in buttons)
            {
                if (button != null)
                {
                    button.enabled = true;

                    var img = button.GetComponent<Image>();

                    if (img != null)
                    {
                        // Overwrites the tint, so every image ends pure white whatever its colour
                        // was before.
                        img.color = Color.white;
                    }
                }
            }
             // アニメーション完了後、フォーカスを再設定
              GamepadFocusManager focusManager = SingletonMonoBehaviour<GamepadFocusManager>.Instance;
              if (focusManager != null)
            {
                focusManager.ForceRestore();
            }
        });
    }

    public void PlayCloseAnimation()
    {
        KillCurrentSequence();
        currentSequence = DOTween.Sequence();

        for (int i = 0; i < buttons.Count; i++)
        {
            int index = i;
            var button = buttons[i];
            var image = button.GetComponent<Image>();
            var text = button.GetComponentInChildren<TextMeshProUGUI>();

            if (image == null) continue;
            button.enabled = false;
            var seq = image.DOFade(0f, duration)
                .SetEase(ease)
                .SetDelay(delay * index)
                .OnUpdate(() =>
                {
                    if (text != null)
                        text.color = new Color(text.color.r, text.color.g, text.color.b, image.color.a);
                });

            currentSequence.Join(seq);
        }

        currentSequence.OnComplete(() =>
        {
            foreach (var button in buttons)
            {
                if (button != null)
                {
                    // Objects are deactivated only here, so a close that is killed first leaves
                    // them active.
                    button.gameObject.SetActive(false);
                }
            }
             // アニメーション完了後、フォーカスを再設定
            GamepadFocusManager focusManager = SingletonMonoBehaviour<GamepadFocusManager>.Instance;
            if (focusManager != null)
            {
                focusManager.ForceRestore();
            }
        });
    }

       public void PlayInstantCloseAnimation()
    {
        // Unlike the animated paths, this does not restore focus.
        KillCurrentSequence();

        foreach (var button in buttons)
        {
             if (button != null)
             {
                button.enabled = false;
                button.gameObject.SetActive(false);
             }
        }
    }

    /// <summary>
    /// Jumps straight to the fully open state, with no tweening and no focus restore.
    /// </summary>
    public void SkipAlphaAnimation()
    {
        KillCurrentSequence();

        foreach (var button in buttons)
        {
            if (button == null) continue;

            button.gameObject.SetActive(true);
            button.enabled = true;

            var image = button.GetComponent<Image>();
            if (image != null)
            {
                image.color = Color.white;
            }

            var text = button.GetComponentInChildren<TextMeshProUGUI>();
            if (text != null)
            {
                text.color = new Color(text.color.r, text.color.g, text.color.b, 1f);
            }
        }
    }

    private void KillCurrentSequence()
    {
        // Kill does not run OnComplete, so a killed open leaves its buttons disabled until another
        // animation or SkipAlphaAnimation runs.
        currentSequence?.Kill();
        currentSequence = null;
    }
}
