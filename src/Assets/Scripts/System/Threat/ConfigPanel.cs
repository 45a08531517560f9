/*
 * Slides a config panel in from the left and back out whenever PlayerManager.gameConfig changes.
 * Start records the off-screen position, moves the panel there, subscribes to the flag and then
 * deactivates the panel. SetConfig only flips the flag, and the subscription calls OpenPanel or
 * ClosePanel, each of which restores gamepad focus when its tween ends.
 */
using System;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ConfigPanel : MonoBehaviour
{
    [SerializeField] EventSystem eventSystem;
    [SerializeField] GameObject obj;
    PlayerManager playerManager;
    [SerializeField]RectTransform rectTransform;
    Vector2 offScreenLeft;
    [SerializeField] InputRebinding inputRebinding;
    [SerializeField] KeyBindingDisplay2 bindingDisplay2;

    void Start()
    {
        //左の画面外
        offScreenLeft = new Vector2(-rectTransform.rect.width, rectTransform.anchoredPosition.y);
        //アニメ開始位置
        rectTransform.anchoredPosition = offScreenLeft;
        playerManager = KanKikuchi.AudioManager.SingletonMonoBehaviour<PlayerManager>.Instance;
        //購読はOnDestroyで自動的にDisposeされる
        playerManager.gameConfig
        .ObserveEveryValueChanged(a => a.Value).Subscribe(a =>
        {
            if (a)
            {
                OpenPanel();
            }
            else
            {
                ClosePanel();
            }
        }).AddTo(this.gameObject);
        this.gameObject.SetActive(false);
    }

    public void OpenPanel()
    {
        // The panel must be active before sliding in so that the movement can be seen.
        this.gameObject.SetActive(true);
        EventSystem.current.SetSelectedGameObject(null);
        Debug.Log("open");//bring in from off-screen left
        rectTransform.DOAnchorPosX(0, 0.6f).SetEase(Ease.InSine).OnComplete(
            () =>
            {
                KanKikuchi.AudioManager.SingletonMonoBehaviour<GamepadFocusManager>.Instance?.ForceRestore();
            }
            );

    }

    public void ClosePanel()
    {
        EventSystem.current.SetSelectedGameObject(null);
        //set final position
        rectTransform.DOAnchorPosX(offScreenLeft.x, 0.4f).SetEase(Ease.InSine).OnComplete(() =>
        {
            // Deactivated only after the slide-out ends, so the closing movement stays visible.
            this.gameObject.SetActive(false);
            KanKikuchi.AudioManager.SingletonMonoBehaviour<GamepadFocusManager>.Instance?.ForceRestore();
        });

    }

    /// <summary>
    /// Changes the flag only; opening and closing come from the subscription in Start.
    /// </summary>
    public void SetConfig(bool onoff)
    {
        playerManager.gameConfig.Value = onoff;
    }
}
