using Microsoft.AspNet.SignalR;
using Microsoft.Owin;
using Microsoft.Owin.Cors;
using Owin;

[assembly: OwinStartup(typeof(RalriDex.BusinessLogic.Startup))]

namespace RalriDex.BusinessLogic
{
    /// <summary>
    /// OWIN startup for RalriDexHub.Start: SignalR for web pages of any origin.
    /// </summary>
    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            GlobalHost.HubPipeline.AddModule(new RalriDexHubLoggingPipelineModule());
            app.UseCors(CorsOptions.AllowAll);
            app.MapSignalR();
        }
    }
}
