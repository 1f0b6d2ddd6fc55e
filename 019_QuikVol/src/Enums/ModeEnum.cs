/*
 * Chart modes numbered one to six, named in Chinese.
 */
namespace QuikVol.Enums
{
    public enum ModeEnum
    {
        跨式組合權利金日內走勢圖 = 1,
        平值跨式組合權利金走勢圖 = 2,
        跨式組合權利金跨月比較分析 = 3,
        平值隱含波動率走勢圖 = 4,
        跨式時間價值走勢圖 = 5,
        期權參考標的走勢圖 = 6
    }
}
