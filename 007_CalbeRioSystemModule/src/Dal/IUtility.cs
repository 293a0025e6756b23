namespace CalbeRio.SystemModule.Dal
{
	/// <summary>
	/// 数据访问层 IUtility 接口类
	/// </summary>
	public partial interface IUtility : IDalBase
	{
		#region proto

		/// <summary>
		/// name is the backup file name, matching the business-layer IUtility backup and restore
		/// calls.
		/// </summary>
		void BackupDb( string name );
		void RestoreDb( string name );
		void CompactDb( );

		#endregion
	}
}
