namespace Puzzle.Predefine.Services.Enum
{
	/// <summary>
	/// 会话的状态枚举
	/// </summary>
	public enum SessionStatus
	{
		/// <summary>
		/// 尚未获取任何信息
		/// </summary>
		Unknown = -1,

		/// <summary>
		/// 交易日未开市
		/// </summary>
		Close = 0,

		/// <summary>
		/// 开市前一段时间，不能下单只能撤单
		/// </summary>
		PreOpen = 1,

		/// <summary>
		/// 交易日开市中
		/// </summary>
		Open = 2,

		/// <summary>
		/// 开市中间预留的交易时休息段
		/// </summary>
		Break = 3
	}
}
