namespace BatchToolsAPI.Dto
{
    /// <summary>
    /// 接口地址
    /// </summary>
    public class APIAddress
    {
        /// <summary>
        /// 获取更新
        /// </summary>
        public const string GetUpdate = "api/Update/GetUpdate";
    }
}
