using System;
using System.Collections.Generic;
using System.Data;
using CalbeRio;

namespace ElleRex.GoodsModule.Type.Spec
{
	/// <summary>
	/// 商品类型规格选项的Business层接口。
	/// </summary>
	public partial interface IOption : IDbObject, IObject, IDisposable
	{
	}
}
