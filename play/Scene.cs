// The game's one scene, built in code in place of Unity's scene file: each object the scripts expect, with its
// components, inspector values and references. Prefabs are inactive template objects; assets are made with plain values.
using System;
using System.Reflection;
using UniRx;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

public static partial class Scene
{
    /// <summary>Builds the scene; registered with the engine at the start, so SceneManager.LoadScene builds it again.</summary>
    public static void Build()
    {
        Core();
        Title();      // issue 4: title, menus, records, options
        KeyConfig();  // issue 5: key config in the options panel
        Skills();     // issue 6: skill pick and SkillDatabase
        Player();     // issue 7: player, bullets, OverDrive, turrets
        Enemies();    // issue 8: waves and the boss
        Parry();      // issue 9: parry, shield and impact
        Energy();     // issue 10: energy drops and power-ups
        Rounds();     // issue 11: READY, timer, pause, result
    }

    // Each part of the scene lives in its own file (Scene.<Part>.cs).
    static partial void Title();
    static partial void KeyConfig();
    static partial void Skills();
    static partial void Player();
    static partial void Enemies();
    static partial void Parry();
    static partial void Energy();
    static partial void Rounds();

    public static Camera camera;
    /// <summary>The game's AudioMixer with its exposed floats "BGM", "SE", "MASTER" and "BGMLowPass".</summary>
    public static AudioMixer mixer;
    /// <summary>The global post-processing volume: DepthOfField, Vignette, ColorAdjustments.</summary>
    public static Volume volume;

    static void Core()
    {
        var cam = New("Main Camera");
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0, 0, -10);
        camera = Add<Camera>(cam, new { orthographic = true, orthographicSize = 5f });

        var pm = Add<PlayerManager>(New("PlayerManager"));
        pm.gameState.Value = PlayerManager.GameState.title;
        pm.baseAttack.Value = 100;
        pm.damage.Value = 1;
        pm.speed.Value = 5;
        pm.playerBulletCount.Value = 1;
        pm.optionBulletCount.Value = 2;
        pm.collectDistance.Value = 1.5f;
        pm.odDistance.Value = 3f;
        pm.chargeTime.Value = 1f;
        pm.chargeTimeBoostMulty.Value = 0.1f;
        pm.ODTime.Value = 5f;
        pm.invincibleTime.Value = 1f;
        pm.tarretLimit.Value = 0;
        pm.bulletAngle.Value = 0f;
        pm.BaseMat = new Material(Shader.Find("Sprites/Default"));
        pm.userData = new UserData();

        var input = Add<PlayerInput>(New("GameAction"));
        input.actions = Actions();
        input.camera = camera;
        Add<GameAction>(input.gameObject, new { playerInput = input });

        var em = Add<EnemyManager>(New("EnemyManager"), new
        {
            hp = 10, enemyCreateCount = 5, enemyCreateDuration = 0.5f, enemyWaveCreateWait = 3f,
            enemyMoveSpeed = 1f, enemyShotWait = 1f, enemyShotSpeed = 5f, shotCount = 3, shotAngle = 60, shotRepeat = 1, rotDuration = 1f,
        });
        em.enemyMaxLevel.Value = 5;

        var system = New("GameSystem");
        Add<GameSystemManager>(system);
        Add<GameLevelSetter>(system);
        Add<SaveManager>(system);

        mixer = Asset<AudioMixer>("GameMixer");
        mixer.AddExposedParameter("BGM", 0f);
        mixer.AddExposedParameter("SE", 0f);
        mixer.AddExposedParameter("MASTER", 0f);
        mixer.AddExposedParameter("BGMLowPass", 22000f);
        Add<GameReset>(system, new { mixer });

        volume = Add<Volume>(New("Global Volume"));
        volume.profile = new VolumeProfile();
        volume.profile.Add<DepthOfField>(true).mode.value = DepthOfFieldMode.Bokeh;
        volume.profile.Add<Vignette>(true);
        volume.profile.Add<ColorAdjustments>(true);

