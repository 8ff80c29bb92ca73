namespace BatchToolsAPI.Dto
{
    /// <summary>
    /// 检查更新参数
    /// </summary>
    public class CheckUpdate_Param
    {
        /// <summary>
        /// 软件类型ID
        /// </summary>
        public int SoftwareTypeId { get; set; }

        /// <summary>
        /// 当前版本号
        /// </summary>
        public string VersionsNumber { get; set; }
    }
}
