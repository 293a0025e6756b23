namespace CalbeRio.SystemModule.Dal
{
	/// <summary>
	/// 数据访问层 IInstance 接口类
	/// </summary>
	public partial interface IInstance : IDalBase
	{
		#region proto

		/// <summary>
		/// 移动一个实例的位置
		/// </summary>
		/// <param name="from">要移动实例的ID</param>
		/// <param name="to">目标位置的前一个实例ID</param>
		void Move( int from, int to );

		#endregion
	}
}