        var events = New("EventSystem");
        Add<EventSystem>(events);
        Add<InputSystemUIInputModule>(events);
        var canvas = Canvas("Canvas");
        var slider = Add<Slider>(NewUI("FocusSlider", canvas, 0, -360, 300, 20), new { minValue = 0f, maxValue = 10f });
        Add<SetValue>(New("DepthSetting"), new { volume, slider });
    }

    /// <summary>The input actions asset of the PlayerInput: map "Action" (KeyBindingDisplay2's name) with Move, Fire, Parry
    /// and Pause, schemes "Keyboard&Mouse" and "GamePad".</summary>
    internal static InputActionAsset Actions()
    {
        var asset = ScriptableObject.CreateInstance<InputActionAsset>();
        var map = asset.AddActionMap("Action");
        var move = map.AddAction("Move", InputActionType.Value);
        move.AddCompositeBinding("2DVector")
            .With("Up", "<Keyboard>/w", "Keyboard&Mouse").With("Left", "<Keyboard>/a", "Keyboard&Mouse")
            .With("Down", "<Keyboard>/s", "Keyboard&Mouse").With("Right", "<Keyboard>/d", "Keyboard&Mouse");
        move.ChangeBinding(0).WithGroup("Keyboard&Mouse");
        move.AddBinding("<Gamepad>/leftStick").WithGroup("GamePad");
        move.AddBinding("<Gamepad>/dpad").WithGroup("GamePad");
        map.AddAction("Fire").AddBinding("<Mouse>/leftButton").WithGroup("Keyboard&Mouse");
        map.FindAction("Fire").AddBinding("<Gamepad>/buttonSouth").WithGroup("GamePad");
        map.AddAction("Parry").AddBinding("<Mouse>/rightButton").WithGroup("Keyboard&Mouse");
        map.FindAction("Parry").AddBinding("<Gamepad>/rightShoulder").WithGroup("GamePad");
        map.AddAction("Pause").AddBinding("<Keyboard>/escape").WithGroup("Keyboard&Mouse");
        map.FindAction("Pause").AddBinding("<Gamepad>/start").WithGroup("GamePad");
        asset.AddControlScheme("Keyboard&Mouse");
        asset.AddControlScheme("GamePad");
        return asset;
    }

    // ----- building blocks -----

    public static GameObject New(string name, Transform parent = null, bool active = true)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        if (!active) go.SetActive(false);
        return go;
    }

    /// <summary>A UI object: RectTransform at (x, y) from its parent's centre, w by h pixels.</summary>
    public static GameObject NewUI(string name, Transform parent, float x = 0, float y = 0, float w = 100, float h = 100, bool active = true)
    {
        var go = new GameObject(name, typeof(RectTransform));
        var rt = (RectTransform)go.transform;
        rt.SetParent(parent, false);
        rt.sizeDelta = new Vector2(w, h);
        rt.anchoredPosition = new Vector2(x, y);
        if (!active) go.SetActive(false);
        return go;
    }

    /// <summary>A screen-space canvas covering the 1280x800 screen.</summary>
    public static Transform Canvas(string name)
    {
        var go = new GameObject(name, typeof(RectTransform));
        var rt = (RectTransform)go.transform;
        rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.sizeDelta = Vector2.zero;
        rt.anchoredPosition = Vector2.zero;
        go.AddComponent<Canvas>();
        return rt;
    }

    /// <summary>Adds a component and sets its inspector values (fields or properties, private ones too) from an anonymous object.</summary>
    public static T Add<T>(GameObject go, object values = null) where T : Component
    {
        var c = go.AddComponent<T>();
        if (values != null) Set(c, values);
        return c;
    }

    public static T Asset<T>(string name, object values = null) where T : ScriptableObject
    {
        var a = ScriptableObject.CreateInstance<T>();
        a.name = name;
        if (values != null) Set(a, values);
        return a;
    }

    public static void Set(object target, object values)
    {
        foreach (var p in values.GetType().GetProperties()) Set(target, p.Name, p.GetValue(values));
    }

    public static void Set(object target, string member, object value)
    {
        const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(member, all | BindingFlags.DeclaredOnly);
            if (f != null) { f.SetValue(target, Convert(value, f.FieldType)); return; }
            var p = t.GetProperty(member, all | BindingFlags.DeclaredOnly);
            if (p != null && p.CanWrite) { p.SetValue(target, Convert(value, p.PropertyType)); return; }
        }
        throw new MissingMemberException(target.GetType().Name, member);
    }

    static object Convert(object value, Type type)
    {
        if (value == null || type.IsInstanceOfType(value)) return value;
        if (type.IsArray && value is Array a)
        {
            var r = Array.CreateInstance(type.GetElementType(), a.Length);
            for (int i = 0; i < a.Length; i++) r.SetValue(Convert(a.GetValue(i), type.GetElementType()), i);
            return r;
        }
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(ReactiveProperty<>))
            return Activator.CreateInstance(type, Convert(value, type.GetGenericArguments()[0]));
        if (type.IsEnum) return Enum.ToObject(type, value);
        return System.Convert.ChangeType(value, type);
    }
}
