/*
 * Represents a scan mode as a setting identifier paired with a display name, and provides two
 * preset instances for single-sided and double-sided scanning.
 */
namespace AnswerCardScannerPro.ScannerPro
{
    public class ScanMode
    {
        /// <summary>
        /// 扫描模式设置值
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 扫描模式名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Leaves Id and Name null until they are assigned.
        /// </summary>
        public ScanMode()
        {

        }
        /// <summary>
        /// Stores both values exactly as given, with no validation.
        /// </summary>
        public ScanMode(string id, string name)
        {
            this.Id = id;
            this.Name = name;
        }
        /// <summary>
        /// 单面扫描
        /// </summary>
        public static readonly ScanMode SingleSweep = new ScanMode("SingleSweep", "单面扫描");
        /// <summary>
        /// 双面扫描
        /// </summary>
        public static readonly ScanMode DoubleSweep = new ScanMode("DoubleSweep", "双面扫描");

    }
}
