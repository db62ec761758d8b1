// Plain stand-in for the NTwain TWAIN session and its data sources, which NuGet does not serve here.
// The session opens, but no TWAIN driver is reached, so it lists no data source on this machine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using NTwain.Data;

namespace NTwain
{
    public enum SourceEnableMode { NoUI, ShowUI }

    public class TransferReadyEventArgs : EventArgs
    {
    }

    public class DataTransferredEventArgs : EventArgs
    {
        private readonly Stream image;

        public DataTransferredEventArgs(Stream image)
        {
            this.image = image;
        }

        public Stream GetNativeImageStream()
        {
            return image;
        }
    }

    public class TransferErrorEventArgs : EventArgs
    {
        public Exception Exception { get; set; }

        public ReturnCode ReturnCode { get; set; }
    }

    /// <summary>
    /// One capability's values as the source keeps them.
    /// </summary>
    public class Capability<T>
    {
        private readonly List<T> values = new List<T>();
        private T current;

        public ReturnCode SetValue(T value)
        {
            current = value;
            return ReturnCode.Success;
        }

        public T GetCurrent()
        {
            return current;
        }

        public IList<T> GetValues()
        {
            return values;
        }
    }

    /// <summary>
    /// The capabilities of a data source: typed ones, and any one by id.
    /// </summary>
    public class Capabilities
    {
        private readonly Dictionary<CapabilityId, object> values = new Dictionary<CapabilityId, object>();

        public Capability<CapabilityId> CapSupportedCaps { get; } = new Capability<CapabilityId>();
        public Capability<XferMech> ICapXferMech { get; } = new Capability<XferMech>();
        public Capability<TWFix32> ICapXResolution { get; } = new Capability<TWFix32>();
        public Capability<TWFix32> ICapYResolution { get; } = new Capability<TWFix32>();
        public Capability<FilterType> ICapFilter { get; } = new Capability<FilterType>();
        public Capability<TWFix32> ICapGamma { get; } = new Capability<TWFix32>();
        public Capability<TWFix32> ICapContrast { get; } = new Capability<TWFix32>();
        public Capability<TWFix32> ICapBrightness { get; } = new Capability<TWFix32>();
        public Capability<BoolType> CapFeederLoaded { get; } = new Capability<BoolType>();
        public Capability<BoolType> ICapAutoBright { get; } = new Capability<BoolType>();
        public Capability<BoolType> ICapAutomaticDeskew { get; } = new Capability<BoolType>();
        public Capability<BoolType> ICapAutomaticRotate { get; } = new Capability<BoolType>();
        public Capability<BlankPage> ICapAutoDiscardBlankPages { get; } = new Capability<BlankPage>();
        public Capability<int> CapXferCount { get; } = new Capability<int>();

        public QuerySupports QuerySupport(CapabilityId id)
        {
            return CapSupportedCaps.GetValues().Contains(id) ? QuerySupports.Get | QuerySupports.Set : QuerySupports.None;
        }

        public IEnumerable<object> GetValues(CapabilityId id)
        {
            object value;
            return values.TryGetValue(id, out value) ? new[] { value } : new object[0];
        }

        public ReturnCode SetValue(CapabilityId id, object value)
        {
            values[id] = value;
            return ReturnCode.Success;
        }
    }

    /// <summary>
    /// A scanner's TWAIN driver.
    /// </summary>
    public class DataSource
    {
        public string Name { get; set; }
        public string Manufacturer { get; set; }
        public string ProductFamily { get; set; }
        public TWVersion Version { get; set; } = new TWVersion();
        public Version ProtocolVersion { get; set; } = new Version(2, 4);
        public bool IsOpen { get; private set; }
        public Capabilities Capabilities { get; } = new Capabilities();

        public ReturnCode Open()
        {
            IsOpen = true;
            return ReturnCode.Success;
        }

        public ReturnCode Close()
        {
            IsOpen = false;
            return ReturnCode.Success;
        }

        public ReturnCode Enable(SourceEnableMode mode, bool modal, IntPtr windowHandle)
        {
            return IsOpen ? ReturnCode.Success : ReturnCode.Failure;
        }
    }

    /// <summary>
    /// The session with the TWAIN manager; it enumerates the data sources found (none here).
    /// </summary>
    public class TwainSession : IEnumerable<DataSource>
    {
        private readonly List<DataSource> sources = new List<DataSource>();

        public TwainSession(TWIdentity appId)
        {
        }

        public int State { get; private set; } = 1;
        public DataSource CurrentSource { get; private set; }

        public event EventHandler<TransferReadyEventArgs> TransferReady;
        public event EventHandler<DataTransferredEventArgs> DataTransferred;
        public event EventHandler<TransferErrorEventArgs> TransferError;
        public event EventHandler SourceDisabled;

        public ReturnCode Open()
        {
            State = 3;
            return ReturnCode.Success;
        }

        public ReturnCode Close()
        {
            State = 2;
            return ReturnCode.Success;
        }

        public IEnumerator<DataSource> GetEnumerator()
        {
            return sources.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
