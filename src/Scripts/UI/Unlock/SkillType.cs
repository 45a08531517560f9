/// <summary>
/// スキルの種類（ビットフラグ）
/// </summary>
[System.Flags]
public enum SkillType
{
    None = 0,
    /// <summary>
    /// One bit per kind, so kinds combine with |. SkillDatabase.Value compares with ==, so pass it
    /// a single kind.
    /// </summary>
    HitChaiser = 1 << 0,           // 通常弾のヒットで追尾弾を撃つ
    ChargeHoming = 1 << 1,         // チャージが溜まるたびに追尾弾を撃つ
    PlayerCounter = 1 << 2,        // 被弾時に追尾弾で反撃する
    ShieldBreak = 1 << 3,          // シールドを削る量が成功回数で増える
    EnergyChaffCollect = 1 << 4,   // OverDrive後のエネルギーを回収する
    PlayerAutoCharge = 1 << 5,     // ゲージが満タンで自動でOverDrive
    PlayerLimitTimerStop = 1 << 6, // 制限時間が減らずに回復する
    PlayerSizeDown = 1 << 7,       // 縮小（速度アップ）
    PlayerSizeUp = 1 << 8,         // 拡大（攻撃力アップ）
    /// <summary>
    /// Union of all nine kinds; a new kind must be added here to be counted.
    /// </summary>
    All = HitChaiser | ChargeHoming | PlayerCounter | ShieldBreak | EnergyChaffCollect
        | PlayerAutoCharge | PlayerLimitTimerStop | PlayerSizeDown | PlayerSizeUp
}
