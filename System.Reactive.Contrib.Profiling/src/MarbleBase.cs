using System.Collections.Generic;
using System.Runtime.Serialization;

namespace System.Reactive.Contrib
{
    /// <summary>
    /// One notification of a profiled stream, as it travels to the viewer.
    /// </summary>
    [DataContract]
    [KnownType(typeof(List<double>))]
    public class MarbleBase
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public NotificationKind Kind { get; set; }

        [DataMember]
        public TimeSpan Offset { get; set; }

        public object RawValue { get; set; }

        /// <summary>
        /// A list of doubles, a string or a primitive travels as it is; any other value as its text.
        /// </summary>
        [DataMember(Name = "RawValue")]
        private object WireValue
        {
            get
            {
                var list = RawValue as IList<double>;
                if (list != null)
                    return new List<double>(list);
                if (RawValue == null || RawValue is string || RawValue.GetType().IsPrimitive)
                    return RawValue;
                return RawValue.ToString();
            }
            set { RawValue = value; }
        }
    }

    public interface IProfileProxy
    {
        string Kind { get; }

        /// <summary>
        /// True where Send only queues the marble; ProfileSettings sends to such proxies first.
        /// </summary>
        bool IsAsync { get; }

        /// <returns>What the proxy tells of its loading, or null.</returns>
        string Initialize();

        void Send(MarbleBase item);
    }
}
