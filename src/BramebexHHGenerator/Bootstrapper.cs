namespace BramebexHHGenerator
{
    using BramebexHHGenerator.Catcher;
    using CommonServiceLocator;
    using Connections;
    using Dispatch;
    using RendatoCardCatcher.Utils;
    using Unity;

    /// <summary>
    /// Sets up the services, the dispatcher and the web-client connection.
    /// </summary>
    internal static class Bootstrapper
    {
        /// <summary>
        /// Configures the service locator with a new container, creates and initializes the
        /// dispatcher, and registers the connection that hands it the web client's messages.
        /// </summary>
        public static IUnityContainer Configure()
        {
            IUnityContainer container = new UnityContainer();
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocator(container));
            container.RegisterSingleton<Messaging.EventAggregator>();
            container.RegisterType<Tables.IWindowInfo, TableRunningInfo>(ServiceKey.ForwardedHandReader.ToString());
            container.RegisterSingleton<IHandDataParser, HandDataParser>();
            container.RegisterSingleton<IHandSender, HandSender>();
            container.RegisterSingleton<ITableWindowService, TableWindowService>();
            container.RegisterSingleton<IWindowHelper, WindowHelper>();
            container.RegisterSingleton<IHandFileNamer, HandFileNamer>(ServiceKeys.GetHandFormatterKey(AppSettings.GetPokerSite(), AppSettings.GetAlternateFormat()));

            CommandDispatcher dispatcher = new CommandDispatcher();
            dispatcher.Initialize(new Context.InitContext(new Tracing.LogSink()));
            WebClientConnection connection = new WebClientConnection(dispatcher, AppSettings.GetWebClientPort());
            container.RegisterInstance(dispatcher);
            container.RegisterInstance<IConnection>(connection);
            container.RegisterInstance<ICommunicator>(connection);
            return container;
        }
    }
}
