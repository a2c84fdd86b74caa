// Stand-in for the maker's SDK (see README.md): the exceptions drivers and protocols throw.
namespace Lantedor.DeviceIntegration.Drivers.Common.Exception
{
    /// <summary>
    /// A driver could not do what it was asked.
    /// </summary>
    public class DriverException : System.Exception
    {
        /// <summary>
        /// Creates the exception with a message.
        /// </summary>
        public DriverException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Creates the exception with a message and the exception that caused it.
        /// </summary>
        public DriverException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// The driver or the device lacks the feature asked for.
    /// </summary>
    public class FeatureNotSupportedException : DriverException
    {
        /// <summary>
        /// Creates the exception with a message.
        /// </summary>
        public FeatureNotSupportedException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// A parameter has a value the driver cannot use.
    /// </summary>
    public class InvalidParameterException : DriverException
    {
        /// <summary>
        /// Creates the exception with a message.
        /// </summary>
        public InvalidParameterException(string message)
            : base(message)
        {
        }
    }
}

namespace Lantedor.DeviceIntegration.Protocol.Common.Exception
{
    /// <summary>
    /// Why a network call failed.
    /// </summary>
    public enum NetworkStatusCode
    {
        CommunicationProblem,
        BadRequest,
    }

    /// <summary>
    /// A call to a device failed.
    /// </summary>
    public class NetworkException : System.Exception
    {
        /// <summary>
        /// Creates the exception with the reason, a message and, if any, the exception that caused it.
        /// </summary>
        public NetworkException(NetworkStatusCode exceptionCode, string message, System.Exception innerException = null)
            : base(message, innerException)
        {
            ExceptionCode = exceptionCode;
        }

        /// <summary>
        /// Why the call failed.
        /// </summary>
        public NetworkStatusCode ExceptionCode { get; }
    }

    /// <summary>
    /// A device broke the protocol.
    /// </summary>
    public class ProtocolException : System.Exception
    {
        /// <summary>
        /// Creates the exception with a message and, if any, the exception that caused it.
        /// </summary>
        public ProtocolException(string message, System.Exception innerException = null)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// A device answered with something that cannot be read.
    /// </summary>
    public class InvalidResponseException : ProtocolException
    {
        /// <summary>
        /// Creates the exception with a message and, if any, the exception that caused it.
        /// </summary>
        public InvalidResponseException(string message, System.Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
