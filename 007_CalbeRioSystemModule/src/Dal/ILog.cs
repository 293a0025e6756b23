namespace CalbeRio.SystemModule.Dal
{
	/// <summary>
	/// 数据访问层 ILog 接口类
	/// </summary>
	public partial interface ILog : IDalBase
	{
		#region proto

		/// <summary>
		/// 清除日志
		/// </summary>
		void DeleteAll();

		#endregion
	}
}
