// Stand-in for the platform's generic gRPC client library (GenericGrpcStandard), which can't be had.
using Google.Protobuf;
using Grpc.Core;

namespace GenericGrpcStandard.Interfaces
{
    public interface IGenericClient
    {
        TResponse Invoke<TRequest, TResponse>(Channel channel, string serviceName, string methodName, TRequest request)
            where TRequest : class, IMessage<TRequest>, new()
            where TResponse : class, IMessage<TResponse>, new();
    }
}

namespace GenericGrpcStandard.Client
{
    using GenericGrpcStandard.Interfaces;

    /// <summary>
    /// Makes a unary gRPC call of "/serviceName/methodName" with protobuf marshalling.
    /// </summary>
    public class GenericClient : IGenericClient
    {
        public TResponse Invoke<TRequest, TResponse>(Channel channel, string serviceName, string methodName, TRequest request)
            where TRequest : class, IMessage<TRequest>, new()
            where TResponse : class, IMessage<TResponse>, new()
        {
            var method = new Method<TRequest, TResponse>(MethodType.Unary, serviceName, methodName, Marshal<TRequest>(), Marshal<TResponse>());
            return new DefaultCallInvoker(channel).BlockingUnaryCall(method, null, new CallOptions(), request);
        }

        public static Marshaller<T> Marshal<T>() where T : class, IMessage<T>, new()
        {
            var parser = new MessageParser<T>(() => new T());
            return Marshallers.Create(message => message.ToByteArray(), parser.ParseFrom);
        }
    }
}
