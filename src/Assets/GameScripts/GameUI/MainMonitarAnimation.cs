/*
 * Plays the monitor-opening effect on a copied lens material and switches the lens camera between
 * a render texture and screen output, following PlayerManager.gameState. monitarOpen runs
 * SetAnimation, which opens the material's _Rectangle and fades in _Lerp and two canvases, then
 * moves the game to skillSelect. battleStart sets the open values at once, and title restores the
 * render texture and hides the overlays.
 */
using System.Collections.Generic;
using System;
using KanKikuchi.AudioManager;
using UnityEngine.Rendering.Universal;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UniRx;

public class MainMonitarAnimation : MonoBehaviour
{
    private Sequence sequence;
    [SerializeField] private float duration;
    [SerializeField] private float lerp = 1f;
    [SerializeField] private float moveDuration;
    [SerializeField] private float delay;
    [SerializeField] private Ease ease;

    [SerializeField] private Material _MonitarMat;
    //pixelate用
    [SerializeField] private RawImage mainCameraTexture;
    //背景用
    [SerializeField] private Image bgImage;
    [SerializeField] private Image frameImage;
    [SerializeField] private Camera LensCamera;
    [SerializeField] private RenderTexture render;
    private PlayerManager playerManager;
    [SerializeField] private CanvasGroup scoreCanvas;
    [SerializeField] private CanvasGroup hagurumaCanvas;
    [SerializeField] private List<Camera> stackCameras;
    [SerializeField] private RectTransform gargeObj;
    public Vector2 rectangle;

    private void Awake() {

        // Falls back to the camera's own texture so the title handler can put it back after
        // TargetTextureRemove clears it.
        if(render == null) render = LensCamera.targetTexture;
        // Works on a copy so SetFloat and SetVector leave the shared material asset unchanged;
        // both images use this copy.
        _MonitarMat = Instantiate(_MonitarMat);

        mainCameraTexture.material = _MonitarMat;
        bgImage.material = _MonitarMat;
        this.playerManager = SingletonMonoBehaviour<PlayerManager>.Instance;

        //Lengが開くときに再生
        this.playerManager.gameState
            .ObserveEveryValueChanged(a => a.Value)
            .Where(a => a == PlayerManager.GameState.monitarOpen)
            .Subscribe(_ =>{
                SetAnimation();
                return;
            }).AddTo(this.gameObject);

        //カメラの前を明けるときにゲージも再生
        this.playerManager.gameState
            .ObserveEveryValueChanged(a => a.Value)
            .Where(a => a == PlayerManager.GameState.battleStart)
            .Subscribe(_ =>{
                gargeObj.DOAnchorPosY(-5f,0.5f).SetEase(Ease.InSine);
                return;
            }).AddTo(this.gameObject);
    }

    // Start is called before the first frame update
    void Start()
    {
        this.playerManager.gameState
            .ObserveEveryValueChanged(a => a.Value)
            .Where(a => a == PlayerManager.GameState.battleStart)
            .Subscribe(_ =>{
            TargetTextureRemove();
            bgImage.gameObject.SetActive(false);
                        //アニメーションが終わってからSetFloat
            _MonitarMat.SetVector("_Rectangle",new Vector2(rectangle.x,rectangle.y));
            _MonitarMat.SetFloat("_Lerp",lerp);
            scoreCanvas.alpha = lerp;
            hagurumaCanvas.alpha = lerp;

            }).AddTo(this.gameObject);
        this.playerManager.gameState
            .ObserveEveryValueChanged(a => a.Value)
            .Where(a => a == PlayerManager.GameState.title)
            .Subscribe(_ =>{
                LensCamera.targetTexture = render;
                bgImage.gameObject.SetActive(false);
                frameImage.fillAmount = 0;
                scoreCanvas.alpha = 0;
                hagurumaCanvas.alpha = 0;
                return;
            }).AddTo(this.gameObject);

    }

    private void OnEnable()
    {
        
    }
    //Animationをセット
    public  void SetAnimation(){
        var rate = 0f;
        var rectRate = 0f;
        var rectY = 0.005f;
        sequence = DOTween.Sequence();
        // Step one grows the y of _Rectangle from 0 to rectangle.y while x stays 0.005. After the
        // delay, x widens to rectangle.x in half of moveDuration with y held at 2. Join runs the
        // fade and gauge move alongside that step. With moveDuration 1, delay 0.5 and duration 2,
        // the widening ends at 2.0s and the sequence ends at 3.5s.
        sequence
        .Append(
            DOTween.To(() => rectRate, x => rectRate = x, rectangle.y,moveDuration)
            .SetEase(ease).OnUpdate(() => _MonitarMat.SetVector("_Rectangle",new Vector2(rectY, rectRate)))
        )
        .AppendInterval(delay)
        .Append(
            DOTween.To(() => rectY, x => rectY = x, rectangle.x,moveDuration / 2)
            .SetEase(ease).OnUpdate(() => _MonitarMat.SetVector("_Rectangle",new Vector2(rectY, 2)))
        )
        //レンズシェーダのハンドリング
        .Join(DOTween.To(() => rate, x => rate = x, lerp, duration)
            .SetEase(ease).OnUpdate(() => {
            // rate drives the shader lens blend and the alpha of both canvases together.
            _MonitarMat.SetFloat("_Lerp", rate);
            scoreCanvas.alpha = rate;
            hagurumaCanvas.alpha = rate;
            return;
            })
        )
        .Join(gargeObj.DOAnchorPosY(-5f,0.5f).SetEase(Ease.InSine))
        .OnComplete(() =>{
        TargetTextureRemove();
        bgImage.gameObject.SetActive(false);
        // Setting gameState notifies its observers, which hands control out of the opening.
        playerManager.gameState.Value = PlayerManager.GameState.skillSelect;

        });
    }

    public void TargetTextureRemove(){
        // With no target texture, the lens camera and every camera in its URP stack draw to the
        // screen instead of into render.
        LensCamera.targetTexture = null;
        var additionalCameteData = LensCamera.GetUniversalAdditionalCameraData();
            for (int i = 0; i < additionalCameteData.cameraStack.Count; i++){
                additionalCameteData.cameraStack[i].targetTexture = null;
            }
    }


    //StartのTargeTexture撤回の確認用
    [ContextMenu("PrivateMethod2")]
    public void test2(){
        // Puts the render texture back, for checking from the editor context menu.
        LensCamera.targetTexture = render;

    }
}
