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
		public virtual void Initialize(Context.IInitContext c)
		{
			this.logSink = c.GetLogSink();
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
		public virtual void OnDataReceived(byte[] c)
		{
			try
			{
				BramebexHHGenerator.Catcher.CatcherJsonDataObject e = this.ParseCommand(c);
				// Null is also returned while a payload is still being buffered, so partial
				// messages stop here.
				if (e == null || string.IsNullOrEmpty(e.uid))
				{
					return;
				}

				uint i = MessageIdParser.ParseTableId(e.uid);
				// Rebinding runs before the lookup so that a new table id on the same window
				// reuses that window's reader rather than getting a fresh one.
				this.RebindTable(i, e.handle);
				// EnsureTable and the lookup run under the lock, so no window event removes the entry
				// in between.
				Tables.IWindowInfo k;
				lock (this.syncRoot)
				{
					this.EnsureTable(i);
					k = this.tables[i];
				}

				this.DispatchCommand(k, e);
			}
			catch (System.Exception o)
			{
				Logging.Logger.Error(Diagnostics2.LogCategories.Default(), this, Strings.Resources.PepD9sAI71(29162), o);
			}
		}

		/// <summary>
		/// Called when a window handle event is published; drops the tables bound to that window.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public virtual void OnEventPublished(WindowEvents.WindowHandleEvent c)
		{
			if (this.tables != null)
			{
				lock (this.syncRoot)
				{
					// The matches are copied to an array before removal, so the dictionary is not
					// changed while it is being enumerated.
					Tables.IWindowInfo[] o = this.tables.Values.Where(x => x.WindowHandle() == c.Handle()).ToArray();
					foreach (Tables.IWindowInfo t in o)
					{
						if (this.tables.ContainsKey(t.TableId()))
						{
							this.tables.Remove(t.TableId());
						}
					}
				}
			}
		}

		/// <summary>
		/// Decodes the payload and delegates deserialization.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected virtual BramebexHHGenerator.Catcher.CatcherJsonDataObject ParseCommand(byte[] c)
		{
			if (c == null)
			{
				return null;
			}

			string e = this.DecodeMessage(c);
			if (this.logSink != null && this.logMessages)
			{
				this.logSink.Write(e);
			}

			try
			{
				// Accepted forms are key|payload and key|x|payload, where the middle field is a
				// JSON object that names the table's handle and url. Any other count of '|',
				// including one inside the payload, drops the message.
				string[] i = e.Split(new char[] { '|' });
				if (i.Length != 3 && i.Length != 2)
				{
					return null;
				}

				string k = i[0];
				string o = i.Length == 3 ? i[2] : i[1];
				List<string> p;
				if (!this.pendingPayloads.TryGetValue(k, out p))
				{
					p = new List<string>();
					this.pendingPayloads.Add(k, p);
				}

				// if it hasn't ended but is being sent we should queue it
				if (!o.Trim().EndsWith(Strings.Resources.PepD9sAI71(29220), System.StringComparison.OrdinalIgnoreCase))
				{
					p.Add(o);
					return null;
				}

				// if this is a partial stack we will attempt to combine multiple payloads until we get the payload that has the hands.
				if (p.Count > 0 && !o.StartsWith(Strings.Resources.PepD9sAI71(29226), System.StringComparison.OrdinalIgnoreCase))
				{
					p.Add(o);
					o = string.Join(string.Empty, p);
					p.Clear();
				}
				else if (o.StartsWith(Strings.Resources.PepD9sAI71(29226), System.StringComparison.OrdinalIgnoreCase))
				{
					// clear the buffer if it was broken because it was too big
					// note that if we clear this here we obviously will lose some hands. This is to prevent holes.
					p.Clear();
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
					BramebexHHGenerator.Catcher.CatcherJsonDataObject t = new BramebexHHGenerator.Catcher.CatcherJsonDataObject { uid = k, cmd = JsonConvert.DeserializeObject<BramebexHHGenerator.Catcher.CommandJsonDataObject>(o) };
					if (i.Length == 3)
					{
						JsonConvert.PopulateObject(i[1], t);
					}

					return t;
				}
				catch (System.Exception x)
				{
					Logging.Logger.Error(Diagnostics2.LogCategories.Default(), this, string.Format(Strings.Resources.PepD9sAI71(29232), o), x);
					return null;
				}
			}
			catch (System.Exception y)
			{
				Logging.Logger.Error(Diagnostics2.LogCategories.Default(), this, string.Format(Strings.Resources.PepD9sAI71(29290), e), y);
				return null;
			}
		}

		/// <summary>
		/// Creates a reader for this table.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected virtual void EnsureTable(uint c)
		{
			lock (this.syncRoot)
			{
				if (this.tables != null && !this.tables.ContainsKey(c))
				{
					// The reader is resolved by the ServiceKey name, so a subclass chooses its
					// reader by overriding ServiceKey.
					Tables.IWindowInfo k = ServiceLocator.Current.GetInstance<Tables.IWindowInfo>(this.ServiceKey.ToString());
					k.SetTableId(c);
					this.tables.Add(c, k);
				}
			}
		}

		/// <summary>
		/// Moves an existing table reader bound to the same window handle over to the given table id.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected virtual void RebindTable(uint c, string e)
		{
			// An empty handle or this marker value means there is no window to rebind.
			if (string.IsNullOrEmpty(e) || e.Equals(Strings.Resources.PepD9sAI71(29366)))
			{
				return;
			}

			int handle = BramebexHHGenerator.Catcher.CatcherHelper.ParseHandle(e);
			// The query is lazy: Any and Last both run it under the lock.
			IEnumerable<KeyValuePair<uint, Tables.IWindowInfo>> k = this.tables.Where(x => x.Value.WindowHandle().ToInt32() == handle && x.Key != c);
			lock (this.syncRoot)
			{
				if (k.Any())
				{
					// If several readers share the handle, the last in enumeration order moves.
					// Any reader already under c is replaced. The reader takes the new id, which
					// OnEventPublished removes it by.
					KeyValuePair<uint, Tables.IWindowInfo> s = k.Last();
					this.tables.Remove(s.Key);
					this.tables[c] = s.Value;
					s.Value.SetTableId(c);
				}
			}
		}

		/// <summary>
		/// Decodes the payload.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected virtual string DecodeMessage(byte[] c)
		{
			// ASCII turns bytes above 127 into '?'. The two substrings are then removed.
			return System.Text.Encoding.ASCII.GetString(c).Replace(Strings.Resources.PepD9sAI71(6648), string.Empty).Replace(Strings.Resources.PepD9sAI71(29390), string.Empty);
		}

		/// <summary>
		/// Passes the command on to the table reader.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected virtual void DispatchCommand(Tables.IWindowInfo c, BramebexHHGenerator.Catcher.CatcherJsonDataObject e)
		{
			try
			{
				c.ProcessData(e);
			}
			catch (System.Exception i)
			{
				// Reader failures get their own log message, separate from the parse failures in
				// OnDataReceived.
				Logging.Logger.Error(Diagnostics2.LogCategories.Default(), this, Strings.Resources.PepD9sAI71(29396), i);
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
