namespace CalbeRio.UserModule.Dal
{
	/// <summary>
	/// 数据访问层 IRegion 接口类
	/// </summary>
	public partial interface IRegion : IDalBase
	{
		#region proto

		/// <summary>
		/// 移动一个地区的位置
		/// </summary>
		void Move( int from, int to );

		#endregion
	}
}
