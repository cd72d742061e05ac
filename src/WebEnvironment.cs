using System;
using System.Diagnostics.CodeAnalysis;
using Framework.Dependencies;
using Framework.Web.Types.Environment;


namespace Hmi.Web
{
    /// <summary>
    /// This class is Brownfield's implementation of the IWebEnvironment interface.
    /// </summary>
    [FactoryProductionTarget(typeof(IWebEnvironment))]
    public class WebEnvironment : IWebEnvironment
    {
        // This class only implements the methods imposed by the IWebEnvironment interface from Framework.Web.Types. 
        // If more methods are to be added, the IWebEnvironment interface has to be updated also.

        /// <summary>
        /// Not used
        /// </summary>
        public void Initialize()
        {
        }

        /// <summary>
        /// Methods to add behavior (call C# method) to Banner service application start event.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Performance",
            "CA1822:MarkMembersAsStatic",
            Justification = "This can be removed once the IWebEnvironment interface is updated from PME.")]
        public void Banner_ApplicationStart()
        {
        }

        /// <summary>
        /// Methods to add behavior (call C# method) to Banner service authenticate request event.
        /// With a return value true the request will go to the authentication provider for verification.
        /// With the value false the behavior is canceled.
        /// </summary>
        /// <param name="sender">The standard sender object</param>
        /// <param name="e">The standard event object</param>
        /// <returns>True = pass request to authentication provider for verification. False = behavior is canceled therefore authentication will fail.</returns>
        public bool Banner_AuthenticateRequest(object sender, EventArgs e)
        {
            return true;
        }

        /// <summary>
        /// Methods to add behavior (call C# method) to Banner service start request event.
        /// With a return value true the handler will execute.
        /// With the value false the behavior is canceled.
        /// </summary>
        /// <param name="sender">The standard sender object</param>
        /// <param name="e">The standard event object</param>
        /// <returns>True = pass request to authentication provider for verification. False = behavior is canceled </returns>
        public bool Banner_StartRequest(object sender, EventArgs e)
        {
            return true;
        }

        /// <summary>
        /// Methods to add behavior (call C# method) to Banner service end request event.
        /// With a return value true the handler will execute.
        /// With the value false the behavior is canceled.
        /// </summary>
        /// <param name="sender">The standard sender object</param>
        /// <param name="e">The standard event object</param>
        /// <returns>True = pass request to authentication provider for verification. False = behavior is canceled </returns>
        public bool Banner_EndRequest(object sender, EventArgs e)
        {
            return true;
        }

        /// <summary>
        /// Methods to add behavior (call C# method) to SystemDataService service application start event.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Performance",
            "CA1822:MarkMembersAsStatic",
            Justification = "This can be removed once the IWebEnvironment interface is updated from PME.")]
        public void SystemDataService_ApplicationStart()
        {
        }

        /// <summary>
        /// Methods to add behavior (call C# method) to SystemDataService service authenticate request event.
        /// With a return value true the request will go to the authentication provider for verification.
        /// With the value false the behavior is canceled.
        /// </summary>
        /// <param name="sender">The standard sender object</param>
        /// <param name="e">The standard event object</param>
        /// <returns>True = pass request to authentication provider for verification. False = behavior is canceled therefore authentication will fail.</returns>
        public bool SystemDataService_AuthenticateRequest(object sender, EventArgs e)
        {
            return true;
        }

        /// <summary>
        /// Methods to add behavior (call C# method) to SystemDataService service start request event.
        /// With a return value true the handler will execute.
        /// With the value false the behavior is canceled.
        /// </summary>
        /// <param name="sender">The standard sender object</param>
        /// <param name="e">The standard event object</param>
        /// <returns>True = pass request to authentication provider for verification. False = behavior is canceled </returns>
        public bool SystemDataService_StartRequest(object sender, EventArgs e)
        {
            return true;
        }

        /// <summary>
        /// Methods to add behavior (call C# method) to  SystemDataService service end request event.
        /// With a return value true the handler will execute.
        /// With the value false the behavior is canceled.
        /// </summary>
        /// <param name="sender">The standard sender object</param>
        /// <param name="e">The standard event object</param>
/// <returns>True = pass request to authentication provider for verification. False = behavior is canceled </returns>
        public bool SystemDataService_EndRequest(object sender, EventArgs e)
        {
            return true;
        }
    }
}
