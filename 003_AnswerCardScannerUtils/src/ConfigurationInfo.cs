/*
 * Holds one configuration entry; ConfigurationUtils.parseConfiguration copies its key and value
 * when enable is 1 and type or config matches.
 */
namespace AnswerCardScannerUtils
{
    public class ConfigurationInfo
    {
        public ConfigurationInfo()
        {
        }

        public string config { get; set; }

        public int enable { get; set; }

        public string key { get; set; }

        public string type { get; set; }

        public string value { get; set; }
    }
}
