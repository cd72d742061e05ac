/*
 * Runs text commands against the web framework's providers inside an ASP.NET application domain.
 * Create builds the host through ApplicationManager, and Start runs the environment's
 * application-start hook under a throwaway HttpContext. Each Run then parses "Name.Method args"
 * and wraps the call in the environment's authenticate, start and end request hooks. It reports
 * the result, or the exception, as text. Invoke finds the type by its simple name, resolves
 * interfaces through ObjectFactory, and tries each method of that name until ConvertArguments fits
 * the JSON arguments. A successful password sign-in stores the user's identity id, which
 * CurrentUser turns back into the request's user on later commands.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;
using System.Web;
using System.Web.Hosting;
using Framework.Dependencies;
using Framework.Web.Types.Authorization;
using Framework.Web.Types.Environment;
using Grpc.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TypesCommon.Models.Generic;

namespace Example
{
    /// <summary>
    /// Does the web framework's part inside the site's application domain: resolves the providers through
    /// the object factory and runs each command "Name.Method [JSON array of arguments]" as a request.
    /// </summary>
    public class Host : MarshalByRefObject, IRegisteredObject
    {
        /// <summary>
        /// Set only by Start, which Create calls before returning the host; Run calls its request
        /// hooks on every command.
        /// </summary>
        private IWebEnvironment _environment;
        /// <summary>
        /// Identity id of the last successful password sign-in, kept across commands; it stays null
        /// until one succeeds, and a failed sign-in leaves it unchanged.
        /// </summary>
        private string _identityId;

        /// <summary>
        /// Creates the application domain of the site at sitePath, named by that path, and starts the host in it.
        /// The virtual path is "/": only there does Mono read the site's machineKey on a thread without a request,
        /// such as the session management loop's.
        /// </summary>
        public static Host Create(string sitePath)
        {
            // With failIfExists false, an existing Host for the same application id is returned
            // instead of an exception. The result is a proxy into the site's domain.
            var host = (Host)ApplicationManager.GetApplicationManager().CreateObject(sitePath, typeof(Host), "/", sitePath, false);
            host.Start();
            return host;
        }

        /// <summary>
        /// A null lease makes the remoting proxy live forever, so the host in the site's domain
        /// isn't collected during idle gaps between commands.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void Start()
        {
            HostingEnvironment.RegisterObject(this);
            // A fake request with empty page and query, whose output goes to a discarded
            // StringWriter, gives the start hook an HttpContext.Current. The context is cleared
            // again once the hook returns.
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("", "", new StringWriter()));
            _environment = ObjectFactory.Resolve<IWebEnvironment>();
            _environment.SystemDataService_ApplicationStart();
            HttpContext.Current = null;
        }

        /// <summary>
        /// The hosting environment calls this when the domain shuts down; unregistering tells it
        /// the host has stopped.
        /// </summary>
        public void Stop(bool immediate)
        {
            HostingEnvironment.UnregisterObject(this);
        }

        /// <summary>
        /// Closes the site's gRPC channels, whose threads would keep the process alive.
        /// </summary>
        public void Shutdown()
        {
            GrpcEnvironment.ShutdownChannelsAsync().Wait();
        }

        public string Run(string line)
        {
            // The command is split at its first space, and its head at the last dot. For
            // "IWebTeamProvider.IsTeamModeEnabled" there is no space, so the trimmed line is the
            // head: the type is "IWebTeamProvider", the method "IsTeamModeEnabled" and the
            // arguments an empty array.
            var space = line.IndexOf(' ');
            var head = space < 0 ? line.Trim() : line.Substring(0, space);
            var dot = head.LastIndexOf('.');
            // Every command gets a fresh dummy context so the hooks and the invoked code see one;
            // the outer finally clears it whether the command succeeds or fails.
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("", "", new StringWriter()));
            try
            {
                // A dot at 0 or below means no dot, or a head that starts with one, so there is no
                // type name. The usage text is returned before any hook runs.
                if (dot <= 0)
                {
                    return "A command is Name.Method [JSON array of arguments].";
                }

                // Everything after the first space must be one JSON array; anything else makes
                // JArray.Parse throw, and the catch below reports it as text.
                var arguments = space < 0 ? new JArray() : JArray.Parse(line.Substring(space + 1));
                var user = CurrentUser();
                // The user is null until a sign-in succeeds, and is set before the authenticate
                // hook runs.
                HttpContext.Current.User = user;
                // If authenticate refuses, start isn't called; the end hook runs only for requests
                // that both hooks accepted.
                if (!_environment.SystemDataService_AuthenticateRequest(this, EventArgs.Empty)
                    || !_environment.SystemDataService_StartRequest(this, EventArgs.Empty))
                {
                    return "Refused: the web environment cancelled the request.";
                }

                try
                {
                    return Invoke(head.Substring(0, dot), head.Substring(dot + 1), arguments, user);
                }
                finally
                {
                    _environment.SystemDataService_EndRequest(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                // MethodInfo.Invoke wraps the invoked method's exceptions in
                // TargetInvocationException, so the inner one is reported, as
                // "InvalidOperationException: message".
                var inner = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                return $"{inner.GetType().Name}: {inner.Message}";
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        /// <summary>
        /// The signed-in user, found again from the identity id kept at sign-in, as the framework's cookie would.
        /// </summary>
        private IWebUser CurrentUser()
        {
            if (_identityId == null)
            {
                return null;
            }

            var result = ObjectFactory.Resolve<IWebAuthorizationProvider>().GetWebUser(_identityId);
            // An id the provider no longer accepts gives no user, but the id is kept, so later
            // commands look it up again.
            return result.IsValidUser ? result.AuthorizedUser : null;
        }

        /// <summary>
        /// Overloads are tried in the order reflection returns them, and the first that accepts the
        /// arguments is called. For IWebAuthorizationProvider.GetWebUser ["name","pw"], the
        /// (string, bool) overload fails to convert "pw", while the (string, SecureString) one
        /// fits.
        /// </summary>
        private string Invoke(string name, string methodName, JArray arguments, IWebUser user)
        {
            var type = FindType(name);
            // An interface is resolved through ObjectFactory.Resolve<T>, built by reflection
            // because the type is known only at run time. For a class, target stays null and each
            // call creates a new instance with the parameterless constructor, unless the method is
            // static.
            var target = type.IsInterface
                ? typeof(ObjectFactory).GetMethod(nameof(ObjectFactory.Resolve)).MakeGenericMethod(type).Invoke(null, null)
                : null;
            foreach (var candidate in type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static).Where(m => m.Name == methodName))
            {
                // Every type parameter of an open generic method becomes JObject.
                var method = candidate.IsGenericMethodDefinition
                    ? candidate.MakeGenericMethod(candidate.GetGenericArguments().Select(_ => typeof(JObject)).ToArray())
                    : candidate;
                // Null means this overload doesn't fit, so the loop moves on.
                var values = ConvertArguments(method.GetParameters(), arguments, user);
                if (values == null)
                {
                    continue;
                }

                var instance = method.IsStatic ? null : target ?? Activator.CreateInstance(type);
                var result = method.Invoke(instance, values);
                // Only a successful two-argument call whose second value is a SecureString stores
                // the id, which is the name-and-password sign-in. A null password gives null
                // there, so it never signs in.
                if (result is AuthorizationResult signIn && signIn.IsValidUser && signIn.AuthorizedUser != null
                    && type == typeof(IWebAuthorizationProvider) && values.Length == 2 && values[1] is SecureString)
                {
                    _identityId = AuthorizationSupport.IdentityId(signIn.AuthorizedUser);
                }

                if (method.ReturnType == typeof(void))
                {
                    return "done";
                }

                // A SecureString result is passed to Process with Encoding.UTF8.GetString. Any
                // other result, null included, becomes indented JSON, so null prints as "null".
                return result is SecureString secret ? secret.Process(Encoding.UTF8.GetString) : JsonConvert.SerializeObject(result, Formatting.Indented);
            }

            // Reached when no method has that name or no overload accepted the arguments.
            throw new MissingMethodException($"{name} has no method {methodName} whose parameters take {arguments}");
        }

        private static Type FindType(string name)
        {
            // Only public top-level types match, since IsPublic is false for nested ones. An
            // interface wins over a class of the same name, and a struct or enum is never found.
            var types = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(Types).Where(t => t.IsPublic && t.Name == name).ToList();
            return types.FirstOrDefault(t => t.IsInterface) ?? types.FirstOrDefault(t => t.IsClass)
                ?? throw new TypeLoadException($"No interface or class is named {name}.");
        }

        private static Type[] Types(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // Types that failed to load are null in ex.Types and are dropped, so a partly
                // broken assembly still contributes the rest.
                return ex.Types.Where(t => t != null).ToArray();
            }
        }

        /// <summary>
        /// The method's arguments from the JSON array, or null when they don't fit its parameters.
        /// </summary>
        private static object[] ConvertArguments(ParameterInfo[] parameters, JArray arguments, IWebUser user)
        {
            // IWebUser parameters take the signed-in user and no JSON value. So
            // GetSingleLibraryItem(Guid, IWebUser, bool) takes a two-element array such as a GUID
            // string and true.
            if (parameters.Count(p => p.ParameterType != typeof(IWebUser)) != arguments.Count)
            {
                return null;
            }

            var values = new object[parameters.Length];
            var next = 0;
            for (var i = 0; i < parameters.Length; i++)
            {
                var type = parameters[i].ParameterType;
                if (type == typeof(IWebUser))
                {
                    values[i] = user;
                    continue;
                }

                var argument = arguments[next++];
                // A string or SecureString parameter takes only a JSON string or null, so a number
                // isn't turned into text; a null gives a null string or SecureString.
                var isText = argument.Type == JTokenType.String || argument.Type == JTokenType.Null;
                if ((type == typeof(string) || type == typeof(SecureString)) && !isText)
                {
                    return null;
                }

                try
                {
                    // Other types go through JToken.ToObject. A failed conversion, such as "abc"
                    // for a Guid, makes the overload not fit instead of failing the command.
                    values[i] = type == typeof(SecureString) ? Secure((string)argument) : argument.ToObject(type);
                }
                catch (Exception ex) when (ex is JsonException || ex is ArgumentException || ex is FormatException || ex is InvalidCastException)
                {
                    return null;
                }
            }

            return values;
        }

        private static SecureString Secure(string text)
        {
            // Null stays null; other text is encoded as UTF-8 bytes and handed to the
            // ToSecureString extension.
            return text == null ? null : Encoding.UTF8.GetBytes(text).ToSecureString();
        }
    }
}
