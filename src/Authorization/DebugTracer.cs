using System.Diagnostics.CodeAnalysis;
using System.Web.Hosting;
using Newtonsoft.Json;

namespace Hmi.Web.Authorization
{
  /// <summary>
  /// Base class for classes that write debug trace messages
  /// </summary>
  public abstract class DebugTracer
  {
    /// <summary>
    /// The category name used in log entries
    /// </summary>
    private readonly string _category;

    /// <summary>
    /// Initializes a new instance of the <see cref="DebugTracer"/> class
    /// </summary>
    /// <param name="category">
    /// The log category.
    /// </param>
    protected DebugTracer(string category)
    {
      // A null category falls back to the class name so the suffix below always has a base.
      _category = category ?? nameof(DebugTracer);

      // Append the application to the category to support multiple applications using session service
      var applicationName = HostingEnvironment.ApplicationVirtualPath ?? "Unknown";
      // Slashes are trimmed so "/app" gives "Session-app"; a root application ("/") gives
      // "Session-".
      applicationName = applicationName.Trim('/');
      _category = _category + "-" + applicationName;
    }

    /// <summary>
    /// Log a debug message
    /// </summary>
    /// <param name="log">
    /// String to log
    /// </param>
    [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "log")]
    [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Only used for debug purposes.")]
    protected void Debug(string log)
    {
    }

    /// <summary>
    /// Log a debug message
    /// </summary>
    /// <param name="prefix">
    /// Log prefix
    /// </param>
    /// <param name="data">
    /// Data to log
    /// </param>
    protected void Debug(string prefix, object data)
    {
      // The object is serialized even though the single-argument overload writes nothing, so this
      // still costs a JSON pass per call.
      var text = JsonConvert.SerializeObject(data, Formatting.None);
      prefix = prefix ?? "DATA";
      Debug(prefix + " " + text);
    }
  }
}
