// Stand-in for the platform's gRPC web service, which commands the plant's other machines and can't be
// had. It serves the calls the providers make: AuthenticationService (Authenticate, AuthenticateByToken,
// GetUserPassword), LoggingService (Log) and ProjectMetadata (GetDevices, GetTopics), from the
// users.json and metadata.json beside it.
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using GenericGrpcStandard.Client;
using Google.Protobuf;
using Grpc.Core;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Protobuf.Authentication;
using Protobuf.Common;
using Protobuf.Logging;
using Protobuf.ProjectMetadata;

namespace GarnovexWebService
{
    public class PlatformWebService
    {
        private const string UserIdClaim = "GarnovexUserId";

        private readonly List<PlatformUser> _users;
        private readonly JObject _metadata;
        private readonly TextWriter _log;
        private readonly SymmetricSecurityKey _key;
        private readonly JwtSecurityTokenHandler _tokens = new JwtSecurityTokenHandler { MapInboundClaims = false };
        private readonly JsonParser _parser = new JsonParser(JsonParser.Settings.Default.WithIgnoreUnknownFields(true));
        private Server _server;

        public PlatformWebService(string dataFolder, TextWriter log)
        {
            _users = JsonConvert.DeserializeObject<List<PlatformUser>>(File.ReadAllText(Path.Combine(dataFolder, "users.json")));
            _metadata = JObject.Parse(File.ReadAllText(Path.Combine(dataFolder, "metadata.json")));
            _log = log;
            var keyBytes = new byte[32];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(keyBytes);
            }

            _key = new SymmetricSecurityKey(keyBytes);
        }

        /// <summary>
        /// Starts listening on host:port (port 0 takes a free one) and returns the bound port.
        /// </summary>
        public int Start(string host, int port)
        {
            var services = ServerServiceDefinition.CreateBuilder();
            Add<AuthenticationRequest, AuthenticationResp>(services, "AuthenticationService", "Authenticate", Authenticate);
            Add<AuthenticationByTokenRequest, AuthenticationResp>(services, "AuthenticationService", "AuthenticateByToken", AuthenticateByToken);
            Add<PasswordRequest, PasswordResponse>(services, "AuthenticationService", "GetUserPassword", GetUserPassword);
            Add<LogEntry, EmptyMessage>(services, "LoggingService", "Log", Log);
            Add<MetadataRequest, DeviceMetadataCollection>(services, "ProjectMetadata", "GetDevices", request => Metadata<DeviceMetadataCollection>(request));
            Add<MetadataRequest, TopicMetadataCollection>(services, "ProjectMetadata", "GetTopics", request => Metadata<TopicMetadataCollection>(request));
            _server = new Server { Services = { services.Build() }, Ports = { new ServerPort(host, port, ServerCredentials.Insecure) } };
            _server.Start();
            return _server.Ports.First().BoundPort;
        }

        public void Stop()
        {
            _server?.ShutdownAsync().Wait();
        }

        private static void Add<TRequest, TResponse>(ServerServiceDefinition.Builder services, string service, string method, Func<TRequest, TResponse> handler)
            where TRequest : class, IMessage<TRequest>, new()
            where TResponse : class, IMessage<TResponse>, new()
        {
            services.AddMethod(
                new Method<TRequest, TResponse>(MethodType.Unary, service, method, GenericClient.Marshal<TRequest>(), GenericClient.Marshal<TResponse>()),
                (request, context) => Task.FromResult(handler(request)));
        }

        private AuthenticationResp Authenticate(AuthenticationRequest request)
        {
            var user = _users.FirstOrDefault(u => string.Equals(u.Id, request.User, StringComparison.OrdinalIgnoreCase)
                && u.AuthenticationType == request.AuthenticationType
                && Encoding.UTF8.GetBytes(u.Password).SequenceEqual(request.Password.ToByteArray()));
            return user == null ? new AuthenticationResp() : Reply(user, NewToken(user));
        }

        private AuthenticationResp AuthenticateByToken(AuthenticationByTokenRequest request)
        {
            var user = TokenUser(request.Token, request.User);
            return user == null ? new AuthenticationResp() : Reply(user, request.Token);
        }

        private PasswordResponse GetUserPassword(PasswordRequest request)
        {
            var user = TokenUser(request.Token, request.UserId);
            return user == null
                ? new PasswordResponse { Success = false }
                : new PasswordResponse { Success = true, Password = ByteString.CopyFrom(Encoding.UTF8.GetBytes(user.Password)) };
        }

        private EmptyMessage Log(LogEntry entry)
        {
            var time = new DateTime(entry.TimestampTicksUtc, DateTimeKind.Utc);
            var message = entry.Message.Replace("\r", " ").Replace("\n", " ");
            lock (_log)
            {
                _log.WriteLine($"{time:o} {entry.Level} {entry.Location} {message}");
                _log.Flush();
            }

            return new EmptyMessage();
        }

        private T Metadata<T>(MetadataRequest request) where T : class, IMessage<T>, new()
        {
            var project = _metadata[request.ProjectDescriptor];
            return project == null ? new T() : _parser.Parse<T>(project.ToString());
        }

        private static AuthenticationResp Reply(PlatformUser user, string token)
        {
            return new AuthenticationResp
            {
                Id = user.Id,
                DisplayName = user.DisplayName,
                FullyQualifiedName = user.FullyQualifiedName,
                Privileges = { user.Privileges },
                SessionInformation = token
            };
        }

        private string NewToken(PlatformUser user)
        {
            var now = DateTime.UtcNow;
            var token = new JwtSecurityToken(
                claims: new[] { new Claim(UserIdClaim, user.Id) },
                notBefore: now,
                expires: now.AddHours(24),
                signingCredentials: new SigningCredentials(_key, SecurityAlgorithms.HmacSha256));
            return _tokens.WriteToken(token);
        }

        /// <summary>
        /// The user of a token this service made, still valid, whose user is userId; otherwise null.
        /// </summary>
        private PlatformUser TokenUser(string token, string userId)
        {
            try
            {
                var parameters = new TokenValidationParameters { ValidateIssuer = false, ValidateAudience = false, IssuerSigningKey = _key };
                var principal = _tokens.ValidateToken(token, parameters, out _);
                var tokenUserId = principal.FindFirst(UserIdClaim)?.Value;
                if (!string.Equals(tokenUserId, userId, StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }

                return _users.FirstOrDefault(u => string.Equals(u.Id, tokenUserId, StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception ex) when (ex is ArgumentException || ex is SecurityTokenException)
            {
                return null;
            }
        }

        private class PlatformUser
        {
            public string Id { get; set; }
            public string Password { get; set; }
            public string DisplayName { get; set; }
            public string FullyQualifiedName { get; set; }
            public string[] Privileges { get; set; }
            public AuthenticationType AuthenticationType { get; set; }
        }
    }
}
