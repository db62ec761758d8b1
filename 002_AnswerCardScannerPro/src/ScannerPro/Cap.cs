/*
 * Cap pairs one NTwain data source with one capability id; Supports, Get and Set each call the
 * source's Capabilities afresh, so nothing is cached and each read shows the source's present
 * state.
 */
using System.Collections.Generic;
using NTwain;
using NTwain.Data;

namespace AnswerCardScannerPro.ScannerPro
{
    /// <summary>
    /// One capability of a data source, read and written through the source's capability calls.
    /// </summary>
    public class Cap
    {
        private readonly DataSource ds;

        public Cap(DataSource ds, CapabilityId id)
        {
            this.ds = ds;
            Id = id;
        }

        public CapabilityId Id { get; private set; }

        public string Name
        {
            // The enum member's text, so an id outside CapabilityId shows as its number.
            get { return Id.ToString(); }
        }

        public QuerySupports Supports
        {
            get { return ds.Capabilities.QuerySupport(Id); }
        }

        public IEnumerable<object> Get()
        {
            return ds.Capabilities.GetValues(Id);
        }

        public ReturnCode Set(object value)
        {
            return ds.Capabilities.SetValue(Id, value);
        }
    }

    /// <summary>
    /// 扫描类型
    /// </summary>
    public enum PaperType
    {
        AnswerCard,
        Template
    }
}
