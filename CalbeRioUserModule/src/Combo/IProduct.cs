using System;
using System.Collections.Generic;
using System.Data;

namespace CalbeRio.UserModule.Combo
{
	/// <summary>
	/// 套餐产品类型的Business层接口（没有修改）。
	/// </summary>
	public partial interface IProduct : IObject, IDisposable
	{
		/// <summary>
		/// 根据Guid取编号
		/// </summary>
		int GetInnerIDFromGuid( Guid guid );

		/// <summary>
		/// 根据编号取Guid
		/// </summary>
		Guid GetGuidFromInnerID( object id );

		/// <summary>
		/// 取一条记录
		/// </summary>
		Dictionary<string, object> Get( object id );

		/// <summary>
		/// 添加
		/// </summary>
		Guid Add( Dictionary<string, object> item );

		/// <summary>
		/// 按套餐和产品删除
		/// </summary>
		void Delete( Guid ComboID, Guid ProductID );

		/// <summary>
		/// 删除
		/// </summary>
		void Delete( int id );

		/// <summary>
		/// 列表
		/// </summary>
		DataTable List( int page, int pageSize, string condition, string sort );

		/// <summary>
		/// 记录数
		/// </summary>
		int GetRecordCount( string condition );
	}
}
