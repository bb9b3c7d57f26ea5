/*
 * Tracks the state of one poker table window from a stream of catcher JSON messages and turns each
 * completed hand into a hand-history document. ProcessData records the window handle and the URL
 * parameters, then ProcessCommand dispatches on the message's pid and appends typed Command
 * objects to handCommands through AddCommand. When stack information arrives, a replay hand is
 * locked, or the hero finishes with stacks known, a ready table's hand is validated. Missing
 * phases, stacks and pocket cards are inserted, nicknames are resolved, and the parser builds the
 * document, which is sent on a background task before the per-hand state is reset. Tournament
 * nicknames live in a static map that every instance shares under a reader-writer lock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using BramebexHHGenerator;
using BramebexHHGenerator.Catcher;
using BramebexHHGenerator.Helpers;
using CommonServiceLocator;
using Logging;
using Newtonsoft.Json.Linq;

namespace RendatoCardCatcher.Utils
{
    /// <summary>
    /// Contains table running information
    /// </summary>
    internal class TableRunningInfo : TableInfoBase, Tables.IWindowInfo
    {
        /// <summary>
        /// Guards tournamentPlayerNames for every instance in the process. New tournament keys and
        /// new nicknames are added under the write lock. Lookups use an upgradeable read lock,
        /// which can be raised to the write lock while it is held.
        /// </summary>
        private static readonly ReaderWriterLockSlim nameLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Maps a hand's TournamentKey to a map from registration number to generated nickname.
        /// Because it is static, a player keeps the same nickname across hands and across tables of
        /// one tournament, even when those tables are tracked by different instances.
        /// </summary>
        private static readonly Dictionary<long, Dictionary<int, string>> tournamentPlayerNames =
            new Dictionary<long, Dictionary<int, string>>();

        /// <summary>
        /// Set in OnCurrentCardRequest when the next hand starts, and reset just before a finished
        /// hand is sent. SendHand waits on it for up to FinalPositionWaitTimeout, so that final
        /// positions arriving before the next hand can still be written into the tournament
        /// document.
        /// </summary>
        protected ManualResetEventSlim nextHandEvent;
        /// <summary>
        /// Commands of the current hand, in the order the document builder reads them. Several
        /// helpers insert at fixed positions: the header at 0, starting stacks at 1, and other
        /// entries after the dealer or preflop phase. Changing the insertion order changes where
        /// each entry lands.
        /// </summary>
        protected List<Command> handCommands;
        /// <summary>
        /// PlayerAdded and PlayerRemoved commands that must survive Reset. OnCurrentCardRequest
        /// appends them after the new hand's header and then empties this list.
        /// </summary>
        protected List<Command> carriedOverCommands;
        protected Dictionary<int, int> startingStacks;
        /// <summary>
        /// Seat to the latest account amount seen in bet actions or antes, in hundredths. It feeds
        /// the stack lines written after preflop and is a fallback for the hero's amount on a
        /// replay lock.
        /// </summary>
        protected Dictionary<int, int> lastStacks;
        /// <summary>
        /// Seat to registration number from the feed, seeded with seats 1 to 9 mapped to 0. Most
        /// helpers read it with the indexer, so a seat outside its keys would throw
        /// KeyNotFoundException.
        /// </summary>
        protected Dictionary<int, int> regSeatNumbers;
        /// <summary>
        /// Written on the message thread by TOURNEY_PLAYER_FINISHED and read on the send task,
        /// hence the concurrent dictionary. Reset does not clear it, so entries persist across
        /// hands.
        /// </summary>
        protected ConcurrentDictionary<int, PlayerFinalPosition> finalPositions;
        /// <summary>
        /// Set when STACK_INFORMATION arrives and cleared by Reset. While it is set, AddCommand
        /// also queues seat changes for the next hand, and LOCK_CARD skips synthesizing the hero's
        /// fold.
        /// </summary>
        protected bool stackInfoReceived;
        /// <summary>
        /// Ensure AddStartingStacks and AddCurrentStacks insert their lines only once per hand,
        /// even though the completion path can run again before Reset.
        /// </summary>
        protected bool startingStacksAdded;
        protected bool currentStacksAdded;
        protected IHandDataParser handDataParser;
        /// <summary>
        /// True only when the URL carries a match id that differs from a previously known non-zero
        /// one. AddMissingPlayerNames clears the seat names when this is set for tournament or
        /// fast-fold hands.
        /// </summary>
        protected bool matchChanged;
        protected ICommunicator communicator;
        protected IHandSender handSender;
        protected ITableWindowService tableWindowService;
        protected IWindowHelper windowHelper;
        /// <summary>
        /// Read once from settings. Together with pokerSite, it selects the keyed IHandFileNamer
        /// used to name output.
        /// </summary>
        protected bool alternateFormat;
        protected PokerSiteEnum pokerSite;
        /// <summary>
        /// Makes the TOURNEY_WAITING emulation run only once per instance. Reset does not clear it.
        /// </summary>
        protected bool waitingHandled;
        /// <summary>
        /// Becomes true once a SERIAL_FINISHED for the known hero seat reports positive cash, and
        /// never returns to false.
        /// </summary>
        protected bool heroHasCash;
        /// <summary>
        /// The hero's account in hundredths. It is captured from REQUEST_DEALER in replay, or
        /// derived on LOCK_CARD, and is used as the account of a synthesized fold.
        /// </summary>
        private int heroAccount;

        /// <summary>
        /// All collaborators come from the ServiceLocator, so the container must be configured
        /// before any instance is created. Otherwise GetInstance fails here.
        /// </summary>
        public TableRunningInfo()
        {
            this.nextHandEvent = new ManualResetEventSlim(false);
            this.PlayerNames = new Dictionary<int, string>();
            this.communicator = ServiceLocator.Current.GetInstance<ICommunicator>();
            this.handSender = ServiceLocator.Current.GetInstance<IHandSender>();
            this.handDataParser = ServiceLocator.Current.GetInstance<IHandDataParser>();
            this.tableWindowService = ServiceLocator.Current.GetInstance<ITableWindowService>();
            this.windowHelper = ServiceLocator.Current.GetInstance<IWindowHelper>();
            this.InitializeState();
        }

        /// <summary>
        /// Creates the per-hand collections and reads site settings. Seeding regSeatNumbers with
        /// seats 1 to 9 lets indexer lookups for those seats succeed before any registration
        /// numbers arrive. CreatedAt records construction time in local time.
        /// </summary>
        private void InitializeState()
        {
            this.handCommands = new List<Command>();
            this.carriedOverCommands = new List<Command>();
            this.startingStacks = new Dictionary<int, int>();
            this.lastStacks = new Dictionary<int, int>();
            this.regSeatNumbers = Enumerable.Range(1, 9).ToDictionary(x => x, x => 0);
            this.finalPositions = new ConcurrentDictionary<int, PlayerFinalPosition>();
            this.CreatedAt = DateTime.Now;
            this.pokerSite = AppSettings.GetPokerSite();
            this.alternateFormat = AppSettings.GetAlternateFormat();
        }

        /// <summary>
        /// Milliseconds SendHand waits for the next hand before patching tournament final
        /// positions. Subclasses can override it, and a value of 0 or less skips the wait.
        /// </summary>
        protected virtual int FinalPositionWaitTimeout
        {
            get { return 7000; }
        }

        protected bool LogTournamentDetails { get; set; }

        /// <summary>
        /// A hand can only be completed when the hand number, match id and lobby handle are known,
        /// and there is either a window handle or the table is a replay. For example, a replay with
        /// a zero handle is ready once the other three are set.
        /// </summary>
        public bool IsReady
        {
            get
            {
                return this.HandNumber != 0 && this.MatchId != 0 &&
                       (this.TableWindowHandle != IntPtr.Zero || this.IsReplay) &&
                       !string.IsNullOrEmpty(this.LobbyHandle);
            }
        }

        public uint ClientId { get; set; }

        public string LobbyHandle { get; set; }

        public uint MatchId { get; set; }

        public uint FirstTableNumber { get; set; }

        public uint TableNumber { get; set; }

        public GameTypeEnum GameType { get; set; }

        public TableTypeEnum TableType { get; set; }

        public IntPtr TableWindowHandle { get; set; }

        public int SeatCount { get; set; }

        public VelocityEnum Velocity { get; set; }

        public bool IsPaused { get; set; }

        /// <summary>
        /// Returns MatchId for any game type other than Cash, and 0 for cash. A non-cash type that
        /// IsTournament does not cover still gets a non-zero id here.
        /// </summary>
        public uint TournamentId
        {
            get
            {
                return this.GameType != GameTypeEnum.Cash ? this.MatchId : 0;
            }
        }

        /// <summary>
        /// Only Tournament and SitAndGo count. This flag chooses the tournament paths for table
        /// number, final-position patching and registration checks.
        /// </summary>
        public bool IsTournament
        {
            get => this.GameType == GameTypeEnum.Tournament || this.GameType == GameTypeEnum.SitAndGo;
        }

        public bool IsReplay { get; set; }

        public bool TableChanged { get; set; }

        public uint HandNumber { get; private set; }

        public int SmallBlind { get; set; }

        public int BigBlind { get; set; }

        public int Buyin { get; set; }

        public int BuyinFee { get; set; }

        public TableState CurrentTableState { get; set; }

        public int DealerSeatNumber { get; set; }

        public bool IsInvalidHand { get; private set; }

        public int FinishPlace { get; set; }

        public bool HeroFinished { get; set; }

        public Dictionary<int, string> PlayerNames { get; }

        public int HeroSeat { get; private set; }

        /// <summary>
        ///     Time when the table information was created.
        /// </summary>
        public DateTime CreatedAt { get; private set; }

        public bool IsEmulatedTournament { get; private set; }

        /// <summary>
        /// Explicit interface members let the Tables code read the window handle and read or write
        /// ClientId as the table id.
        /// </summary>
        IntPtr Tables.IWindowInfo.WindowHandle() => this.TableWindowHandle;

        uint Tables.IWindowInfo.TableId() => this.ClientId;

        void Tables.IWindowInfo.SetTableId(uint id) => this.ClientId = id;

        /// <summary>
        /// Entry point for each message. Data that is not a CatcherJsonDataObject, including a
        /// non-null object of another type, throws ArgumentNullException, and a missing cmd throws
        /// ArgumentException. The handle is processed before the URL because ParseUrl's
        /// lobby-handle fallback only runs once a window handle is known.
        /// </summary>
        public virtual void ProcessData<T>(T data)
        {
            var catcherData = data as CatcherJsonDataObject;
            if (catcherData == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (catcherData.cmd == null)
            {
                throw new ArgumentException(nameof(catcherData.cmd));
            }

            this.SetWindowHandle(catcherData.handle);
            this.ParseUrl(catcherData.url);
            this.ProcessCommand(catcherData.cmd);
        }

        /// <summary>
        /// Reads game type, velocity, table type, seat count, match id and lobby handle from the
        /// message URL's query string. Note that the table type comes from the lobby_handle
        /// parameter and the seat count from tbno.
        /// </summary>
        private void ParseUrl(string url)
        {
            // Null, empty, or shorter-than-20-character URLs are ignored, so the previous table
            // values stay in place.
            if (string.IsNullOrEmpty(url) || url.Length < 20)
            {
                return;
            }

            try
            {
                var uri = new Uri(url);
                var query = HttpUtility.ParseQueryString(uri.Query);
                var gameTypeValue = query.Get("gnf");
                var velocityValue = query.Get("chn");
                var tableTypeValue = query.Get("lobby_handle");
                var seatCountValue = query.Get("tbno");
                var matchIdValue = query.Get("pmid");
                var returnValue = query.Get("ret");

                this.GameType = CatcherParser.ParseGameType(gameTypeValue);
                this.Velocity = CatcherParser.ParseVelocity(velocityValue);
                this.TableType = CatcherParser.ParseTableType(tableTypeValue);

                // int.Parse and uint.Parse throw when a parameter is missing or not numeric. The
                // catch below then logs the failure, and any properties already assigned above
                // keep their new values.
                this.SeatCount = int.Parse(seatCountValue);

                var matchId = uint.Parse(matchIdValue);

                // The first match id seen leaves matchChanged false. After that, any different id
                // sets it, and a later message with the same id clears it again.
                this.matchChanged = this.MatchId > 0 ? matchId != this.MatchId : false;

                this.MatchId = matchId;

                // For the site this checks, the decoded ret value has its "IGN-" text rewritten to
                // carry the seat count. For example, with SeatCount 6, "IGN-" becomes
                // "IGN2BSG-6-". Other sites use the decoded value as it is.
                this.LobbyHandle = this.pokerSite == PokerSiteEnum.Bovada
                    ? HttpUtility.UrlDecode(returnValue).Replace("IGN-",
                        string.Format("IGN2BSG-{0}-", this.SeatCount))
                    : HttpUtility.UrlDecode(returnValue);

                // When the URL gives no lobby handle but the window is known, one is derived from
                // the match id and stored with the window service.
                if (this.TableWindowHandle != IntPtr.Zero && string.IsNullOrEmpty(this.LobbyHandle))
                {
                    this.LobbyHandle = CatcherHelper.GetLobbyHandle(this.MatchId);
                    this.tableWindowService.SetLobbyHandle(this.TableWindowHandle, this.LobbyHandle);
                }
            }
            catch
            {
                // Errors are logged and swallowed, so a bad URL never stops the command in the
                // same message from being processed.
                Logger.Error(MethodBase.GetCurrentMethod().DeclaringType, this,
                    "Invalid BMP URL/Handle: ");
            }
        }

        /// <summary>
        /// Sets the table window handle if it is not known yet.
        /// </summary>
        /// <param name="handleText"></param>
        private void SetWindowHandle(string handleText)
        {
            // The handle is taken only once. Later messages cannot replace it, and "0x0" counts as
            // having no handle.
            if (this.TableWindowHandle != IntPtr.Zero || string.IsNullOrEmpty(handleText) || handleText.Equals("0x0"))
            {
                return;
            }

            var handle = CatcherHelper.ParseHandle(handleText);
            this.TableWindowHandle = new IntPtr(handle);
        }

        /// <summary>
        /// Dispatches one command by its pid. Most cases append hand commands or update table
        /// state. The block after the switch runs only when a case marks the hand complete, the
        /// hand is still valid, and IsReady holds.
        /// </summary>
        protected virtual void ProcessCommand(CommandJsonDataObject c)
        {
            // Checked before pid, so a message that carries only a game id still reaches the
            // OnGameId hook.
            if (c.gid != null)
            {
                this.OnGameId(c);
            }

            if (c.pid == null)
            {
                return;
            }

            var handComplete = false;
            // Upper-casing makes the pid match case-insensitive.
            var pid = c.pid.ToUpperInvariant();
            switch (pid)
            {
                case "REPLAY_JOINED":
                case "TOURNEY_JOINED":
                    this.OnJoined(c);
                    break;
                // Emulates sit-and-go table info at most once, so manually replayed hands can be
                // parsed without tournament details. The seat count and types set below are fixed
                // values, not taken from the message.
                case "TOURNEY_WAITING":
                    if (this.IsEmulatedTournament || this.waitingHandled)
                    {
                        break;
                    }

                    // we need to emulate the tournament info, but we still should be able to parse the manually replayed hands
                    this.IsEmulatedTournament = true;
                    this.SeatCount = 3;
                    this.GameType = GameTypeEnum.SitAndGo;
                    this.Velocity = VelocityEnum.Regular;
                    this.TableType = TableTypeEnum.Regular;
                    this.waitingHandled = true;
                    break;
                case "TOURNEY_REGISTER":
                    this.OnTourneyRegister(c);
                    break;
                // Marks the table as a replay and drops the current hand's commands and stacks.
                case "TOURNEY_FINISHED":
                    this.IsReplay = true;
                    this.Reset();
                    break;
                case "CURRENT_CARD_REQUEST":
                    this.OnCurrentCardRequest(c);
                    break;
                case "ADDITIONAL_REQUEST_REGISTER":
                    this.OnAdditionalRequest(c);
                    break;
                case "USER_ACTION":
                    this.OnTableState(c);
                    break;
                case "TABLE_POSITION":
                    this.OnTablePosition(c);
                    break;
                case "REQUEST_BUYIN":
                    this.AddPocketCards(c);
                    break;
                // Each value in bcard becomes one community card command, in array order.
                case "GAME_STATUS":
                    foreach (int boardCard in c.bcard)
                    {
                        this.AddCommunityCard(boardCard);
                    }

                    break;
                // Carries a single card whose text is parsed as an integer. Non-numeric text
                // throws FormatException.
                case "TOURNEY_REGISTER_CARD":
                    this.AddCommunityCard(c.card.ToString());
                    break;
                // The card field holds an array of card codes shown by c.seat. Each code becomes
                // its own CardShown command.
                case "TOURNEY_REGSEATNO_CARD":
                {
                    var shownCards = (c.card as JArray).Values<int>().ToArray();
                    foreach (var shownCard in shownCards)
                    {
                        this.AddShownCard(shownCard, c.seat);
                    }

                    break;
                }
                case "ACTION_INFO":
                    this.AddBetAction(c);
                    break;
                case "POT_DISTRIBUTION_INFO":
                    this.AddPlayerAction(c);
                    break;
                case "POT_DISTRIBUTION":
                    this.AddPotDistribution(c);
                    break;
                // The account array is indexed by seat minus one. Receiving it marks the hand
                // complete and turns on carry-over for later seat changes.
                case "STACK_INFORMATION":
                {
                    var stacks = (c.account as JArray).Values<int>().ToArray();
                    this.AddStacks(stacks);
                    handComplete = this.stackInfoReceived = true;
                    break;
                }
                case "TOURNEY_BLIND_INFO":
                    this.Buyin = c.buyin;
                    this.BuyinFee = c.buyinFee;
                    break;
                // Only the seat-change state matters here. A type of 0 removes the seat's player,
                // and any other type adds one.
                case "TOURNEY_INFO":
                    if ((PlayerStateEnum)c.state != PlayerStateEnum.SeatChange)
                    {
                        break;
                    }

                    if (c.type == 0)
                    {
                        this.RemovePlayer(c);
                    }
                    else
                    {
                        this.AddPlayer(c);
                    }

                    break;
                // In replay, seats the players listed with non-zero accounts (array index plus one
                // is the seat) and remembers the hero's account. Then, if registration numbers are
                // present, it stores them and processes the table state.
                case "REQUEST_DEALER":
                {
                    if (this.IsReplay)
                    {
                        var accounts = (c.account as JArray).Values<int>().ToArray();
                        var mySeatArray = c.mySeat as JArray;
                        // An empty mySeat array gives 0 from FirstOrDefault, and a missing one
                        // gives null. Neither matches a seat, so heroAccount is left unchanged.
                        int? mySeat = mySeatArray == null
                            ? (int?)null
                            : mySeatArray.Values<int>().FirstOrDefault();
                        for (var index = 0; index < accounts.Length; index++)
                        {
                            if (accounts[index] != 0)
                            {
                                var player = new CommandJsonDataObject
                                {
                                    account = accounts[index],
                                    seat = index + 1
                                };

                                this.AddPlayer(player);

                                if (index + 1 == mySeat)
                                {
                                    this.heroAccount = accounts[index];
                                }
                            }
                        }
                    }

                    if (c.regSeatNo == null)
                    {
                        break;
                    }

                    // Position i of the array sets the registration number of seat i+1. For
                    // example, [0, 512] sets seat 1 to 0 and seat 2 to 512. Seats beyond 9 are
                    // added to the map first.
                    var regSeats = (c.regSeatNo as JArray).Values<int>().ToArray();
                    for (var index = 0; index < regSeats.Length; index++)
                    {
                        var seat = index + 1;
                        if (!this.regSeatNumbers.ContainsKey(seat))
                        {
                            this.regSeatNumbers.Add(seat, 0);
                        }

                        this.regSeatNumbers[seat] = regSeats[index];
                    }

                    // Only reached when regSeatNo is present, so a REQUEST_DEALER without it
                    // records no table state.
                    this.OnTableState(c);
                    break;
                }
                // BUTTON messages carry per-seat ante and account arrays, which AddAntes turns
                // into ante actions.
                case "BUTTON":
                    this.AddAntes(c);
                    break;
                // A time-bank message switches the table to replay handling for the rest of its
                // life. Reset does not clear IsReplay.
                case "ADD_TIME_BANK":
                    this.IsReplay = true;
                    break;
                // Ends a replay hand. It is ignored outside replay or when nothing was recorded
                // for the hand.
                case "LOCK_CARD":
                    if (!this.IsReplay || this.handCommands.Count <= 0)
                    {
                        break;
                    }

                    // Without stack information, the hero's amount comes from the last SetStack
                    // for the hero seat (converted back to hundredths), then lastStacks, then
                    // startingStacks. The hand is validated first, and a fold for the hero is
                    // appended only if it is still valid and the hero has no fold yet.
                    if (!this.stackInfoReceived && this.HeroSeat != 0)
                    {
                        var heroStack = this.handCommands
                            .FindByCommandType<SetStackInfo>(CommandCodeEnum.SetStack)
                            .LastOrDefault(this.IsHeroStack);
                        if (heroStack != null)
                        {
                            this.heroAccount = this.ToCents(heroStack.Stack);
                        }
                        else if (this.lastStacks.ContainsKey(this.HeroSeat))
                        {
                            this.heroAccount = this.lastStacks[this.HeroSeat];
                        }
                        else if (this.startingStacks.ContainsKey(this.HeroSeat))
                        {
                            this.heroAccount = this.startingStacks[this.HeroSeat];
                        }

                        this.Validate();

                        if (!this.IsInvalidHand && !this.handCommands
                                .FindByCommandType<PlayerActionInfo>(CommandCodeEnum.PlayerAction)
                                .Any(this.IsHeroFold))
                        {
                            //insert fold info here
                            var fold = new CommandJsonDataObject
                            {
                                btn = (int)ButtonEnum.Fold,
                                seat = this.HeroSeat,
                                account = this.heroAccount
                            };
                            this.AddPlayerAction(fold);
                        }
                    }

                    // Set even when a fold was not added, so the completion block below decides
                    // with its own checks.
                    handComplete = true;
                    break;
                // Only the first message in which the hero finishes is handled. Later ones are
                // ignored once HeroFinished is set.
                case "PRIZE_INFORMATION":
                {
                    if (this.HeroFinished)
                    {
                        break;
                    }

                    this.AddPlayerFinished(c, out var heroFinished);
                    // The hand completes here only if the hero finished and stack information
                    // already arrived. Otherwise it waits for STACK_INFORMATION.
                    handComplete = heroFinished && this.stackInfoReceived;
                    if (!heroFinished)
                    {
                        break;
                    }

                    this.HeroFinished = true;
                    // The hero's FinishPlace is the place that its TournamentPlayerFinished
                    // command records.
                    this.FinishPlace = c.place;
                    break;
                }
                // The latest message per seat wins. SendHand later uses the hero seat's entry to
                // patch the payout and final position.
                case "TOURNEY_PLAYER_FINISHED":
                {
                    var finalPosition = new PlayerFinalPosition();
                    finalPosition.Seat = c.seat;
                    finalPosition.Rank = c.rank;
                    // CatcherHelper.ParsePrize turns the prize field into a decimal amount, which
                    // SendHand later writes as the payout.
                    finalPosition.Prize = CatcherHelper.ParsePrize(c.prize);
                    this.finalPositions.AddOrUpdate(finalPosition.Seat,
                        finalPosition, (key, oldValue) => finalPosition);
                    break;
                }
                // The first seat reported becomes the hero seat. Later SERIAL_READY messages
                // cannot change it, though AddPocketCards still can.
                case "SERIAL_READY":
                    if (this.HeroSeat != 0)
                    {
                        break;
                    }

                    this.HeroSeat = c.seat;
                    break;
                // Records whether the hero has cash. In replay, it also sets the seat's starting
                // stack from positive cash, but only while the table state is Unknown or
                // Preparing, that is, before play begins.
                case "SERIAL_FINISHED":
                    if (!this.heroHasCash && c.seat == this.HeroSeat)
                    {
                        this.heroHasCash = this.HeroSeat != 0 && c.cash > 0;
                    }

                    if (this.IsReplay)
                    {
                        if (this.CurrentTableState == TableState.Unknown || this.CurrentTableState == TableState.Preparing)
                        {
                            if (c.cash > 0)
                            {
                                if (this.startingStacks.ContainsKey(c.seat))
                                {
                                    this.startingStacks[c.seat] = c.cash;
                                }
                                else
                                {
                                    this.startingStacks.Add(c.seat, c.cash);
                                }
                            }
                        }
                    }

                    break;
                default:
                    break;
            }

            // Completion pipeline. Each insertion step below finds entries placed by earlier
            // steps: the preflop phase must exist before the empty pocket cards and current stacks
            // are placed after it. Reordering these calls changes the document.
            if (handComplete && !this.IsInvalidHand && this.IsReady)
            {
                // Validates again because commands may have changed since any earlier check. The
                // registration settings are also checked here.
                this.Validate();
                if (!this.IsInvalidHand)
                {
                    // The tournament table number is read from the window when no TOURNEY_REGISTER
                    // supplied one.
                    if (this.IsTournament && this.TableNumber == 0)
                    {
                        this.TableNumber = this.tableWindowService.GetTableNumber(this.TableWindowHandle);
                    }

                    this.UpdateHandNumberTableName();
                    this.AddWaitingPhase();
                    this.AddPreflopPhase();
                    this.AddEmptyPocketCards();
                    this.AddStartingStacks();
                    this.AddCurrentStacks();
                    if (this.IsReplay)
                    {
                        // Replay hands can contain not-enough-players phases, which are removed
                        // before the document is built.
                        this.RemoveNotEnoughPlayersPhases();
                    }

                    // HandRunner gets a copy of the list, so later changes to handCommands do not
                    // affect the built hand.
                    var hand = new HandRunner(this.handCommands.ToList());
                    hand.Velocity = this.Velocity;
                    hand.TableType = this.TableType;
                    hand.GameType = this.GameType;
                    // Runs after HandRunner has split the commands by street, because it moves
                    // cards between those per-street lists.
                    this.ReorderCommunityCards(hand);
                    this.SetHeroName(hand);
                    // The tournament entry must exist before name resolution. UpdatePlayerNames
                    // and AddMissingPlayerNames leave the nickname empty when the key is absent.
                    if (hand.CashOrTournament == CashOrTournament.Tournament)
                    {
                        nameLock.EnterWriteLock();
                        try
                        {
                            if (!tournamentPlayerNames.Keys.Contains(hand.TournamentKey))
                            {
                                tournamentPlayerNames.Add(hand.TournamentKey, new Dictionary<int, string>());
                            }
                        }
                        finally
                        {
                            nameLock.ExitWriteLock();
                        }

                        this.tableWindowService.SetLobbyHandle(this.TableWindowHandle, this.LobbyHandle);
                        this.tableWindowService.SetTournamentId(this.TableWindowHandle, this.TournamentId);
                    }

                    // Carried-over seat changes are applied before the document is built, and
                    // changes recorded during this hand are applied after it. The document
                    // therefore uses the names in place when the hand started, while PlayerNames
                    // is ready for the next hand.
                    this.UpdatePlayerNames(hand, true);
                    this.AddMissingPlayerNames(hand);
                    var document = this.handDataParser.BuildHandHistory(hand, this, out var isPartial);
                    this.UpdatePlayerNames(hand, false);

                    if (this.LogTournamentDetails)
                    {
                        Logger.Debug(MethodBase.GetCurrentMethod().DeclaringType, this,
                            string.Format(
                                "NewHandDetected_Tournament??Nickname={0}??FrameHandle={1},LobbyHandle={2},Buyin={3},TableNo={4}",
                                hand.HandNumber, this.TableWindowHandle, this.LobbyHandle, this.MatchId,
                                this.TableNumber));
                    }
                    else
                    {
                        Logger.Debug(MethodBase.GetCurrentMethod().DeclaringType, this,
                            string.Format("NewHandDetected_Cash??HandNumber={0}??FrameHandle={1}",
                                hand.HandNumber, this.TableWindowHandle));
                    }

                    // The file namer is resolved by a key built from the site and format settings.
                    var fileNamer = ServiceLocator.Current.GetInstance<IHandFileNamer>(
                        ServiceKeys.GetHandFormatterKey(this.pokerSite, this.alternateFormat));
                    var outputName = fileNamer.GetOutputName(this);

                    var result = new HandResult();
                    result.Document = document;
                    result.HandNumber = this.HandNumber.ToString();
                    result.OutputName = outputName;
                    result.IsPartial = isPartial;
                    result.IsReplay = this.IsReplay;

                    var flashTable = AppSettings.GetFlashTableOnHand();
                    if (flashTable)
                    {
                        this.windowHelper.FlashWindow(this.TableWindowHandle);
                    }

                    // Reset before sending, so the send task waits for the next hand's
                    // OnCurrentCardRequest, up to the timeout, before patching tournament results.
                    this.nextHandEvent.Reset();
                    this.OnBeforeSend();
                    // The document is already built, so the hand state can be reset immediately
                    // while sending continues on another thread.
                    this.SendHandAsync(result);
                    this.Reset();
                }
            }
        }

        /// <summary>
        /// Queues SendHand on the thread pool and returns at once. The task is not awaited, so its
        /// exceptions are not observed here.
        /// </summary>
        protected virtual void SendHandAsync(HandResult result)
        {
            Task.Run(() => this.SendHand(result));
        }

        /// <summary>
        /// For tournaments, it first waits for the next hand, up to the timeout. If a final
        /// position is known for the hero seat, it overwrites the HH/payout and HH/finalposition
        /// nodes. For example, a prize of 12.5 is written as "12.50$" using the current culture's
        /// N2 format. Errors while patching are logged, and the hand is still sent.
        /// </summary>
        protected virtual void SendHand(HandResult result)
        {
            if (this.IsTournament)
            {
                if (this.FinalPositionWaitTimeout > 0)
                {
                    this.nextHandEvent.Wait(this.FinalPositionWaitTimeout);
                }

                if (this.finalPositions.ContainsKey(this.HeroSeat))
                {
                    try
                    {
                        var playerFinalPosition = this.finalPositions[this.HeroSeat];

                        var payoutNode = result.Document.SelectSingleNode("HH/payout");

                        var finalPositionNode = result.Document.SelectSingleNode("HH/finalposition");
                        if (payoutNode != null)
                        {
                            payoutNode.InnerText = string.Format("{0:N2}$", playerFinalPosition.Prize);
                        }

                        if (finalPositionNode != null)
                        {
                            finalPositionNode.InnerText = playerFinalPosition.Rank.ToString();
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(MethodBase.GetCurrentMethod().DeclaringType, this,
                            string.Format("Exception occurred. {0}", result.HandNumber), ex);
                    }
                }
            }

            this.handSender.Send(result);
        }

        /// <summary>
        /// Collects the matches into an array first, because removing from handCommands while
        /// enumerating it would throw.
        /// </summary>
        private void RemoveNotEnoughPlayersPhases()
        {
            var phases = this.handCommands.Where(x =>
                    x.CommandCodeEnum == CommandCodeEnum.HandPhaseV2 && x.CommandObject != null &&
                    x.CommandObject is HandPhaseV2 phase && phase.Phase == HandPhaseEnum.NotEnoughPlayers)
                .ToArray();
            foreach (var command in phases)
            {
                this.handCommands.Remove(command);
            }
        }

        /// <summary>
        /// Hook for subclasses, called for every message that carries a game id.
        /// </summary>
        protected virtual void OnGameId(CommandJsonDataObject c)
        {
            //for override in parent
        }

        /// <summary>
        /// Hook for subclasses, called on REPLAY_JOINED and TOURNEY_JOINED.
        /// </summary>
        protected virtual void OnJoined(CommandJsonDataObject c)
        {
            //for override in parent
        }

        /// <summary>
        /// Hook for subclasses. ProcessCommand never calls it.
        /// </summary>
        protected virtual void OnTournamentEvent(CommandJsonDataObject c)
        {
            //for override in parent
        }

        /// <summary>
        /// The first TABLE_POSITION of a hand sets the dealer and adds one DealerSeat command.
        /// Reset sets DealerSeatNumber back to 0 for the next hand.
        /// </summary>
        protected virtual void OnTablePosition(CommandJsonDataObject c)
        {
            if (this.DealerSeatNumber != 0)
            {
                return;
            }

            this.AddDealerSeat(c.seat);
            this.DealerSeatNumber = c.seat;
        }

        /// <summary>
        /// Starts a new hand: the hand number comes from stageNo, then the header is inserted at
        /// index 0 and carried-over seat changes follow it. Setting nextHandEvent releases a
        /// pending SendHand.
        /// </summary>
        protected virtual void OnCurrentCardRequest(CommandJsonDataObject c)
        {
            this.HandNumber = c.stageNo;

            if (this.IsReplay == false)
            {
                // Seat changes from the finished hand are queued before Reset clears handCommands.
                // Doing it in the other order would lose them. In replay nothing is cleared and
                // only the invalid flag is lifted.
                var carriedOver = this.handCommands
                    .Where(x => x.CommandCodeEnum == CommandCodeEnum.PlayerAdded ||
                                x.CommandCodeEnum == CommandCodeEnum.PlayerRemoved).ToArray();
                carriedOver.ForEach(this.CarryOverCommand);
                this.Reset();
            }
            else
            {
                this.IsInvalidHand = false;
            }

            this.AddHandNumberTableName();

            // Carried-over commands keep the hand number they were stamped with, so
            // UpdateHandNumberTableName does not restamp them unless that number is 0.
            this.handCommands.AddRange(this.carriedOverCommands);
            this.carriedOverCommands.Clear();
            this.nextHandEvent.Set();
        }

        /// <summary>
        /// Handled exactly like a current card request, so it also starts a new hand.
        /// </summary>
        protected virtual void OnAdditionalRequest(CommandJsonDataObject c)
        {
            this.OnCurrentCardRequest(c);
        }

        /// <summary>
        /// Detects when the player is moved to another table, so that the following hands are
        /// tracked for the new table.
        /// </summary>
        /// <param name="c"></param>
        protected virtual void OnTourneyRegister(CommandJsonDataObject c)
        {
            if (this.GameType == GameTypeEnum.Tournament || this.GameType == GameTypeEnum.SitAndGo ||
                this.IsReplay)
            {
                if (this.TableNumber != 0 && this.TableNumber != c.tableNo)
                {
                    // player changed tables
                    this.TableChanged = true;
                }
            }

            if (this.IsTournament == false && this.IsReplay == false)
            {
                this.PlayerNames.Clear();
                this.Reset();
            }

            this.TableNumber = c.tableNo;

            if (this.FirstTableNumber == 0)
            {
                this.FirstTableNumber = this.TableNumber;
            }
        }

        /// <summary>
        /// The transition is checked against the previous state before it is overwritten. The same
        /// integer is then used both as the table state and as the phase code of the appended
        /// HandPhaseV2.
        /// </summary>
        protected virtual void OnTableState(CommandJsonDataObject c)
        {
            var tableState = CatcherParser.ParseTableState(c.tableState);
            this.ValidateTableState(tableState);
            this.CurrentTableState = (TableState)tableState;
            this.AddHandPhase(tableState);
        }

        protected virtual void OnBeforeSend()
        {
        }

        /// <summary>
        /// Clears only per-hand data. PlayerNames, regSeatNumbers, HeroSeat, HandNumber,
        /// finalPositions and carriedOverCommands survive, which is why callers queue carried-over
        /// commands before calling this.
        /// </summary>
        private void Reset()
        {
            this.handCommands.Clear();
            this.startingStacks.Clear();
            this.lastStacks.Clear();
            this.DealerSeatNumber = 0;
            this.CurrentTableState = TableState.Unknown;

            this.IsInvalidHand = false;
            this.stackInfoReceived = false;
            this.startingStacksAdded = false;
            this.currentStacksAdded = false;
        }

        /// <summary>
        /// Builds the hand header and inserts it at index 0. Tournament and replay tables use
        /// TableNumber as the table name, and cash tables use MatchId. Buy-in amounts are converted
        /// to dollars.
        /// </summary>
        private void AddHandNumberTableName()
        {
            var handNumberTableName = new HandNumberTableName();
            handNumberTableName.HandNumber = this.HandNumber;
            handNumberTableName.TableNumber = this.IsTournament || this.IsReplay ? this.TableNumber : this.MatchId;
            handNumberTableName.LobbyHandle = this.LobbyHandle;
            handNumberTableName.SeatCount = this.SeatCount;
            handNumberTableName.WindowHandle = this.TableWindowHandle.ToInt32();
            handNumberTableName.TournamentId = this.TournamentId;
            handNumberTableName.IsTournament = this.IsTournament;
            handNumberTableName.Buyin = this.ToDollars(this.Buyin);
            handNumberTableName.BuyinFee = this.ToDollars(this.BuyinFee);
            handNumberTableName.TableChanged = this.TableChanged;
            handNumberTableName.GameType = this.GameType;
            handNumberTableName.FinishPlace = this.FinishPlace;

            this.AddCommand(CommandCodeEnum.HandNumberTableName, handNumberTableName, 0);
        }

        /// <summary>
        /// The integer is both stored as PhaseCode and cast to HandPhaseEnum, so table-state values
        /// and phase values must share numbering.
        /// </summary>
        private void AddHandPhase(int phaseCode)
        {
            var handPhase = new HandPhaseV2();
            handPhase.PhaseCode = phaseCode;
            handPhase.Phase = (HandPhaseEnum)phaseCode;

            this.AddCommand(CommandCodeEnum.HandPhaseV2, handPhase);
        }

        /// <summary>
        /// Called once per hand from OnTablePosition. AddWaitingPhase later inserts the waiting
        /// phase right after this command.
        /// </summary>
        private void AddDealerSeat(int seat)
        {
            var dealerSeat = new DealerSeatInfo();
            dealerSeat.Seat = seat;

            this.AddCommand(CommandCodeEnum.DealerSeat, dealerSeat);
        }

        /// <summary>
        /// Reads properties card1 to card9 by reflection. Each card code in a non-null array
        /// becomes one PocketCards command for that seat. The hero seat becomes the last seat whose
        /// card converts to non-empty text. For example, card3 holding two codes gives two seat-3
        /// commands and sets HeroSeat to 3.
        /// </summary>
        private void AddPocketCards(CommandJsonDataObject c)
        {
            for (var seat = 1; seat < 10; seat++)
            {
                var propertyName = string.Format("card{0}", seat);
                var property = typeof(CommandJsonDataObject).GetProperty(propertyName);
                var cards = property.GetValue(c, null) as int[];

                if (cards != null)
                {
                    foreach (var card in cards)
                    {
                        var cardText = CatcherHelper.ToCardString(card);
                        if (!string.IsNullOrEmpty(cardText))
                        {
                            //dealt hand exists
                            this.HeroSeat = seat;
                        }

                        var pocketCards = new PocketCardsInfo();
                        pocketCards.Seat = seat;
                        pocketCards.Cards = cardText;
                        pocketCards.RegSeatNo = this.regSeatNumbers[seat];

                        this.AddCommand(CommandCodeEnum.PocketCards, pocketCards);
                    }
                }
            }
        }

        /// <summary>
        /// Parses the card text with int.Parse, which throws on non-numeric text, then uses the
        /// integer overload.
        /// </summary>
        private void AddCommunityCard(string cardText)
        {
            var card = int.Parse(cardText);
            this.AddCommunityCard(card);
        }

        /// <summary>
        /// The card code is converted to text by CatcherHelper.ToCardString, and commands are
        /// appended in arrival order. ReorderCommunityCards relies on that order.
        /// </summary>
        private void AddCommunityCard(int card)
        {
            var communityCard = new CommunityCardInfo();
            communityCard.Card = CatcherHelper.ToCardString(card);

            this.AddCommand(CommandCodeEnum.CommunityCard, communityCard);
        }

        /// <summary>
        /// Records one shown card for a seat, together with the seat's registration number.
        /// </summary>
        private void AddShownCard(int card, int seat)
        {
            var cardShown = new CardShownInfo();
            cardShown.Card = CatcherHelper.ToCardString(card);
            cardShown.Seat = seat;
            cardShown.RegSeatNo = this.regSeatNumbers[seat];

            this.AddCommand(CommandCodeEnum.CardShown, cardShown);
        }

        /// <summary>
        /// Records a bet action, fixes the seat's starting stack if this is its first message, and
        /// stores the message's account as the seat's latest stack. For example, a button equal to
        /// ButtonEnum.Call gives Call, and any unlisted button such as Fold gives Raise.
        /// </summary>
        private void AddBetAction(CommandJsonDataObject c)
        {
            var button = int.Parse(c.btn.ToString());
            // The call and check buttons give those actions. Every other button value is recorded
            // as a raise.
            var action = button switch
            {
                (int)ButtonEnum.Call => PlayerActionEnum.Call,
                (int)ButtonEnum.Check => PlayerActionEnum.Check,
                _ => PlayerActionEnum.Raise
            };

            var playerAction = new PlayerActionInfo();
            playerAction.Seat = c.seat;
            playerAction.ActionCode = (int)action;
            playerAction.Action = action;
            playerAction.RegSeatNo = this.regSeatNumbers[c.seat];

            this.AddCommand(CommandCodeEnum.PlayerAction, playerAction);
            this.UpdateStartingStack(c);

            // Despite the variable's name, this is the account value, which becomes the seat's
            // latest stack for AddCurrentStacks.
            var amountBet = int.Parse(c.account.ToString());
            if (!this.lastStacks.ContainsKey(c.seat))
            {
                this.lastStacks.Add(c.seat, amountBet);
            }
            else
            {
                this.lastStacks[c.seat] = amountBet;
            }
        }

        /// <summary>
        /// Unlike AddBetAction, the button is mapped through CatcherHelper.ToPlayerAction, and a
        /// SetStack with the account is appended. The synthesized fold, pot distributions and antes
        /// all pass through here.
        /// </summary>
        private void AddPlayerAction(CommandJsonDataObject c)
        {
            var buttonValue = int.Parse(c.btn.ToString());
            var button = (ButtonEnum)buttonValue;
            var action = CatcherHelper.ToPlayerAction(button);

            var playerAction = new PlayerActionInfo();
            playerAction.Seat = c.seat;
            playerAction.ActionCode = (int)action;
            playerAction.Action = action;
            playerAction.RegSeatNo = this.regSeatNumbers[c.seat];

            this.AddCommand(CommandCodeEnum.PlayerAction, playerAction);
            this.UpdateStartingStack(c);
            this.AddStack(c);
        }

        /// <summary>
        /// The four arrays are parallel and indexed by seat minus one. Seats whose button is 0 are
        /// skipped. The button, bet and raise arrays must be at least as long as accounts, or
        /// indexing throws.
        /// </summary>
        private void AddPotDistribution(CommandJsonDataObject c)
        {
            var buttons = (c.btn as JArray).Values<int>().ToArray();

            var accounts = (c.account as JArray).Values<int>().ToArray();

            var bets = (c.bet as JArray).Values<int>().ToArray();

            var raises = (c.raise as JArray).Values<int>().ToArray();

            for (var index = 0; index < accounts.Length; index++)
            {
                if (buttons[index] != 0)
                {
                    var distribution = new CommandJsonDataObject
                    {
                        account = accounts[index],
                        bet = bets[index],
                        btn = buttons[index],
                        raise = raises[index],
                        seat = index + 1
                    };
                    this.AddPlayerAction(distribution);
                }
            }
        }

        /// <summary>
        /// Each seat with a non-zero ante gets an Ante action. For example, with antes [0, 50] and
        /// accounts [0, 950], seat 2's starting stack becomes 950 + 50 = 1000 if it is not already
        /// known. lastStacks is only filled when the seat has no entry yet, so a later bet still
        /// overwrites it.
        /// </summary>
        private void AddAntes(CommandJsonDataObject c)
        {
            var accounts = (c.account as JArray).Values<int>().ToArray();

            var antes = (c.ante as JArray).Values<int>().ToArray();

            for (var index = 0; index < antes.Length; index++)
            {
                if (antes[index] != 0)
                {
                    var seat = index + 1;
                    var ante = new CommandJsonDataObject
                    {
                        account = accounts[index],
                        bet = 0,
                        raise = 0,
                        btn = (int)ButtonEnum.Ante,
                        ante = antes[index],
                        seat = seat
                    };
                    this.AddPlayerAction(ante);

                    if (!this.lastStacks.ContainsKey(seat))
                    {
                        this.lastStacks.Add(seat, accounts[index]);
                    }
                }
            }
        }

        /// <summary>
        /// Stamps the current HandNumber. Index -1 appends, and any other index inserts there.
        /// After stack information has arrived, seat changes are flagged as carried over and also
        /// queued for the next hand, while staying in this hand's list.
        /// </summary>
        private void AddCommand(CommandCodeEnum code, object commandObject, int index = -1)
        {
            var command = new Command
            {
                CommandCode = (int)code,
                CommandCodeEnum = code,
                HandNumber = this.HandNumber,
                CommandObject = commandObject
            };
            if (index > -1)
            {
                this.handCommands.Insert(index, command);
            }
            else
            {
                this.handCommands.Add(command);
            }

            if (this.stackInfoReceived)
            {
                if (code == CommandCodeEnum.PlayerAdded || code == CommandCodeEnum.PlayerRemoved)
                {
                    if (commandObject is PlayerAddedInfo playerAdded)
                    {
                        playerAdded.IsCarriedOver = true;
                    }

                    if (commandObject is PlayerRemovedInfo playerRemoved)
                    {
                        playerRemoved.IsCarriedOver = true;
                    }

                    this.carriedOverCommands.Add(command);
                }
            }
        }

        /// <summary>
        /// The starting stack is the account plus the raise if it is non-zero (otherwise the bet),
        /// plus ante and dead money. For example, account 950, bet 50, raise 0 and ante 0 give
        /// 1000, while raise 200 with bet 50 gives 950 + 200 = 1150. Missing fields count as 0.
        /// </summary>
        private void UpdateStartingStack(CommandJsonDataObject c, bool overwrite = false)
        {
            // Only the first message for a seat fixes its starting stack. Passing overwrite as true
            // overwrites it; replay AddPlayer does this.
            if (this.startingStacks.ContainsKey(c.seat) && !overwrite)
            {
                return;
            }

            // Values are parsed from ToString, so JSON numbers and numeric strings both work, and
            // anything else throws FormatException.
            var account = c.account != null ? int.Parse(c.account.ToString()) : 0;
            var raise = c.raise != null ? int.Parse(c.raise.ToString()) : 0;
            var bet = c.bet != null ? int.Parse(c.bet.ToString()) : 0;
            var ante = c.ante != null ? int.Parse(c.ante.ToString()) : 0;
            var dead = c.dead != null ? int.Parse(c.dead.ToString()) : 0;
            var wager = raise != 0 ? raise : bet;
            var moneyInHand = account + wager + ante + dead;
            if (this.startingStacks.ContainsKey(c.seat))
            {
                this.startingStacks[c.seat] = moneyInHand;
            }
            else
            {
                this.startingStacks.Add(c.seat, moneyInHand);
            }
        }

        /// <summary>
        /// Appends one SetStack for the message's seat, with the account converted to dollars.
        /// </summary>
        private void AddStack(CommandJsonDataObject c)
        {
            var account = int.Parse(c.account.ToString());
            var setStack = new SetStackInfo();
            setStack.Seat = c.seat;
            setStack.Stack = this.ToDollars(account);
            setStack.RegSeatNo = this.regSeatNumbers[c.seat];

            this.AddCommand(CommandCodeEnum.SetStack, setStack);
        }

        /// <summary>
        /// Index i of the array is seat i+1. Only seats with a known starting stack get a SetStack,
        /// so empty seats are skipped.
        /// </summary>
        private void AddStacks(int[] stacks)
        {
            for (int index = 0; index < stacks.Length; index++)
            {
                var seat = index + 1;
                if (this.startingStacks.ContainsKey(seat))
                {
                    var setStack = new SetStackInfo();
                    setStack.Seat = seat;
                    setStack.Stack = this.ToDollars(stacks[index]);
                    setStack.RegSeatNo = this.regSeatNumbers[seat];

                    this.AddCommand(CommandCodeEnum.SetStack, setStack);
                }
            }
        }

        /// <summary>
        /// Overwrites the seat's registration number, or sets 0 when none is given. The player
        /// counts as hero when the message carries a nickname. In replay, the starting stack is
        /// overwritten from this message even if one exists.
        /// </summary>
        private void AddPlayer(CommandJsonDataObject c)
        {
            var regSeatNo = c.regSeatNo != null ? int.Parse(c.regSeatNo.ToString()) : 0;
            this.regSeatNumbers[c.seat] = regSeatNo;
            var playerAdded = new PlayerAddedInfo();
            playerAdded.RegSeatNo = regSeatNo;
            playerAdded.Seat = c.seat;
            playerAdded.IsHero = !string.IsNullOrEmpty(c.nickname);

            this.AddCommand(CommandCodeEnum.PlayerAdded, playerAdded);

            if (this.IsReplay)
            {
                this.UpdateStartingStack(c, true);
            }
        }

        /// <summary>
        /// Only the seat is recorded. UpdatePlayerNames later removes the seat's name when it
        /// processes this command.
        /// </summary>
        private void RemovePlayer(CommandJsonDataObject c)
        {
            var playerRemoved = new PlayerRemovedInfo();
            playerRemoved.Seat = c.seat;

            this.AddCommand(CommandCodeEnum.PlayerRemoved, playerRemoved);
        }

        /// <summary>
        /// Maps the registration number back to a seat through regSeatNumbers. FinishPlace is set
        /// even when no seat matches. A missing regSeatNo is treated as 0, which matches a seat
        /// whose number is still 0. heroFinished is true only when the matched seat is the hero's.
        /// </summary>
        private void AddPlayerFinished(CommandJsonDataObject c, out bool heroFinished)
        {
            heroFinished = false;
            var regSeatNo = c.regSeatNo != null ? int.Parse(c.regSeatNo.ToString()) : 0;

            var seat = this.regSeatNumbers.Where(x => x.Value == regSeatNo).Select(x => x.Key)
                .FirstOrDefault();

            this.FinishPlace = c.place;

            if (seat == 0)
            {
                return;
            }

            var playerFinished = new TournamentPlayerFinished();
            playerFinished.RegSeatNo = regSeatNo;
            playerFinished.Place = c.place;
            playerFinished.Seat = seat;

            if (seat == this.HeroSeat)
            {
                heroFinished = true;
            }

            this.AddCommand(CommandCodeEnum.TourneyPlayerFinished, playerFinished);
        }

        /// <summary>
        /// Marks the hand invalid on the first failing check: no header, no player action, more
        /// than five community cards, or game kind not enabled in registration. A hand that passes
        /// every check is left unchanged, and the flag is never cleared here.
        /// </summary>
        private void Validate()
        {
            if (this.handCommands.Any(x => x.CommandCodeEnum == CommandCodeEnum.HandNumberTableName) == false)
            {
                this.IsInvalidHand = true;
                return;
            }

            if (this.handCommands.Any(x => x.CommandCodeEnum == CommandCodeEnum.PlayerAction) == false)
            {
                this.IsInvalidHand = true;
                return;
            }

            var communityCards = this.handCommands
                .FindByCommandType<CommunityCardInfo>(CommandCodeEnum.CommunityCard).ToArray();

            //anything over 5 community cards is bad
            if (communityCards.Length > 5)
            {
                this.IsInvalidHand = true;
                return;
            }

            if (this.IsTournament && !FrmRegistration.IsEnabledFor(GameKind.Tournament))
            {
                Logger.Warn(MethodBase.GetCurrentMethod().DeclaringType,
                    "Catcher not setup for tournaments.  Check File > Settings and select the one you are using.");
                this.IsInvalidHand = true;
                return;
            }

            if (!this.IsTournament && !FrmRegistration.IsEnabledFor(GameKind.Cash))
            {
                Logger.Warn(MethodBase.GetCurrentMethod().DeclaringType,
                    "Catcher not setup for cash games.  Check File > Settings and select the one you are using.");
                this.IsInvalidHand = true;
                return;
            }
        }

        /// <summary>
        /// Skipped in replay. A hand from an Unknown state must start with Initializing or
        /// Preparing, and Initializing may jump straight to Preflop. Repeating the current state,
        /// or skipping ahead in stateOrder except into Unknown, ShowDown or ShowStacks, marks the
        /// hand invalid.
        /// </summary>
        private void ValidateTableState(int tableState)
        {
            if (this.IsReplay)
            {
                return;
            }

            var newState = (TableState)tableState;
            if (this.CurrentTableState == TableState.Unknown && newState != TableState.Initializing &&
                newState != TableState.Preparing)
            {
                this.IsInvalidHand = true;
                return;
            }

            if (this.CurrentTableState == TableState.Initializing &&
                newState == TableState.Preflop)
            {
                return;
            }

            if (newState == this.CurrentTableState)
            {
                this.IsInvalidHand = true;
                return;
            }

            // Expected order of table-state values. For example, moving from the value at position
            // 3 to the one at position 4 passes, while moving to position 5 makes the difference 2
            // and invalidates the hand.
            var stateOrder =
                new int[] { 0, 1, 2, 4, 8, 16, 32, 64, 4096, 8192, 32768, 65536 };

            var oldIndex = CatcherHelper.IndexOf(stateOrder, x => x == (int)this.CurrentTableState);
            var newIndex = CatcherHelper.IndexOf(stateOrder, x => x == tableState);
            if (this.CurrentTableState != TableState.Unknown
                && newState != TableState.Unknown
                && newState != TableState.ShowDown
                && newState != TableState.ShowStacks
                && newIndex - oldIndex != 1)
            {
                this.IsInvalidHand = true;
            }
        }

        /// <summary>
        /// Inserts each starting stack at index 1, right after the header, walking seats in
        /// descending order. For seats 2 and 5, seat 5 goes in first and seat 2 is then inserted
        /// before it, giving header, seat 2, seat 5.
        /// </summary>
        private void AddStartingStacks()
        {
            if (this.startingStacksAdded)
            {
                return;
            }

            foreach (var stack in this.startingStacks.OrderByDescending(x => x.Key))
            {
                var setStack = new SetStackInfo();
                setStack.Seat = stack.Key;
                setStack.Stack = this.ToDollars(stack.Value);
                setStack.RegSeatNo = this.regSeatNumbers[stack.Key];

                this.AddCommand(CommandCodeEnum.SetStack, setStack, 1);
            }

            this.startingStacksAdded = true;
        }

        /// <summary>
        /// Places stack lines right after the preflop phase, again inserting in descending seat
        /// order so they end up ascending. Each seat uses its lastStacks amount when one exists,
        /// otherwise its starting stack.
        /// </summary>
        private void AddCurrentStacks()
        {
            if (this.currentStacksAdded)
            {
                return;
            }

            foreach (var stack in this.startingStacks.OrderByDescending(x => x.Key))
            {
                int moneyInHand;
                if (this.lastStacks.ContainsKey(stack.Key))
                {
                    moneyInHand = this.lastStacks[stack.Key];
                }
                else
                {
                    moneyInHand = stack.Value;
                }

                var setStack = new SetStackInfo();
                setStack.Seat = stack.Key;
                setStack.Stack = this.ToDollars(moneyInHand);
                setStack.RegSeatNo = this.regSeatNumbers[stack.Key];
                var index = this.handCommands.FindIndex(x =>
                    x.CommandCodeEnum == CommandCodeEnum.HandPhaseV2 &&
                    ((HandPhaseV2)x.CommandObject).Phase == HandPhaseEnum.Preflop);
                this.AddCommand(CommandCodeEnum.SetStack, setStack, index + 1);
            }

            this.currentStacksAdded = true;
        }

        /// <summary>
        /// Refreshes the header with values that may have arrived after the hand started, such as
        /// table number, lobby handle and buy-ins. Commands stamped with hand number 0 get the
        /// current one, and other stamps are left as they are.
        /// </summary>
        protected virtual void UpdateHandNumberTableName()
        {
            var handNumberTableName = this.handCommands
                .FindByCommandType<HandNumberTableName>(CommandCodeEnum.HandNumberTableName)
                .FirstOrDefault();
            if (handNumberTableName == null)
            {
                return;
            }

            handNumberTableName.TableNumber = this.IsTournament || this.IsReplay ? this.TableNumber : this.MatchId;
            handNumberTableName.LobbyHandle = this.LobbyHandle;
            handNumberTableName.SeatCount = this.SeatCount;
            handNumberTableName.WindowHandle = this.TableWindowHandle.ToInt32();
            handNumberTableName.TournamentId = this.TournamentId;
            handNumberTableName.IsTournament = this.IsTournament;
            handNumberTableName.Buyin = this.ToDollars(this.Buyin);
            handNumberTableName.BuyinFee = this.ToDollars(this.BuyinFee);
            handNumberTableName.GameType = this.GameType;
            handNumberTableName.TableChanged = this.TableChanged;
            handNumberTableName.FinishPlace = this.FinishPlace;

            foreach (var command in this.handCommands)
            {
                if (command.HandNumber == 0)
                {
                    command.HandNumber = this.HandNumber;
                }
            }
        }

        /// <summary>
        /// Adds a WaitingForBB phase right after the dealer command unless one exists. Without a
        /// dealer command, FindIndex returns -1, and the phase goes to index 0.
        /// </summary>
        private void AddWaitingPhase()
        {
            var waitingPhase = this.handCommands
                .FindByCommandType<HandPhaseV2>(CommandCodeEnum.HandPhaseV2)
                .FirstOrDefault(x => x.Phase == HandPhaseEnum.WaitingForBB);
            if (waitingPhase != null)
            {
                return;
            }

            var dealerIndex = this.handCommands.FindIndex(x => x.CommandCodeEnum == CommandCodeEnum.DealerSeat);

            var handPhase = new HandPhaseV2();
            handPhase.Phase = HandPhaseEnum.WaitingForBB;
            handPhase.PhaseCode = (int)HandPhaseEnum.WaitingForBB;
            this.AddCommand(CommandCodeEnum.HandPhaseV2, handPhase, dealerIndex + 1);
        }

        /// <summary>
        /// Places the preflop phase after the first Post, then PostBB, then PostSB. A match at
        /// index 0 counts as not found by this test, and if none is found, the phase is inserted at
        /// index 0.
        /// </summary>
        private void AddPreflopPhase()
        {
            var preflopPhase = this.handCommands
                .FindByCommandType<HandPhaseV2>(CommandCodeEnum.HandPhaseV2)
                .FirstOrDefault(x => x.Phase == HandPhaseEnum.Preflop);
            if (preflopPhase != null)
            {
                return;
            }

            var postIndex = this.FindActionIndex(PlayerActionEnum.Post);
            if (postIndex <= 0)
            {
                postIndex = this.FindActionIndex(PlayerActionEnum.PostBB);
                if (postIndex <= 0)
                {
                    postIndex = this.FindActionIndex(PlayerActionEnum.PostSB);
                }
            }

            var handPhase = new HandPhaseV2();
            handPhase.Phase = HandPhaseEnum.Preflop;
            handPhase.PhaseCode = (int)HandPhaseEnum.Preflop;
            this.AddCommand(CommandCodeEnum.HandPhaseV2, handPhase, postIndex + 1);
        }

        /// <summary>
        /// Used only when no pocket cards were recorded. Seats from SeatCount down to 1 that have a
        /// starting stack get empty-card entries right after the preflop phase. The descending walk
        /// leaves them in ascending seat order, and seats above SeatCount get none.
        /// </summary>
        private void AddEmptyPocketCards()
        {
            var pocketCards = this.handCommands
                .FindByCommandType<PocketCardsInfo>(CommandCodeEnum.PocketCards)
                .FirstOrDefault();
            if (pocketCards != null)
            {
                return;
            }

            var preflopIndex = this.handCommands.FindIndex(x =>
                x.CommandCodeEnum == CommandCodeEnum.HandPhaseV2 &&
                ((HandPhaseV2)x.CommandObject).Phase == HandPhaseEnum.Preflop);

            for (var seat = this.SeatCount; seat > 0; seat--)
            {
                if (this.startingStacks.ContainsKey(seat))
                {
                    var emptyCards = new PocketCardsInfo();
                    emptyCards.Seat = seat;
                    emptyCards.Cards = string.Empty;
                    emptyCards.RegSeatNo = this.regSeatNumbers[seat];

                    this.AddCommand(CommandCodeEnum.PocketCards, emptyCards, preflopIndex + 1);
                    this.AddCommand(CommandCodeEnum.PocketCards, emptyCards, preflopIndex + 1);
                }
            }
        }

        /// <summary>
        /// Takes the community cards in arrival order, strips them from every street list, and
        /// reinserts them in hand-history order. With cards c1 to c5, c1 to c3 go to the flop, c4
        /// to the turn and c5 to the river, each after the street's first command. Fewer than three
        /// cards leaves the hand untouched.
        /// </summary>
        private void ReorderCommunityCards(HandRunner hand)
        {
            var communityCards = hand.Commands.Where(x =>
                    x.CommandCodeEnum == CommandCodeEnum.CommunityCard)
                .ToList();
            if (communityCards.Count < 3)
            {
                return;
            }

            Action<List<Command>> removeCommunityCards = cmds =>
            {
                if (cmds == null)
                {
                    return;
                }

                var cards = cmds.Where(x => x.CommandCodeEnum == CommandCodeEnum.CommunityCard).ToList();
                cards.ForEach(x => cmds.Remove(x));
            };

            removeCommunityCards(hand.PreflopCommands);
            removeCommunityCards(hand.FlopCommands);
            removeCommunityCards(hand.TurnCommands);
            removeCommunityCards(hand.RiverCommands);
            removeCommunityCards(hand.ShowdownCommands);

            //now add community cards back, in hh order
            hand.FlopCommands.InsertRange(hand.FlopCommands.Count == 0 ? 0 : 1, communityCards.Take(3));
            if (communityCards.Count > 3 && hand.TurnCommands != null)
            {
                hand.TurnCommands.InsertRange(hand.TurnCommands.Count == 0 ? 0 : 1,
                    communityCards.Skip(3).Take(1));
                if (communityCards.Count > 4 && hand.RiverCommands != null)
                {
                    hand.RiverCommands.InsertRange(hand.RiverCommands.Count == 0 ? 0 : 1,
                        communityCards.Skip(4).Take(1));
                }
            }
        }

        /// <summary>
        /// Replaces an existing name for the hand's hero seat with the configured hero name. When
        /// no entry exists, AddMissingPlayerNames supplies the name later.
        /// </summary>
        private void SetHeroName(HandRunner hand)
        {
            if (hand.HeroSeat < 1)
            {
                return;
            }

            //update player names with real names
            if (this.PlayerNames.ContainsKey(hand.HeroSeat))
            {
                this.PlayerNames[hand.HeroSeat] = AppSettings.GetHeroName();
            }
        }

        /// <summary>
        /// Divides by 100 as decimal, so 1050 becomes 10.50 with no rounding.
        /// </summary>
        private decimal ToDollars(int cents)
        {
            return (decimal)cents / 100;
        }

        /// <summary>
        /// The cast truncates toward zero, so 12.345 becomes 1234.
        /// </summary>
        private int ToCents(decimal dollars)
        {
            return (int)(dollars * 100);
        }

        /// <summary>
        /// Applies the seat changes whose carried-over flag equals the argument: removals drop the
        /// seat's name, and additions name a seat that has none yet. The hero gets the configured
        /// name. Tournament players get the shared nickname for their registration number, with a
        /// new id assigned when it is 0. Cash players get a nickname generated from the seat
        /// number.
        /// </summary>
        private void UpdatePlayerNames(HandRunner hand, bool carriedOver)
        {
            foreach (var command in hand.SeatCommands)
            {
                if (command.CommandCodeEnum == CommandCodeEnum.PlayerRemoved)
                {
                    var playerRemoved = (PlayerRemovedInfo)command.CommandObject;
                    if (playerRemoved.IsCarriedOver != carriedOver)
                    {
                        continue;
                    }

                    if (this.PlayerNames.Keys.Contains(playerRemoved.Seat))
                    {
                        this.PlayerNames.Remove(playerRemoved.Seat);
                    }
                }

                if (command.CommandCodeEnum == CommandCodeEnum.PlayerAdded)
                {
                    var playerAdded = (PlayerAddedInfo)command.CommandObject;
                    if (playerAdded.IsCarriedOver == carriedOver &&
                        !this.PlayerNames.Keys.Contains(playerAdded.Seat))
                    {
                        var nickname = string.Empty;
                        if (playerAdded.IsHero)
                        {
                            nickname = AppSettings.GetHeroName();
                        }
                        else
                        {
                            if (hand.CashOrTournament == CashOrTournament.Tournament)
                            {
                                // The upgradeable read lock lets the check and the later add
                                // happen without another thread inserting the same registration
                                // number in between.
                                nameLock.EnterUpgradeableReadLock();
                                try
                                {
                                    if (tournamentPlayerNames.ContainsKey(hand.TournamentKey))
                                    {
                                        if (tournamentPlayerNames[hand.TournamentKey]
                                            .Any(x => x.Key == playerAdded.RegSeatNo))
                                        {
                                            nickname =
                                                tournamentPlayerNames[hand.TournamentKey][playerAdded.RegSeatNo];
                                        }
                                        else
                                        {
                                            if (playerAdded.RegSeatNo == 0)
                                            {
                                                playerAdded.RegSeatNo = CatcherHelper.NewPlayerId();
                                            }

                                            nickname = CatcherHelper.GenerateNickname(playerAdded.RegSeatNo);
                                            nameLock.EnterWriteLock();
                                            try
                                            {
                                                tournamentPlayerNames[hand.TournamentKey].Add(
                                                    playerAdded.RegSeatNo, nickname);
                                            }
                                            finally
                                            {
                                                nameLock.ExitWriteLock();
                                            }
                                        }
                                    }
                                }
                                finally
                                {
                                    nameLock.ExitUpgradeableReadLock();
                                }
                            }
                            else
                            {
                                nickname = CatcherHelper.GenerateNickname(playerAdded.Seat);
                            }
                        }

                        this.PlayerNames.Add(playerAdded.Seat, nickname);
                    }
                }
            }
        }

        /// <summary>
        /// Tournament and fast-fold hands drop all names when the table or match changed. Only
        /// TableChanged is cleared here, while matchChanged changes only when a new URL is parsed.
        /// Every seat in the hand without a name then gets one, using the same rules as
        /// UpdatePlayerNames but keyed through hand.RegSeatNumbers.
        /// </summary>
        private void AddMissingPlayerNames(HandRunner hand)
        {
            if (hand.CashOrTournament == CashOrTournament.Tournament || hand.IsFastFold)
            {
                if (this.TableChanged || this.matchChanged)
                {
                    this.PlayerNames.Clear();
                    this.TableChanged = false;
                }
            }

            var missingSeats = hand.Seats.Except(this.PlayerNames.Keys).ToArray();
            if (missingSeats.Length != 0)
            {
                foreach (var seat in missingSeats)
                {
                    var nickname = string.Empty;
                    if (seat != hand.HeroSeat)
                    {
                        if (hand.CashOrTournament == CashOrTournament.Tournament)
                        {
                            nameLock.EnterUpgradeableReadLock();
                            try
                            {
                                if (tournamentPlayerNames.ContainsKey(hand.TournamentKey))
                                {
                                    if (tournamentPlayerNames[hand.TournamentKey]
                                        .Any(x => x.Key == hand.RegSeatNumbers[seat]))
                                    {
                                        nickname = tournamentPlayerNames[hand.TournamentKey][hand.RegSeatNumbers[seat]];
                                    }
                                    else
                                    {
                                        if (hand.RegSeatNumbers[seat] == 0)
                                        {
                                            hand.RegSeatNumbers[seat] = CatcherHelper.NewPlayerId();
                                        }

                                        nickname = CatcherHelper.GenerateNickname(hand.RegSeatNumbers[seat]);
                                        nameLock.EnterWriteLock();
                                        try
                                        {
                                            tournamentPlayerNames[hand.TournamentKey]
                                                .Add(hand.RegSeatNumbers[seat], nickname);
                                        }
                                        finally
                                        {
                                            nameLock.ExitWriteLock();
                                        }
                                    }
                                }
                            }
                            finally
                            {
                                nameLock.ExitUpgradeableReadLock();
                            }
                        }
                        else
                        {
                            nickname = CatcherHelper.GenerateNickname(seat);
                        }
                    }
                    else
                    {
                        nickname = AppSettings.GetHeroName();
                    }

                    this.PlayerNames.Add(seat, nickname);
                }
            }
        }

        /// <summary>
        /// Predicate used with LastOrDefault to find the hero's most recent SetStack.
        /// </summary>
        private bool IsHeroStack(SetStackInfo stack)
        {
            return stack.Seat == this.HeroSeat;
        }

        /// <summary>
        /// True only for a Fold by the hero seat, so any other hero action still lets LOCK_CARD add
        /// a fold.
        /// </summary>
        private bool IsHeroFold(PlayerActionInfo action)
        {
            return action.Seat == this.HeroSeat && action.Action == PlayerActionEnum.Fold;
        }

        /// <summary>
        /// Flags a seat-change command as carried over and queues it for the next hand.
        /// OnCurrentCardRequest calls this before Reset clears handCommands.
        /// </summary>
        private void CarryOverCommand(Command command)
        {
            if (command.CommandObject is PlayerAddedInfo)
            {
                ((PlayerAddedInfo)command.CommandObject).IsCarriedOver = true;
            }

            if (command.CommandObject is PlayerRemovedInfo)
            {
                ((PlayerRemovedInfo)command.CommandObject).IsCarriedOver = true;
            }

            this.carriedOverCommands.Add(command);
        }

        /// <summary>
        /// Returns the index of the first player action of the given type, or -1 when there is
        /// none.
        /// </summary>
        private int FindActionIndex(PlayerActionEnum actionType)
        {
            return this.handCommands.FindIndex(x =>
                x.CommandCodeEnum == CommandCodeEnum.PlayerAction &&
                ((PlayerActionInfo)x.CommandObject).Action == actionType);
        }

        /// <summary>
        /// Result of a TOURNEY_PLAYER_FINISHED message, stored per seat. SendHand writes its Prize
        /// to the payout node and its Rank to the final position node.
        /// </summary>
        protected class PlayerFinalPosition
        {
            public int Seat { get; set; }

            public decimal Prize { get; set; }

            public int Rank { get; set; }
        }
    }
}
