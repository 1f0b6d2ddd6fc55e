namespace FlashOrderBox.DataModels
{
    /// <summary>
    /// 数字操作类型操作方式
    /// </summary>
    public enum NumberSetterOperatingTypeEnum
    {
        /// <summary>
        /// 设值
        /// </summary>
        Set = 0,
        /// <summary>
        /// 累加
        /// </summary>
        Add = 1
    }
}
