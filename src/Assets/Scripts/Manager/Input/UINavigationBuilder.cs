/*
 * Sets explicit Selectable navigation on a list of buttons assigned in the Inspector.
 * BuildNavigation runs at most once until Rebuild clears the flag, and it keeps only non-null,
 * active, interactable buttons, so every index below refers to that filtered list. The
 * VerticalGroups layout splits the list into consecutive groups of buttonsPerGroup: up and down
 * stay inside a group, while left and right jump to the same slot in the previous or next group,
 * wrapping around. Other layout types go to BuildStandardNavigation.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 外部から渡されたボタンリストに対して、上下左右の移動先を設定する
/// </summary>
public class UINavigationBuilder : MonoBehaviour
{
    [Header("対象ボタン")]
    [SerializeField] List<Button> buttons = new List<Button>();
    [SerializeField] int columns = 3; // グリッド型用の列数
    [SerializeField] int buttonsPerGroup = 2; // 縦グループ型用のグループ内ボタン数

    [SerializeField] bool loopHorizontal = true;
    [SerializeField] bool loopVertical = true;

    [Header("外部接続")]
    [SerializeField] Selectable upTarget;
    [SerializeField] Selectable downTarget;
    [SerializeField] Selectable leftTarget;
    [SerializeField] Selectable rightTarget;

    [Header("レイアウト設定")]
    [SerializeField] LayoutType layoutType;

    private bool isBuilt = false;
    private void Awake()
    {
        if (!isBuilt) BuildNavigation();
    }
    public void BuildNavigation()
    {
        if (isBuilt) return;
        // The flag is set before filtering, so an empty filtered list still counts as built and
        // later calls return early until Rebuild.
        isBuilt = true;

        var validButtons = buttons.Where(b => b != null && b.gameObject.activeInHierarchy && b.interactable).ToList();
        if (validButtons.Count == 0) return;

        if (layoutType == LayoutType.VerticalGroups)
        {
            BuildVerticalGroupsNavigation(validButtons);
        }
        else
        {
            BuildStandardNavigation(validButtons);
        }
    }

    /// <summary>
    /// 縦グループ型（上下が主軸で、左右でループするグループ）のナビゲーションを構築します。
    /// </summary>
    private void BuildVerticalGroupsNavigation(List<Button> buttons)
    {
        // Example: 5 buttons with 2 per group gives (5 + 1) / 2 = 3 groups, the last holding one
        // button.
        int groupCount = (buttons.Count + buttonsPerGroup - 1) / buttonsPerGroup; // 末尾の欠けたグループも数える

        for (int i = 0; i < buttons.Count; i++)
        {
            var current = buttons[i];
            var nav = current.navigation;
            nav.mode = Navigation.Mode.Explicit;

            int currentGroup = i / buttonsPerGroup;
            int positionInGroup = i % buttonsPerGroup;

            // --- 上下の接続 ---
            if (positionInGroup == 0) // グループの先頭（「はい」ボタン）
            {
                // Down goes to the next button only when the group has a second slot and that
                // button exists; the head of a one-button tail group gets null.
                nav.selectOnDown = (positionInGroup + 1 < buttonsPerGroup && i + 1 < buttons.Count) ? buttons[i + 1] : null;
                // With looping, up wraps to the group's last button, clamped to the list end: with
                // 5 buttons, index 4 gets buttons[min(5, 4)], itself.
                nav.selectOnUp = loopVertical ? buttons[Mathf.Min(i + buttonsPerGroup - 1, buttons.Count - 1)] : upTarget;
            }
            else // グループの末尾（「いいえ」ボタン）
            {
                nav.selectOnUp = buttons[i - 1];
                // Down wraps back to the group head at i - positionInGroup, or leaves to
                // downTarget.
                nav.selectOnDown = loopVertical ? buttons[i - positionInGroup] : downTarget;
            }

            // --- 左右の接続 (グループ内でループ) ---
            if (positionInGroup == 0)
            {
                // Adding groupCount before the modulo keeps the result non-negative: with 3
                // groups, group 0 wraps left to (0 - 1 + 3) % 3 = 2.
                int prevGroup = (currentGroup - 1 + groupCount) % groupCount;
                int nextGroup = (currentGroup + 1) % groupCount;
                nav.selectOnLeft = buttons[prevGroup * buttonsPerGroup + positionInGroup];
                nav.selectOnRight = buttons[nextGroup * buttonsPerGroup + positionInGroup];
            }
            else
            {
                int prevGroup = (currentGroup - 1 + groupCount) % groupCount;
                int nextGroup = (currentGroup + 1) % groupCount;

                // 左右のグループの要素数が違う場合も安全なように、
                // 移動先のインデックスがbuttons.Countを超えていないか確認する
                int leftTargetIdx = prevGroup * buttonsPerGroup + positionInGroup;
                // When the neighbour is a short tail group the slot may not exist; selectOnLeft
                // then keeps the value copied from the button's existing navigation.
                if (leftTargetIdx < buttons.Count)
                {
                    nav.selectOnLeft = buttons[leftTargetIdx];
                }

                int rightTargetIdx = nextGroup * buttonsPerGroup + positionInGroup;
                if (rightTargetIdx < buttons.Count)
                {
                    nav.selectOnRight = buttons[rightTargetIdx];
                }
            }

            // Navigation is a struct, so the edited copy has to be assigned back to take effect.
            current.navigation = nav;
        }
    }

    private void BuildStandardNavigation(List<Button> buttons)
    {
    }

    // レイアウトを再適用したい場合に使用
    public void Rebuild()
    {
        isBuilt = false;
        BuildNavigation();
    }
}
