using System;

namespace CalbeRio.SystemModule
{
	/// <summary>
	/// 播放器类型的Business层接口。
	/// </summary>
	public partial interface IPlayer : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 移动一个播放器的位置
		/// </summary>
		/// <param name="from">要移动播放器的ID</param>
		/// <param name="to">目标位置的前一个播放器ID</param>
		void Move( int from, int to );

		/// <summary>
		/// 上传媒体文件
		/// </summary>
		/// <param name="fieldName">Form字段名</param>
		/// <param name="uploadFile">上传文件数据存储文件，存储值将保存在返回数据中</param>
		/// <param name="isLast">是否最后一块数据</param>
		void UploadFile(  string fieldName, ref string uploadFile, bool isLast );

		/// <summary>
		/// 重新创建所有代码文件
		/// </summary>
		void CreateAllCodeFile();

		/// <summary>
		/// 分析一个指定URL
		/// </summary>
		/// <param name="url">组合而成的完整URL</param>
		/// <param name="type">原始格式</param>
		/// <param name="findSource">是否找到URL原始地址</param>
		string Parse( string url, string type, bool findSource );
	}
}
