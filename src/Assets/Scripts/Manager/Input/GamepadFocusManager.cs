/*
 * Keeps UI focus in step with the active control scheme: each frame it polls the scheme name
 * reported by InputRebinding and reacts only when that name changes. Switching to "GamePad" waits
 * one frame, then focuses a usable Selectable under the mouse, or else the current selection or
 * the first usable entry of firstSelectedCandidates. Switching to any other scheme clears the
 * selection. A Selectable counts as usable only if it is active in the hierarchy, interactable and
 * has a navigation mode other than None.
 */
using KanKikuchi.AudioManager;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

public class GamepadFocusManager : SingletonMonoBehaviour<GamepadFocusManager>
{
    [SerializeField] InputRebinding inputRebinding;

    [Header("PAD接続時に優先順位順で選択するSelectable（Button/Slider/Toggle/Dropdownなど全部OK）")]
    [SerializeField] GameObject[] firstSelectedCandidates;

    /// <summary>
    /// Null-propagation makes this false when no InputRebinding is assigned or found.
    /// </summary>
    public bool IsGamepadActive => inputRebinding?.CurrentScheme == "GamePad";

    protected override void Awake()
    {
        base.Awake();
        // The scene search must run before the subscription below starts reading the reference.
        if (inputRebinding == null)
            inputRebinding = FindObjectOfType<InputRebinding>();

        // DistinctUntilChanged turns the per-frame poll into a change event; the first polled
        // value always passes, so OnSchemeChanged also runs once on the first update.
        Observable.EveryUpdate()
            .Select(_ => inputRebinding?.CurrentScheme ?? "Keyboard&Mouse")
            .DistinctUntilChanged()
            .Subscribe(OnSchemeChanged)
            .AddTo(this);
    }

    private void OnSchemeChanged(string scheme)
    {
        if (scheme == "GamePad")
        {

            // The hover reset is skipped during the first two seconds after a level loads.
            if (Time.timeSinceLevelLoad > 2f) ClearMouseHoverSafely();
            Observable.NextFrame().Subscribe(_ =>
            {
                var currentHover = GetCurrentMouseHoverObject();
                if (currentHover != null && IsValidSelectable(currentHover))
                {
                    EventSystem.current.SetSelectedGameObject(currentHover);
                }
                else
                {
                    RestoreFocus();
                }
            }).AddTo(this);
        }
        else
        {
            EventSystem.current?.SetSelectedGameObject(null);
        }
    }

    private void RestoreFocus()
    {
        if (EventSystem.current == null) return;
        // A usable existing selection wins over the candidates and is set again on itself.
        if (EventSystem.current.currentSelectedGameObject != null &&
            IsValidSelectable(EventSystem.current.currentSelectedGameObject))
        {
            EventSystem.current.SetSelectedGameObject(EventSystem.current.currentSelectedGameObject);
            return;
        }

        // Candidates are tried in array order; if none qualify, the selection is left as it was.
        foreach (var candidate in firstSelectedCandidates)
        {
            if (candidate != null && IsValidSelectable(candidate))
            {
                EventSystem.current.SetSelectedGameObject(candidate);
                return;
            }
        }
    }
    private bool IsValidSelectable(GameObject go)
    {
        if (go != null && go.activeInHierarchy &&
            go.TryGetComponent<Selectable>(out var sel) &&
            sel.interactable && sel.navigation.mode != Navigation.Mode.None)
        {
            return true;
        }
        return false;
    }
    public void ForceRestore()
    {
        if (inputRebinding?.CurrentScheme == "GamePad")
            RestoreFocus();
    }
    private void ClearMouseHoverSafely()
    {
        var es = EventSystem.current;
        if (es == null) return;
        var pointerData = new PointerEventData(es);
        pointerData.pointerId = -1; 
        pointerData.position = new Vector2(-1, Screen.height + 1);
        es.currentInputModule?.Process();
        var currentSelected = es.currentSelectedGameObject;
        // Clearing and then selecting the same object again makes the EventSystem deselect and
        // reselect it.
        es.SetSelectedGameObject(null);
        if (currentSelected != null)
        {
            es.SetSelectedGameObject(currentSelected);
        }
    }
    private GameObject GetCurrentMouseHoverObject()
    {
        var es = EventSystem.current;
        if (es == null || UnityEngine.InputSystem.Mouse.current == null) return null;
        var mousePos = UnityEngine.InputSystem.Mouse.current.position.ReadValue();
        var pointerData = new PointerEventData(es)
        {
            position = mousePos
        };

        var results = new List<RaycastResult>();
        // The first hit is the topmost UI element, which may be a child graphic without a
        // Selectable, so the caller's IsValidSelectable check rejects it.
        es.RaycastAll(pointerData, results);

        if (results.Count > 0)
        {
            return results[0].gameObject;
        }
        return null;
    }
}
