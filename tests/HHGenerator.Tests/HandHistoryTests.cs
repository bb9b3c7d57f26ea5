/*
 * Tests that TableRunningInfo readers turn command sequences into hand-history XML files. The
 * constructor configures the container and enables both game kinds in the registry, and Dispose
 * removes them again after each test. Commands reach a reader either through the dispatcher in the
 * three-field form or directly through Play. CashHand builds a complete heads-up hand, and
 * WaitForFile polls for the written file, loads it and then deletes it.
 */
namespace HHGenerator.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Xml;
    using BramebexHHGenerator;
    using BramebexHHGenerator.Catcher;
    using CommonServiceLocator;
    using Newtonsoft.Json;
    using Registration;
    using RendatoCardCatcher.Utils;
    using Xunit;

    /// <summary>
    /// Job 5: the dispatcher's table readers write hand histories.
    /// </summary>
    public class HandHistoryTests : IDisposable
    {
        public HandHistoryTests()
        {
            // This call is made only for its effects; the tests then reach services through
            // ServiceLocator.Current.
            Bootstrapper.Configure();
            // Both game kinds are switched on so that a finished hand is written; one test removes
            // Cash to check that nothing is written then.
            LicenseStore.WriteRegistryValue(GameKind.Cash.ToString(), "True");
            LicenseStore.WriteRegistryValue(GameKind.Tournament.ToString(), "True");
        }

        public void Dispose()
        {
            RegistrySettings.Delete(GameKind.Cash.ToString());
            RegistrySettings.Delete(GameKind.Tournament.ToString());
        }

        [Fact]
        public void ACashHandIsWrittenWithItsNumberStacksNamesAndActions()
        {
            string table = "{handle:'0x1A',url:'" + HandHistoryTests.Url("cash", 555) + "'}";
            DispatcherTests.Send(ServiceLocator.Current.GetInstance<Dispatch.CommandDispatcher>(), 21, table, HandHistoryTests.CashHand(1001));

            // The expected file name joins the game kind, the url's pmid and the hand's stageNo:
            // Cash, 555 and 1001.
            XmlDocument hand = HandHistoryTests.WaitForFile("Cash_555_1001.xml");
            Assert.Equal("1001", hand.SelectSingleNode("HH/handnumber").InnerText);
            // The expected values line up with the blind posts' account plus bet over 100 for the
            // first two: (990+10)/100 and (980+20)/100 both give 10. Every later account is then
            // taken over 100, so 990 gives 9.9 and the five 980s give 9.8.
            Assert.Equal(new[] { "10", "10", "9.9", "9.8", "9.8", "9.8", "9.8", "9.8" }, HandHistoryTests.Values(hand, "//SetStack/@Stack"));
            Assert.Equal(new[] { "Hero", "Player2" }, HandHistoryTests.Values(hand, "HH/players/player/@name"));
            // One action is expected per POT_DISTRIBUTION_INFO and ACTION_INFO command, in order,
            // each joined with its seat.
            Assert.Equal(new[] { "PostSB1", "PostBB2", "Call1", "Check2" }, hand.SelectNodes("//PlayerAction").Cast<XmlElement>().Select(x => x.GetAttribute("Action") + x.GetAttribute("Seat")));
            Assert.Equal("Ac", hand.SelectSingleNode("HH/preflop/PocketCards/@Cards").Value);
        }

        [Fact]
        public void ATournamentHandGetsTheHerosPayoutAndFinalPosition()
        {
            TableRunningInfo reader = HandHistoryTests.NewReader();
            HandHistoryTests.Play(reader, HandHistoryTests.Url("tournament", 777), HandHistoryTests.CashHand(
                3001,
                "{pid:'PRIZE_INFORMATION',place:2}",
                "{pid:'TOURNEY_PLAYER_FINISHED',seat:1,rank:2,prize:'$12.50'}"));
            // Hand 3002 starts after all of hand 3001's commands; the test waits for hand 3001's
            // file only after this call.
            HandHistoryTests.Play(reader, HandHistoryTests.Url("tournament", 777), "{pid:'CURRENT_CARD_REQUEST',stageNo:3002}");

            XmlDocument hand = HandHistoryTests.WaitForFile("Tournament_777_3001.xml");
            // The prize '$12.50' is expected with the dollar sign moved to the end, and rank 2 as
            // the final position.
            Assert.Equal("12.50$", hand.SelectSingleNode("HH/payout").InnerText);
            Assert.Equal("2", hand.SelectSingleNode("HH/finalposition").InnerText);
            Assert.Equal("2", hand.SelectSingleNode("//TourneyPlayerFinished/@Place").Value);
            Assert.Equal("2", hand.SelectSingleNode("//HandNumberTableName/@FinishPlace").Value);
        }

        [Fact]
        public void AReplayEndsOnLockCardWithTheHerosFold()
        {
            // The commands start with ADD_TIME_BANK before the hand's stageNo and end with
            // LOCK_CARD. The file is expected in a Replay subfolder.
            HandHistoryTests.Play(
                HandHistoryTests.NewReader(),
                HandHistoryTests.Url("cash", 556),
                "{pid:'ADD_TIME_BANK'}",
                "{pid:'CURRENT_CARD_REQUEST',stageNo:2001}",
                "{pid:'USER_ACTION',tableState:8}",
                "{pid:'REQUEST_BUYIN',card1:[13,26],card2:[0,0]}",
                "{pid:'POT_DISTRIBUTION_INFO',seat:2,btn:128,account:980,bet:20}",
                "{pid:'LOCK_CARD'}");

            XmlDocument hand = HandHistoryTests.WaitForFile(Path.Combine("Replay", "Cash_556_2001.xml"));
            XmlElement last = hand.SelectNodes("//PlayerAction").Cast<XmlElement>().Last();
            Assert.Equal("Fold1", last.GetAttribute("Action") + last.GetAttribute("Seat"));
        }

        [Fact]
        public void AnOutOfOrderTableStateOrAGameKindNotEnabledWritesNothing()
        {
            TableRunningInfo outOfOrder = HandHistoryTests.NewReader();
            // Leaves out only the tableState:2 command, which is the second command of CashHand.
            HandHistoryTests.Play(outOfOrder, HandHistoryTests.Url("cash", 558), HandHistoryTests.CashHand(4001).Where(x => !x.Contains("tableState:2")).ToArray());
            // Removed before the second reader is made and played, so that hand's Cash kind is not
            // enabled.
            RegistrySettings.Delete(GameKind.Cash.ToString());
            TableRunningInfo notEnabled = HandHistoryTests.NewReader();
            HandHistoryTests.Play(notEnabled, HandHistoryTests.Url("cash", 559), HandHistoryTests.CashHand(4002));

            Assert.True(outOfOrder.IsInvalidHand);
            Assert.True(notEnabled.IsInvalidHand);
            // Hands are written on the thread pool, so this pause gives any file written by
            // mistake time to appear before the absence checks run.
            Thread.Sleep(200);
            Assert.False(File.Exists(Path.Combine(AppSettings.GetHandHistoryFolder(), "Cash_558_4001.xml")));
            Assert.False(File.Exists(Path.Combine(AppSettings.GetHandHistoryFolder(), "Cash_559_4002.xml")));
        }

        [Fact]
        public void CommunityCardsSentLateLandOnTheFlopTurnAndRiver()
        {
            // The three extra table states come before GAME_STATUS, so all five board cards arrive
            // in one message after them.
            HandHistoryTests.Play(HandHistoryTests.NewReader(), HandHistoryTests.Url("cash", 560), HandHistoryTests.CashHand(
                5001,
                "{pid:'USER_ACTION',tableState:16}",
                "{pid:'USER_ACTION',tableState:32}",
                "{pid:'USER_ACTION',tableState:64}",
                "{pid:'GAME_STATUS',bcard:[1,2,3,4,5]}"));

            XmlDocument hand = HandHistoryTests.WaitForFile("Cash_560_5001.xml");
            Assert.Equal(new[] { "2c", "3c", "4c" }, HandHistoryTests.Values(hand, "HH/flop/CommunityCard/@Card"));
            Assert.Equal(new[] { "5c" }, HandHistoryTests.Values(hand, "HH/turn/CommunityCard/@Card"));
            Assert.Equal(new[] { "6c" }, HandHistoryTests.Values(hand, "HH/river/CommunityCard/@Card"));
        }

        /// <summary>
        /// A heads-up hand: blinds, the hero's cards in seat 1, a call and a check, then the given
        /// commands and the final stacks.
        /// </summary>
        private static string[] CashHand(uint handNumber, params string[] beforeStacks)
        {
            // The given commands go before the closing STACK_INFORMATION, so with none given the
            // hand has ten commands.
            return new[]
            {
                "{pid:'CURRENT_CARD_REQUEST',stageNo:" + handNumber + "}",
                "{pid:'USER_ACTION',tableState:2}",
                "{pid:'TABLE_POSITION',seat:1}",
                "{pid:'POT_DISTRIBUTION_INFO',seat:1,btn:64,account:990,bet:10}",
                "{pid:'POT_DISTRIBUTION_INFO',seat:2,btn:128,account:980,bet:20}",
                "{pid:'USER_ACTION',tableState:8}",
                "{pid:'REQUEST_BUYIN',card1:[13,26],card2:[0,0]}",
                "{pid:'ACTION_INFO',seat:1,btn:4,account:980,bet:20}",
                "{pid:'ACTION_INFO',seat:2,btn:2,account:980}",
            }.Concat(beforeStacks).Concat(new[] { "{pid:'STACK_INFORMATION',account:[980,980]}" }).ToArray();
        }

        private static string Url(string gameType, uint matchId)
        {
            // matchId fills both pmid and ret, so Url("cash", 555) gives gnf=cash, pmid=555 and
            // ret=IGN-555.
            return string.Format("http://client.test/table?gnf={0}&chn=regular&lobby_handle=regular&tbno=6&pmid={1}&ret=IGN-{1}", gameType, matchId);
        }

        private static TableRunningInfo NewReader()
        {
            // The cast throws if the reader registered under this key is not a TableRunningInfo.
            return (TableRunningInfo)ServiceLocator.Current.GetInstance<Tables.IWindowInfo>(Dispatch.ServiceKey.ForwardedHandReader.ToString());
        }

        private static void Play(Tables.IWindowInfo reader, string url, params string[] commands)
        {
            foreach (string command in commands)
            {
                // Json.NET accepts the single-quoted strings and unquoted names these commands
                // use. The uid and handle are fixed, so only cmd and url vary from call to call.
                reader.ProcessData(new CatcherJsonDataObject { uid = "1", handle = "0x1A", url = url, cmd = JsonConvert.DeserializeObject<CommandJsonDataObject>(command) });
            }
        }

        /// <summary>
        /// Reads the hand once it is written (hands are sent on the thread pool) and removes it.
        /// </summary>
        private static XmlDocument WaitForFile(string name)
        {
            string path = Path.Combine(AppSettings.GetHandHistoryFolder(), name);
            // Retries while the file is missing or still being written. The filter lets the
            // exception through on the 101st attempt, after about ten seconds of 100 ms sleeps.
            for (int tries = 0; ; tries++)
            {
                try
                {
                    XmlDocument document = new XmlDocument();
                    document.Load(path);
                    // Deleting the file keeps a later run from reading an old hand.
                    File.Delete(path);
                    return document;
                }
                catch (Exception) when (tries < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }

        private static string[] Values(XmlDocument document, string xpath)
        {
            // Value holds the text for attribute nodes, which every XPath used here selects, and
            // is null for elements.
            return document.SelectNodes(xpath).Cast<XmlNode>().Select(x => x.Value).ToArray();
        }
    }
}
