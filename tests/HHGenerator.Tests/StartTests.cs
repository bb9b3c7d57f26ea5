/*
 * Runs the start-up path: Bootstrapper.Configure builds the Unity container, which the test
 * reaches both directly and through ServiceLocator.Current. Showing and closing MainForm must
 * connect and disconnect the shared connection. The assembly attribute makes every test run one at
 * a time because tests share static state.
 */
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HHGenerator.Tests
{
    using BramebexHHGenerator;
    using CommonServiceLocator;
    using Dispatch;
    using RendatoCardCatcher.Utils;
    using Unity;

    /// <summary>
    /// Job 1: the start.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void StartResolvesTheDispatcherAndAReaderAndTheFormListensUntilClosed()
        {
            IUnityContainer container = Bootstrapper.Configure();
            Assert.NotNull(container.Resolve<CommandDispatcher>());
            Assert.IsType<TableRunningInfo>(ServiceLocator.Current.GetInstance<Tables.IWindowInfo>(ServiceKey.ForwardedHandReader.ToString()));

            using (MainForm form = new MainForm())
            {
                Connections.IConnection connection = ServiceLocator.Current.GetInstance<Connections.IConnection>();
                form.Show();
                // Show alone is expected to connect, and Close disconnects before the using block
                // disposes the form.
                Assert.True(connection.IsConnected());
                form.Close();
                Assert.False(connection.IsConnected());
            }
        }
    }
}
