namespace ElleRex.PurchaseModule
{
	/// <summary>
	/// 采购单验收状态（未验收为0）
	/// </summary>
	public enum AcceptState
	{
		/// <summary>
		/// 已验收
		/// </summary>
		Accepted = 1
	}

	/// <summary>
	/// 采购单付款状态
	/// </summary>
	public enum PayState
	{
		/// <summary>
		/// 未付款
		/// </summary>
		NoPay = 0,
		/// <summary>
		/// 部分付款（退款后）
		/// </summary>
		Partpayment = 1,
		/// <summary>
		/// 已付款
		/// </summary>
		Payed = 2
	}

	/// <summary>
	/// 采购单发货状态（未发货为0）
	/// </summary>
	public enum DeliveryState
	{
		/// <summary>
		/// 已发货
		/// </summary>
		Delivered = 1,
		/// <summary>
		/// 已收货
		/// </summary>
		Recieved = 2
	}

	/// <summary>
	/// 采购单完成状态（未完成为0）
	/// </summary>
	public enum CompleteState
	{
		/// <summary>
		/// 已完成
		/// </summary>
		Completed = 1
	}
}
