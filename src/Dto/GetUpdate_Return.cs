namespace BatchToolsAPI.Dto
{
    /// <summary>
    /// 获取更新结果
    /// </summary>
    public class GetUpdate_Return
    {
        /// <summary>
        /// 1：有更新
        /// </summary>
        public int RetCode { get; set; }

        /// <summary>
        /// 更新说明
        /// </summary>
        public string UpdateRemark { get; set; }

        /// <summary>
        /// 更新包下载地址
        /// </summary>
        public string DownUrl { get; set; }

        /// <summary>
        /// 更新包大小（字节）
        /// </summary>
        public long FileSize { get; set; }
    }
}
