using System;

namespace CalbeRio.UserModule.Dal.Combo
{
	/// <summary>
	/// 数据访问层 IProduct 接口类
	/// </summary>
	public partial interface IProduct : IDalBase
	{
		#region proto

		/// <summary>
		/// 按套餐和产品删除
		/// </summary>
		void Delete( Guid ComboID, Guid ProductID );

		#endregion
	}
}
