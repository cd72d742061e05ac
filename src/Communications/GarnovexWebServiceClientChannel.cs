using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Web;
using Grpc.Core;
using System.Web.Hosting;
using CredentialsManager.Framework.Credentials;
using CredentialsManager.Framework.Registry;

namespace Hmi.Web.Communications
{
  /// <summary>
  /// GRPC channel for gRPC service calls
  /// </summary>
  public class GarnovexWebServiceClientChannel
  {
    /// <summary>
    /// The one and only instance
    /// </summary>
    private static readonly Lazy<GarnovexWebServiceClientChannel> _instance = new Lazy<GarnovexWebServiceClientChannel>(() => new GarnovexWebServiceClientChannel(), true);

    /// <summary>
    /// Channel for client connection
    /// </summary>
    public Channel ClientChannel { get; set; }

    /// <summary>
    /// Gets the one and only instance
    /// </summary>
    public static GarnovexWebServiceClientChannel Instance
    {
      // The Lazy is built in thread-safe mode, so concurrent first callers share one channel and
      // the constructor runs only once per process.
      get { return _instance.Value; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="GarnovexWebServiceClientChannel"/> class.
    /// </summary>
    private GarnovexWebServiceClientChannel()
    {
      // Allow reconnect with backoff.
      var config = new List<ChannelOption>
      {
        new ChannelOption("grpc.initial_reconnect_backoff_ms", 100),
        new ChannelOption("grpc.max_receive_message_length", 134217728), // 128 MB
        new ChannelOption("grpc.max_send_message_length", 134217728) // 128 MB
      };

      // Get cert directory and thumbprint
      string certDirectory;

      // Either HttpContext or HostingEnvironment can supply the root; if neither yields a path, an
      // empty directory is passed on and the credential lookup must cope with it.
      try
      {
        var context = HttpContext.Current;
        // Outside a request HttpContext.Current is null, so the hosting environment maps the
        // application root instead.
        var root = context?.Server != null ? context.Server.MapPath("~") : HostingEnvironment.MapPath("~");
        if (!string.IsNullOrWhiteSpace(root))
        {
          certDirectory = Path.Combine(root, "Certificates");
        }
        else
        {
          // A blank root leaves no folder to combine, so the directory is left empty rather than
          // pointing at a relative "Certificates" folder.
          certDirectory = string.Empty;
        }
      }
      catch (ArgumentNullException)
      {
        certDirectory = string.Empty;
      }
      catch (ArgumentException)
      {
        certDirectory = string.Empty;
      }
      catch (NullReferenceException)
      {
        certDirectory = string.Empty;
      }

      var thumbprint = new RegistryReader().GetThumbprint();

      // Create Channel credentials
      var channelCredentials = new CredentialManagerRouter(certDirectory, thumbprint).GetChannelCredentials();

      // Get the server configuration
      var serverAddress = ConfigurationManager.AppSettings["GarnovexWebService"] ?? "localhost:23200";

      // No credentials means the channel falls back to plain text on the same address and options.
      if (channelCredentials == null)
      {
        // Insecure
        ClientChannel = new Channel(serverAddress, ChannelCredentials.Insecure, config);
      }
      else
      {
        // Secure
        ClientChannel = new Channel(serverAddress, channelCredentials, config);
      }
    }
  }
}
