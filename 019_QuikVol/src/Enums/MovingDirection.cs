/*
 * Four values: no movement, move right, move left, or expand.
 */
namespace QuikVol.Enums
{
    /// <summary>
    /// 下方的圖表移動方向
    /// </summary>
    public enum MovingDirection
    {
        None,
        Right,
        Left,
        Expand
    }
}
