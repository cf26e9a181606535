/*
 * Logs each exception raised while a hub handles an incoming call, then passes it on to SignalR's
 * base module for its usual error handling.
 */
using RalriDex.Logging;
using Microsoft.AspNet.SignalR.Hubs;

namespace RalriDex.BusinessLogic
{
    public class RalriDexHubLoggingPipelineModule : HubPipelineModule
    {
        protected override void OnIncomingError(ExceptionContext exceptionContext, IHubIncomingInvokerContext invokerContext)
        {
            RalriDexLogger.LogException(exceptionContext.Error);
            base.OnIncomingError(exceptionContext, invokerContext);
        }
    }
}
