using System;
using System.Collections.Generic;

namespace CalbeRio.UserModule.Bll
{
	/// <summary>
	/// 会员类型的Business层接口。
	/// </summary>
	public partial interface IUser : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 修改密码
		/// </summary>
		/// <param name="id">会员ID</param>
		/// <param name="oldPassword">原密码</param>
		/// <param name="validationString">找回密码的验证串</param>
		/// <param name="newPassword">新密码</param>
		void ModifyPassword( int id, string oldPassword, string validationString, string newPassword );

		/// <summary>
		/// 锁定
		/// </summary>
		void Lock( int id );

		/// <summary>
		/// 解除锁定
		/// </summary>
		void UnLock( int id );

		/// <summary>
		/// 放入回收站
		/// </summary>
		void Recycle( int id );

		/// <summary>
		/// 从回收站还原
		/// </summary>
		void Recover( int id );

		/// <summary>
		/// 审核通过
		/// </summary>
		void Check( int id );

		/// <summary>
		/// 会员名是否已存在
		/// </summary>
		bool IsNameExist( string name );

		/// <summary>
		/// 手机号是否已存在
		/// </summary>
		bool IsMobileExist( string mobile );

		/// <summary>
		/// 电子邮件是否已存在
		/// </summary>
		bool IsEmailExist( string email );

		/// <summary>
		/// 注册会员
		/// </summary>
		/// <param name="item">会员数据</param>
		/// <param name="checkCode">验证码</param>
		Guid Register( Dictionary<string, object> item, string checkCode );

		/// <summary>
		/// 会员登录
		/// </summary>
		/// <param name="name">会员名</param>
		/// <param name="password">密码</param>
		/// <param name="minutes">保持登录的分钟数</param>
		/// <param name="checkCode">验证码</param>
		void Login( string name, string password, int minutes, string checkCode );

		/// <summary>
		/// QQ登录，返回0表示已登录，1表示需要绑定
		/// </summary>
		int QQLogin( string authorizationCode );

		/// <summary>
		/// 绑定QQ帐号到会员
		/// </summary>
		void QQBind( string name, string password );

		/// <summary>
		/// 发送邮件验证
		/// </summary>
		void SendEmailValidation( string name, string validateUrl );

		/// <summary>
		/// 发送手机验证
		/// </summary>
		void SendMobileValidation( string name );

		/// <summary>
		/// 发送找回密码邮件
		/// </summary>
		void SendFindPasswordMail( string name, string validateUrl );

		/// <summary>
		/// 验证邮件中的验证串
		/// </summary>
		bool ValidateEmail( string validationString );

		/// <summary>
		/// 上传头像
		/// </summary>
		/// <param name="fieldName">Form字段名</param>
		/// <param name="uploadFile">上传文件数据存储文件，存储值将保存在返回数据中</param>
		/// <param name="isLast">是否最后一块数据</param>
		void UploadHead( string fieldName, ref string uploadFile, bool isLast );

		/// <summary>
		/// 加密密码
		/// </summary>
		string EncryptPassword( string text );
	}
}
