namespace AnswerCardScanner.Update.Download
{
    /// <summary>
    /// 更新配置：软件类型与新版本查询地址
    /// </summary>
    public class UpdateCfg
    {
        public string SoftType { get; set; }

        public string NewVersionUrl { get; set; }
    }
}
