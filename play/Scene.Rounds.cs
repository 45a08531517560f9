// Issue 11: rounds, timer, pause and result (FILES.md group H): the battle clock, the limit-timer gauge, the READY/GO
// and ROUND banners with the GameStarter, the pause panel, the result screen and the hold-direction gauges.
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scene
{
    static partial void Rounds()
    {
        // Battle clock, pause, limit timer → game over. Built before GamePauseUI: on Pause its DOTween.PauseAll must run
        // before the pause panel starts its fade, or the fade would be paused with the rest.
        Add<GameTimerSet>(New("GameTimer"), new { mixer });

        // HUD: the limit-timer gauge (its material's _Slider is the fill the shader draws).
        var hud = Canvas("RoundHUD");
        var gaugeMat = new Material(Shader.Find("UI/LimitTimerGauge")) { name = "LimitTimerGaugeMat" };
        var gaugeGo = NewUI("LimitTimerGauge", hud, 0, 370, 600, 16);
        Add<Image>(gaugeGo, new { material = gaugeMat });
        var sliderSet = Add<LimitTimerSliderSet>(gaugeGo, new { material = gaugeMat, duration = 1f, set = false });
        var player = Object.FindObjectOfType<NewPlayerControler>();
        if (player != null) Set(player, "sliderSet", sliderSet);

        // Banners, active at load (their Start subscribes); each hides itself when its animation is done.
        var banners = Canvas("BannerCanvas");
        Add<AnimationStopper>(banners.gameObject);
        var frameGo = NewUI("ReadyFrame", banners, 0, 0, 1280, 180);
        frameGo.transform.localScale = new Vector3(0, 1, 1);
        var frameImage = Add<Image>(frameGo);
        var starter = Add<GameStarter>(frameGo);
        starter.enabled = false; // an enabled GameStarter sets battle on any disable: armed by the Frame at battleStart
        Add<RADYLOGOAnimation>(frameGo, new
        {
            objType = RADYLOGOAnimation.AnimationObj.Frame, rect = (RectTransform)frameGo.transform, image = frameImage,
            mat = new Material(Shader.Find("UI/BreakFrame")) { name = "BreakFrameMat" }, gameStarter = starter,
            duraition = 0.5f, wait = 1.6f, startPivot = new Vector2(0, 0.5f), nextPivot = new Vector2(1, 0.5f), ease = Ease.OutQuart,
        });

        var readyGo = NewUI("ReadyText", banners, 0, 0, 1280, 180);
        Add<RADYLOGOAnimation>(readyGo, new
        {
            objType = RADYLOGOAnimation.AnimationObj.Text, text = RoundText(readyGo, ""), rect = (RectTransform)readyGo.transform,
            SEOn = true, offset = 40f, nextOffset = 10f, duraition = 0.5f, startChar = -20f, wait = 0.5f,
            fontSize = 120f, fontSizeNext = 140f, ease = Ease.OutQuart,
        });

        var stanGo = NewUI("StanText", banners, 0, 120, 1280, 220);
        var stanBg = Add<Image>(NewUI("StanTextBG", stanGo.transform, 0, 0, 1280, 220), new { type = Image.Type.Filled, fillMethod = Image.FillMethod.Horizontal, fillAmount = 0f });
        Add<RADYLOGOAnimation>(stanGo, new
        {
            objType = RADYLOGOAnimation.AnimationObj.StanText, text = RoundText(stanGo, ""), subText = RoundText(NewUI("StanSubText", stanGo.transform, 0, -80, 600, 60), "FIRE"),
            parrtButtonText = RoundText(NewUI("StanParryKey", stanGo.transform, 0, -130, 600, 50), ""),
            rect = (RectTransform)stanGo.transform, bgImage = stanBg, mask = Add<Mask>(stanGo),
            SEOn = true, offset = 20f, nextOffset = 10f, duraition = 0.4f, startChar = -20f, startLine = -60f, lineNext = 0f,
            wait = 0.3f, angle = -8f, height = 220f, ease = Ease.OutQuart,
        });

        // Pause panel: faded in while PM.GamePause; held keys drive it, so its texts let the pointer through to the title menu.
        var pauseCanvas = Canvas("PauseCanvas");
        var pausePanel = NewUI("PausePanel", pauseCanvas, 0, -140, 700, 300);
        var pauseGroup = Add<CanvasGroup>(pausePanel, new { alpha = 0f, blocksRaycasts = false });
        RoundText(NewUI("PauseTitle", pausePanel.transform, 0, 80, 600, 80), "PAUSE");
        RoundText(NewUI("PauseGuide", pausePanel.transform, 0, -40, 680, 120), "hold → RESUME\nhold ← RESTART / ↑ CONFIG / ↓ TITLE");
        Add<GamePauseUI>(pauseCanvas.gameObject, new { canvas = pauseGroup, rect = (RectTransform)pausePanel.transform, duration = 1f, ease = Ease.OutQuart });

        // Result screen: the BGCanvas instance fades in at result and then shows its entries, which count up.
        var resultCanvas = Canvas("ResultCanvas");
        var resultBg = NewUI("ResultBG", resultCanvas, 0, -140, 900, 560);
        var resultGroup = Add<CanvasGroup>(resultBg, new { alpha = 0f });
        RoundText(NewUI("ResultGuide", resultBg.transform, 0, -240, 880, 60), "hold ← RESTART / ↑ CONFIG / ↓ TITLE");
        var entries = new[]
        {
            ResultEntry(resultBg.transform, "ResultHeader", 180, GameResulteUI.ScoreType.hedder, "CLEAR", "GAME OVER", 0f),
            ResultEntry(resultBg.transform, "ResultTime", 70, GameResulteUI.ScoreType.time, "クリアタイム", "ボス残りHP", 0.2f),
            ResultEntry(resultBg.transform, "ResultHighRef", -30, GameResulteUI.ScoreType.highRef, "最速反応", "被弾ペナルティ", 0.4f),
            ResultEntry(resultBg.transform, "ResultHighSuccess", -130, GameResulteUI.ScoreType.highSucusses, "最大連続パリイ", "ミス", 0.6f),
        };
        Add<GameResulteUI>(resultBg, new
        {
            scoreType = GameResulteUI.ScoreType.BGCanvas, canvas = resultGroup, rect = (RectTransform)resultBg.transform,
            objects = new System.Collections.Generic.List<GameObject>(entries),
        });

        // Hold-direction gauges: they fill on the result screen and while paused (as GameRestertButton checks), so they
        // sit on their own canvas above both panels; an empty gauge shows nothing. The fade covers the screen on return to title.
        var gauges = Canvas("HoldGaugeCanvas");
        var fade = Add<Image>(NewUI("ScreenFade", gauges, 0, 0, 1280, 800), new { color = new Color(0, 0, 0, 0), raycastTarget = false });
        HoldGauge(gauges, "RestartGauge", -200, 0, GameRestertButton.SliderType.restart, fade);
        HoldGauge(gauges, "ConfigGauge", 0, 200, GameRestertButton.SliderType.config, fade);
        HoldGauge(gauges, "TitleGauge", 0, -200, GameRestertButton.SliderType.returnTitle, fade);
        var resume = HoldGauge(gauges, "ResumeGauge", 200, 0, GameRestertButton.SliderType.pauseOff, fade);
        var grayOut = Add<Image>(NewUI("ResumeGrayOut", resume.transform, 0, 0, 120, 120), new { color = new Color(0.3f, 0.3f, 0.3f, 0.6f), raycastTarget = false });
        Set(resume.GetComponent<GameRestertButton>(), "grayOutImage", grayOut);
    }

    static TextMeshProUGUI RoundText(GameObject go, string text) => Add<TextMeshProUGUI>(go, new { text });

    static GameObject ResultEntry(Transform parent, string name, float y, GameResulteUI.ScoreType type, string header, string gameOverHeader, float wait)
    {
        var go = NewUI(name, parent, 0, y, 800, 90, false);
        Add<GameResulteUI>(go, new
        {
            scoreType = type, text = RoundText(go, ""), hedderText = header, hedderGameOverText = gameOverHeader,
            duration = 1f, wait, TextOffset = 10f, baseOffset = -20f, ease = Ease.OutQuart,
        });
        return go;
    }

    static GameObject HoldGauge(Transform parent, string name, float x, float y, GameRestertButton.SliderType type, Image fade)
    {
        var go = NewUI(name, parent, x, y, 120, 120);
        var image = Add<Image>(go, new { type = Image.Type.Filled, fillMethod = Image.FillMethod.Radial360, fillAmount = 0f, raycastTarget = false });
        Add<GameRestertButton>(go, new { sliderType = type, image, fadeImage = fade });
        return go;
    }
}
