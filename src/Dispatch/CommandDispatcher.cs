namespace Dispatch
{
	using CommonServiceLocator;
	using Newtonsoft.Json;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Base class that reads hands from a web client.
	/// </summary>
	internal class CommandDispatcher : Messaging.IMessageListener, Connections.IConnectionListener, Connections.IDataReceiver, IDisposable
	{
		/// <summary>
		/// The event aggregator.
		/// </summary>
		private Messaging.EventAggregator eventAggregator;

		/// <summary>
		/// The log sink used to trace raw messages.
		/// </summary>
		private Tracing.ILogSink logSink;

		/// <summary>
		/// This flag is read once in Initialize and controls whether decoded messages go to the log
		/// sink.
		/// </summary>
		private bool logMessages;

		/// <summary>
		/// A sync object.
		/// </summary>
		private object syncRoot;

		/// <summary>
		/// The tables that are currently active and are watching for new hands.
		/// </summary>
		private Dictionary<uint, Tables.IWindowInfo> tables;

		/// <summary>
		/// Receives the forwarded messages to keep the stack assembled.
		/// </summary>
		private Dictionary<string, List<string>> pendingPayloads;

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public CommandDispatcher()
		{
			this.syncRoot = new object();
			this.tables = new Dictionary<uint, Tables.IWindowInfo>();
			this.pendingPayloads = new Dictionary<string, List<string>>();
			// Resolved in the constructor, so the service locator must be configured before an
			// instance is created.
			this.eventAggregator = ServiceLocator.Current.GetInstance<Messaging.EventAggregator>();
		}

		/// <summary>
		/// Initializes the reader.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public virtual void Initialize(Context.IInitContext context)
		{
			this.logSink = context.GetLogSink();
			this.logMessages = BramebexHHGenerator.AppSettings.GetTraceMessages();
			this.eventAggregator.Subscribe<WindowEvents.WindowHandleEvent>(this.OnEventPublished);
		}

		/// <summary>
		/// The service key used to resolve the table readers.
		/// </summary>
		protected virtual ServiceKey ServiceKey
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return ServiceKey.ForwardedHandReader;
			}
		}

		/// <summary>
		/// Method that deserializes and validates the event and delegates the action to the hand reader.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public virtual void OnDataReceived(byte[] data)
		{
			try
			{
				BramebexHHGenerator.Catcher.CatcherJsonDataObject message = this.ParseCommand(data);
				// Null is also returned while a payload is still being buffered, so partial
				// messages stop here.
				if (message == null || string.IsNullOrEmpty(message.uid))
				{
					return;
				}

				uint tableId = MessageIdParser.ParseTableId(message.uid);
				// Rebinding runs before the lookup so that a new table id on the same window
				// reuses that window's reader rather than getting a fresh one.
				this.RebindTable(tableId, message.handle);
				// EnsureTable and the lookup run under the lock, so no window event removes the entry
				// in between.
				Tables.IWindowInfo reader;
				lock (this.syncRoot)
				{
					this.EnsureTable(tableId);
					reader = this.tables[tableId];
				}

				this.DispatchCommand(reader, message);
			}
			catch (System.Exception exception)
			{
				Logging.Logger.Error(Diagnostics2.LogCategories.Default(), this, Strings.Resources.PepD9sAI71(29162), exception);
			}
		}

		/// <summary>
		/// Called when a window handle event is published; drops the tables bound to that window.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public virtual void OnEventPublished(WindowEvents.WindowHandleEvent windowEvent)
		{
			if (this.tables != null)
			{
				lock (this.syncRoot)
				{
					// The matches are copied to an array before removal, so the dictionary is not
					// changed while it is being enumerated.
					Tables.IWindowInfo[] readers = this.tables.Values.Where(x => x.WindowHandle() == windowEvent.Handle()).ToArray();
					foreach (Tables.IWindowInfo reader in readers)
					{
						if (this.tables.ContainsKey(reader.TableId()))
						{
							this.tables.Remove(reader.TableId());
						}
					}
				}
			}
		}

		/// <summary>
		/// Decodes the payload and delegates deserialization.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected virtual BramebexHHGenerator.Catcher.CatcherJsonDataObject ParseCommand(byte[] data)
		{
			if (data == null)
			{
				return null;
			}

			string message = this.DecodeMessage(data);
			if (this.logSink != null && this.logMessages)
			{
				this.logSink.Write(message);
			}

			try
			{
				// Accepted forms are key|payload and key|x|payload, where the middle field is a
				// JSON object that names the table's handle and url. Any other count of '|',
				// including one inside the payload, drops the message.
				string[] fields = message.Split(new char[] { '|' });
				if (fields.Length != 3 && fields.Length != 2)
				{
					return null;
				}

				string key = fields[0];
				string payload = fields.Length == 3 ? fields[2] : fields[1];
				List<string> pending;
				if (!this.pendingPayloads.TryGetValue(key, out pending))
				{
					pending = new List<string>();
					this.pendingPayloads.Add(key, pending);
				}

				// if it hasn't ended but is being sent we should queue it
				if (!payload.Trim().EndsWith(Strings.Resources.PepD9sAI71(29220), System.StringComparison.OrdinalIgnoreCase))
				{
					pending.Add(payload);
					return null;
				}

				// if this is a partial stack we will attempt to combine multiple payloads until we get the payload that has the hands.
				if (pending.Count > 0 && !payload.StartsWith(Strings.Resources.PepD9sAI71(29226), System.StringComparison.OrdinalIgnoreCase))
				{
					pending.Add(payload);
					payload = string.Join(string.Empty, pending);
					pending.Clear();
				}
				else if (payload.StartsWith(Strings.Resources.PepD9sAI71(29226), System.StringComparison.OrdinalIgnoreCase))
				{
					// clear the buffer if it was broken because it was too big
					// note that if we clear this here we obviously will lose some hands. This is to prevent holes.
					pending.Clear();
				}
				else
				{
					// A final piece with no buffered pieces and no start marker is dropped.
					return null;
				}

				try
				{
					// uid is the first field. The buffer is already cleared, so a failed
					// deserialization loses the joined pieces after logging them.
					BramebexHHGenerator.Catcher.CatcherJsonDataObject parsed = new BramebexHHGenerator.Catcher.CatcherJsonDataObject { uid = key, cmd = JsonConvert.DeserializeObject<BramebexHHGenerator.Catcher.CommandJsonDataObject>(payload) };
					if (fields.Length == 3)
					{
						JsonConvert.PopulateObject(fields[1], parsed);
					}

					return parsed;
				}
				catch (System.Exception exception)
				{
					Logging.Logger.Error(Diagnostics2.LogCategories.Default(), this, string.Format(Strings.Resources.PepD9sAI71(29232), payload), exception);
					return null;
				}
			}
			catch (System.Exception exception)
			{
				Logging.Logger.Error(Diagnostics2.LogCategories.Default(), this, string.Format(Strings.Resources.PepD9sAI71(29290), message), exception);
				return null;
			}
		}

		/// <summary>
		/// Creates a reader for this table.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected virtual void EnsureTable(uint tableId)
		{
			lock (this.syncRoot)
			{
				if (this.tables != null && !this.tables.ContainsKey(tableId))
				{
					// The reader is resolved by the ServiceKey name, so a subclass chooses its
					// reader by overriding ServiceKey.
					Tables.IWindowInfo reader = ServiceLocator.Current.GetInstance<Tables.IWindowInfo>(this.ServiceKey.ToString());
					reader.SetTableId(tableId);
					this.tables.Add(tableId, reader);
				}
			}
		}

		/// <summary>
		/// Moves an existing table reader bound to the same window handle over to the given table id.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected virtual void RebindTable(uint tableId, string handleText)
		{
			// An empty handle or this marker value means there is no window to rebind.
			if (string.IsNullOrEmpty(handleText) || handleText.Equals(Strings.Resources.PepD9sAI71(29366)))
			{
				return;
			}

			int handle = BramebexHHGenerator.Catcher.CatcherHelper.ParseHandle(handleText);
			// The query is lazy: Any and Last both run it under the lock.
			IEnumerable<KeyValuePair<uint, Tables.IWindowInfo>> matches = this.tables.Where(x => x.Value.WindowHandle().ToInt32() == handle && x.Key != tableId);
			lock (this.syncRoot)
			{
				if (matches.Any())
				{
					// If several readers share the handle, the last in enumeration order moves.
					// Any reader already under tableId is replaced. The reader takes the new id,
					// which OnEventPublished removes it by.
					KeyValuePair<uint, Tables.IWindowInfo> match = matches.Last();
					this.tables.Remove(match.Key);
					this.tables[tableId] = match.Value;
					match.Value.SetTableId(tableId);
				}
			}
		}

		/// <summary>
		/// Decodes the payload.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected virtual string DecodeMessage(byte[] data)
		{
			// ASCII turns bytes above 127 into '?'. The two substrings are then removed.
			return System.Text.Encoding.ASCII.GetString(data).Replace(Strings.Resources.PepD9sAI71(6648), string.Empty).Replace(Strings.Resources.PepD9sAI71(29390), string.Empty);
		}

		/// <summary>
		/// Passes the command on to the table reader.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected virtual void DispatchCommand(Tables.IWindowInfo reader, BramebexHHGenerator.Catcher.CatcherJsonDataObject data)
		{
			try
			{
				reader.ProcessData(data);
			}
			catch (System.Exception exception)
			{
				// Reader failures get their own log message, separate from the parse failures in
				// OnDataReceived.
				Logging.Logger.Error(Diagnostics2.LogCategories.Default(), this, Strings.Resources.PepD9sAI71(29396), exception);
			}
		}

		/// <summary>
		/// Disposes of the resources.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public virtual void Dispose()
		{
			// Only the subscription is removed; the table readers stay in the dictionary.
			this.eventAggregator.Unsubscribe<WindowEvents.WindowHandleEvent>(this.OnEventPublished);
		}
	}
}
