namespace CalbeRio.SystemModule.Dal
{
	/// <summary>
	/// 数据访问层 IGenerate 接口类
	/// </summary>
	public partial interface IGenerate : IDalBase
	{
		#region proto

		/// <summary>
		/// Clears the page generation history up to maxID, the highest number to remove.
		/// </summary>
		void Clear( int maxID );
	
		#endregion
	}
}
