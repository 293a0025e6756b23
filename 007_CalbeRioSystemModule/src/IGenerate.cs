using System;
using System.Data;


namespace CalbeRio.SystemModule
{
	/// <summary>
	/// 自动生成的页面记录类型的Business层接口。
	/// </summary>
	public partial interface IGenerate : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 开始对条目组执行生成操作。
		/// </summary>
		void StartExecute();
		
		/// <summary>
		/// 开始对条目组执行生成操作。
		/// </summary>
		void StartExecute( DataRow task );

		/// <summary>
		/// 看看现在是否正在有生成任务操作
		/// </summary>
		bool IsRunning();

		/// <summary>
		/// 清空历史
		/// </summary>
		/// <param name="maxID">最大编号</param>
		void Clear(int maxID);
	}
}
