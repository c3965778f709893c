/// <summary>
/// ゲームの画面状態
/// </summary>
public enum GameState
{
    Title,
    ReadyGo,
    Gaming,
    Result
}
