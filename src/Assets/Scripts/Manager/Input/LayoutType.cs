/// <summary>
/// UINavigationBuilder のレイアウトの種類
/// </summary>
public enum LayoutType
{
    Standard,       // 標準
    VerticalGroups  // 縦グループ型
}
