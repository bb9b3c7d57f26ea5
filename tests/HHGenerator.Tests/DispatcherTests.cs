/*
 * Tests the path of forwarded messages from raw bytes to table readers. Each test builds a
 * container and swaps the keyed reader registration for RecordingReader. It then either posts
 * bodies over HTTP to the connection or hands bytes straight to the dispatcher. RecordingReader's
 * static Made list counts the readers the container builds and keeps what each one received, so
 * the asserts check both how pieces are joined and which reader each message reaches.
 */
namespace HHGenerator.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Text;
    using BramebexHHGenerator;
    using BramebexHHGenerator.Catcher;
    using CommonServiceLocator;
    using Dispatch;
    using Unity;
    using Xunit;

    /// <summary>
    /// Jobs 3 and 4: forwarded messages reach the table readers.
    /// </summary>
    public class DispatcherTests
    {
        private static readonly string End = Strings.Resources.PepD9sAI71(29220);

        private static readonly string Start = Strings.Resources.PepD9sAI71(29226);

        private readonly IUnityContainer container;

        public DispatcherTests()
        {
            this.container = Bootstrapper.Configure();
            // In Unity a later registration under a name replaces an earlier one, so readers
            // resolved after this are RecordingReaders.
            this.container.RegisterType<Tables.IWindowInfo, RecordingReader>(ServiceKey.ForwardedHandReader.ToString());
            // Made is static, and xUnit builds a new class instance for each test, so clearing it
            // here keeps counts from leaking between tests.
            RecordingReader.Made.Clear();
        }

        [Fact]
        public void AMessageSentThroughTheConnectionInTwoPiecesReachesAReader()
        {
            Connections.IConnection connection = this.container.Resolve<Connections.IConnection>();
            connection.Connect();
            try
            {
                using (WebClient client = new WebClient())
                {
                    string address = string.Format("http://127.0.0.1:{0}/", AppSettings.GetWebClientPort());
                    // UploadData waits for the response, and Listen closes the response only after
                    // OnDataReceived returns. Each piece is therefore handled before the next is
                    // sent and before the asserts run.
                    client.UploadData(address, Encoding.ASCII.GetBytes("7|{pid:'SERIAL_READY',seat:3"));
                    // The second piece supplies the closing brace: joined, the pieces form
                    // {pid:'SERIAL_READY',seat:3} under key 7, which becomes both the uid and the
                    // table id.
                    client.UploadData(address, Encoding.ASCII.GetBytes("7|}//" + End));
                }
            }
            finally
            {
                connection.Disconnect();
            }

            CatcherJsonDataObject data = RecordingReader.Made.Single().Received.Single();
            Assert.Equal("7", data.uid);
            Assert.Equal("SERIAL_READY", data.cmd.pid);
            Assert.Equal(3, data.cmd.seat);
            Assert.Equal(7u, RecordingReader.Made[0].TableId());
        }

        [Fact]
        public void OnlyTheTwoFormsPassAndAFinalPieceNeedsABufferedPieceOrTheStartMarker()
        {
            CommandDispatcher dispatcher = this.container.Resolve<CommandDispatcher>();
            // Three fields with an empty-object middle field: this is the only pair expected to
            // reach a reader.
            DispatcherTests.Send(dispatcher, "8|{}|{pid:'A'", "8|{}|}//" + End);
            // Four fields in the open piece; nothing from key 9 is expected.
            DispatcherTests.Send(dispatcher, "9|x|y|{pid:'B'", "9|}//" + End);
            // A piece that is complete on its own, with no earlier piece and no start marker, is
            // still expected to be dropped.
            DispatcherTests.Send(dispatcher, "10|{pid:'C'}//" + End);

            Assert.Equal(new[] { "A" }, RecordingReader.Made.SelectMany(x => x.Received).Select(x => x.cmd.pid));
        }

        [Fact]
        public void TheStartMarkerClearsTheBufferAndAPayloadOrMiddleFieldThatIsNoJsonIsLogged()
        {
            CommandDispatcher dispatcher = this.container.Resolve<CommandDispatcher>();
            using (LogCapture log = new LogCapture())
            {
                // The start-marker message in the middle is expected to empty key 11's buffer,
                // leaving the closing piece alone.
                DispatcherTests.Send(dispatcher, "11|{pid:'LOST'", "11|" + Start + End, "11|}//" + End);
                DispatcherTests.Send(dispatcher, "12|x|{pid:'NO_TABLE'", "12|x|}//" + End);

                Assert.Empty(RecordingReader.Made);
                // The test expects one entry ending with this string-table text for each of the
                // two messages above.
                Assert.Equal(2, log.Messages.Count(x => x.EndsWith(Strings.Resources.PepD9sAI71(29232))));
            }
        }

        [Fact]
        public void ReadersAreMadeOncePerTableFollowTheirWindowToANewIdAndAreDroppedWithIt()
        {
            CommandDispatcher dispatcher = this.container.Resolve<CommandDispatcher>();
            // Keys 7 and 8 both name window 0x10, so C is expected on the first reader, which then
            // takes id 8. Key 7 with window 0x20 gets a second reader, for D.
            DispatcherTests.Send(dispatcher, 7, "{handle:'0x10'}", "{pid:'A'}", "{pid:'B'}");
            DispatcherTests.Send(dispatcher, 8, "{handle:'0x10'}", "{pid:'C'}");
            DispatcherTests.Send(dispatcher, 7, "{handle:'0x20'}", "{pid:'D'}");
            Assert.Equal(2, RecordingReader.Made.Count);
            Assert.Equal(new[] { "A", "B", "C" }, RecordingReader.Made[0].Received.Select(x => x.cmd.pid));
            Assert.Equal(8u, RecordingReader.Made[0].TableId());

            // Dropping window 0x10 through the aggregator leaves key 8 with no reader, so E makes
            // a third one. Key 7's reader for 0x20 survives and receives F.
            ServiceLocator.Current.GetInstance<Messaging.EventAggregator>().Publish(new WindowEvents.WindowHandleEvent(new IntPtr(0x10)));
            DispatcherTests.Send(dispatcher, 8, "{handle:'0x30'}", "{pid:'E'}");
            DispatcherTests.Send(dispatcher, 7, "{handle:'0x20'}", "{pid:'F'}");
            Assert.Equal(3, RecordingReader.Made.Count);
            Assert.Equal(new[] { "D", "F" }, RecordingReader.Made[1].Received.Select(x => x.cmd.pid));
        }

        [Fact]
        public void AReaderThatFailsIsLoggedAndTheNextMessageIsRead()
        {
            // The dispatcher is resolved after this line, so its readers are TableRunningInfo
            // instead of RecordingReader.
            this.container.RegisterType<Tables.IWindowInfo, RendatoCardCatcher.Utils.TableRunningInfo>(ServiceKey.ForwardedHandReader.ToString());
            CommandDispatcher dispatcher = this.container.Resolve<CommandDispatcher>();
            using (LogCapture log = new LogCapture())
            {
                // Here account is a single number, where the hand-history tests send an array. One
                // log entry is expected per message, which shows the second message is still read
                // after the first one fails.
                DispatcherTests.Send(dispatcher, "12|{pid:'STACK_INFORMATION',account:5", "12|}//" + End);
                DispatcherTests.Send(dispatcher, "12|{pid:'STACK_INFORMATION',account:6", "12|}//" + End);

                Assert.Equal(2, log.Messages.Count(x => x.EndsWith(Strings.Resources.PepD9sAI71(29396))));
            }
        }

        private static void Send(CommandDispatcher dispatcher, params string[] messages)
        {
            foreach (string message in messages)
            {
                // ASCII bytes go straight to the dispatcher, one message per call, skipping the
                // HTTP listener.
                dispatcher.OnDataReceived(Encoding.ASCII.GetBytes(message));
            }
        }

        /// <summary>
        /// Sends each command in the three-field form, whose middle field names the table's window
        /// and page, as an open piece and a closing one.
        /// </summary>
        internal static void Send(CommandDispatcher dispatcher, uint key, string table, params string[] commands)
        {
            foreach (string command in commands)
            {
                string prefix = key + "|" + table + "|";
                // Drops the command's last character, its closing brace, which the second piece
                // restores. For key 7, table {handle:'0x10'} and command {pid:'A'}, it sends
                // 7|{handle:'0x10'}|{pid:'A' and then 7|{handle:'0x10'}|}// followed by End.
                DispatcherTests.Send(dispatcher, prefix + command.Substring(0, command.Length - 1), prefix + "}//" + End);
            }
        }

        /// <summary>
        /// A reader that records what the dispatcher hands it, bound to the window the message
        /// names.
        /// </summary>
        internal class RecordingReader : Tables.IWindowInfo
        {
            public static readonly List<RecordingReader> Made = new List<RecordingReader>();

            public readonly List<CatcherJsonDataObject> Received = new List<CatcherJsonDataObject>();

            private IntPtr handle;

            private uint id;

            public RecordingReader()
            {
                // Every reader adds itself here, so the count shows how many readers the container
                // built.
                RecordingReader.Made.Add(this);
            }

            public IntPtr WindowHandle() => this.handle;

            public uint TableId() => this.id;

            public void SetTableId(uint id) => this.id = id;

            public void ProcessData<T>(T c)
            {
                CatcherJsonDataObject data = (CatcherJsonDataObject)(object)c;
                // A message without a handle keeps the window set by earlier messages.
                this.handle = data.handle != null ? new IntPtr(CatcherHelper.ParseHandle(data.handle)) : this.handle;
                this.Received.Add(data);
            }
        }
    }
}
