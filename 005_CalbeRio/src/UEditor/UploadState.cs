namespace UEditor
{
    /// <summary>
    /// Values below zero are upload failures and zero is success; Unknown is 1, so a check for
    /// values below zero does not count it as a failure.
    /// </summary>
    public enum UploadState
    {
        /// <summary>
        /// 成功
        /// </summary>
        Success = 0,

        /// <summary>
        /// 文件大小超出
        /// </summary>
        SizeLimitExceed = -1,

        /// <summary>
        /// 文件类型不允许
        /// </summary>
        TypeNotAllow = -2,

        /// <summary>
        /// 文件访问出错，请检查写入权限
        /// </summary>
        FileAccessError = -3,

        /// <summary>
        /// 网络错误
        /// </summary>
        NetworkError = -4,

        Unknown=1
    }
}
