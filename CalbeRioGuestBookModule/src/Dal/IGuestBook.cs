namespace CalbeRio.GuestBookModule.Dal
{
	/// <summary>
	/// 数据访问层 IGuestBook 接口类
	/// </summary>
	public partial interface IGuestBook : IDalBase
	{
		/// <summary>
		/// 对所有留言内容进行HTML编码
		/// </summary>
		void HtmlEncode();
	}
}
