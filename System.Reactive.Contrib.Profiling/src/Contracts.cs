/*
 * Declares the service contract a viewer exposes, with Send taking a batch of marbles and Ping
 * checking that the viewer answers. It also declares a marker attribute for proxy classes, the
 * option enums, and ProfileProxyLoadInfo, which records a proxy's kind, its init text and any load
 * error.
 */
using System.ServiceModel;

namespace System.Reactive.Contrib.Profile.Contracts
{
    /// <summary>
    /// The viewer's service: it receives the marbles.
    /// </summary>
    [ServiceContract]
    public interface IProfileServiceAdapter
    {
        [OperationContract]
        void Send(MarbleBase[] item);

        [OperationContract]
        void Ping();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ProfileProxyAttribute : Attribute
    {
    }

    public enum ProfileProviderKinds
    {
        QueueProcess
    }

    [Flags]
    public enum ProfilePluginsInitOptions
    {
        None = 0,
        Sync = 1
    }
}

namespace System.Reactive.Contrib.Profiling.Contracts
{
    public class ProfileProxyLoadInfo
    {
        public ProfileProxyLoadInfo(string kind)
        {
            Kind = kind;
        }

        public string Kind { get; private set; }

        public string InitInfo { get; set; }

        public Exception Error { get; set; }

        /// <summary>
        /// Success depends only on Error being null, so a load with a null InitInfo still counts as
        /// succeeded.
        /// </summary>
        public bool Succeed
        {
            get { return Error == null; }
        }
    }
}
