/*
 * Builds a per-game table registry from captured client traffic that arrives as raw bytes.
 * HandleMessage decodes each message to text and routes it by its first line to one of three
 * parsers: a hand-history request, a table response or a zone list response. Each parser turns
 * what it finds into a TableInfo and adds it to a shared dictionary keyed by game id. A
 * ReaderWriterLockSlim guards that dictionary. GetEntry is the read side, and the first record
 * stored for a game id is kept, so later messages for the same id never change it.
 */
using BovadaHHGenerator.Catcher;
using BovadaHHGenerator.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Web;
namespace Feed.Catching
{
	internal class FeedCatcher : CatcherBase, ICatcher, ITableInfoSource, IDisposable
	{
		/// <summary>
		/// Guards every read and write of entries: GetEntry takes the read lock, and the parsers
		/// take the upgradeable lock before writing.
		/// </summary>
		private ReaderWriterLockSlim entriesLock;

		/// <summary>
		/// Maps a game id to its table record; entries are only ever added, and closing a table
		/// leaves its entry in place.
		/// </summary>
		protected Dictionary<uint, TableInfo> entries;

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override ProtocolVersion GetProtocolVersion()
		{
			return ProtocolVersion.Version450;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public TableInfo GetEntry(uint c)
		{
			// Returns null for an unknown id instead of throwing, so callers must check for null.
			entriesLock.EnterReadLock();
			TableInfo result;
			try
			{
				if (entries.ContainsKey(c))
				{
					result = entries[c];
				}
				else
				{
					result = null;
				}
			}
			finally
			{
				entriesLock.ExitReadLock();
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void HandleMessage(byte[] c)
		{
			// Decoding and parsing errors are logged here so that one malformed message does not
			// stop the caller from feeding the next one.
			try
			{
				string text = DecodePayload(c);
				ProcessRequest(text);
			}
			catch (Exception e)
			{
				LogHelper.Error(LoggerProvider.GetLogger(), this, e);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ProcessRequest(string c)
		{
			// Only the first non-empty line, trimmed, chooses the handler; each handler gets that
			// line and the whole message so it can cut the body out.
			string[] array = c.Split(new char[]
			{
				'\r',
				'\n'
			}, StringSplitOptions.RemoveEmptyEntries);
			string text = array.FirstOrDefault<string>()?.Trim();
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			if (text.Contains("GET /ZoneHandHistory.aspx?"))
			{
				HandleZoneHandHistoryRequest(text, c);
				// A hand-history request is handled alone, but the two response checks below are
				// not exclusive, so a line matching both would run both handlers.
				return;
			}
			if (text.Contains("HTTP/1.1") && text.EndsWith("/Table"))
			{
				HandleTableResponse(text, c);
			}
			if (text.Contains("GET /Zone/ZoneData/"))
			{
				HandleZoneDataResponse(text, c);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleZoneHandHistoryRequest(string c, string e)
		{
			try
			{
				// The request line holds the method, a relative target and the version; only the target
				// is read, against a placeholder base.
				Uri uri = new Uri(new Uri("http://localhost/"), c.Substring(c.IndexOf("GET /") + 4).Split(' ')[0]);
				NameValueCollection nameValueCollection = HttpUtility.ParseQueryString(uri.Query);
				// The first query value becomes the seat count, the second the limit and the third
				// the game type.
				string text = nameValueCollection.Get(EncryptedStrings.Get(41172));
				string text2 = nameValueCollection.Get(EncryptedStrings.Get(41196));
				string text3 = nameValueCollection.Get(EncryptedStrings.Get(35874));
				if (string.IsNullOrWhiteSpace(e))
				{
					LogHelper.Debug(LoggerProvider.GetLogger(), EncryptedStrings.Get(41218));
				}
				else
				{
					// The game id comes from the whole message, not from the query string, and
					// must parse as uint.
					string text4 = ExtractQuotedValue(e, EncryptedStrings.Get(41260));
					uint num;
					if (!uint.TryParse(text4, out num))
					{
						LogHelper.Error(LoggerProvider.GetLogger(), this, (object)(EncryptedStrings.Get(41274) + e));
					}
					else
					{
						int num2;
						if (!int.TryParse(text, out num2))
						{
							LogHelper.Error(LoggerProvider.GetLogger(), this, (object)(EncryptedStrings.Get(41346) + e + EncryptedStrings.Get(31128)));
						}
						else
						{
							// Only one thread can hold the upgradeable lock at a time, so the
							// check and the add below cannot interleave with another writer, while
							// readers can still call GetEntry until the write lock is taken.
							entriesLock.EnterUpgradeableReadLock();
							try
							{
								if (!entries.ContainsKey(num))
								{
									entriesLock.EnterWriteLock();
									try
									{
										TableInfo tableInfo = new TableInfo();
										tableInfo.SetGameId(num);
										tableInfo.SetSeats(num2);
										// This source carries no table type, so it is recorded as
										// Unknown.
										tableInfo.SetTableType(TableType.Unknown);
										tableInfo.SetLimit(ValueParser.ParseLimit(text2));
										tableInfo.SetGameType(ValueParser.ParseGameType(text3));
										entries.Add(num, tableInfo);
										LogHelper.Info(LoggerProvider.GetLogger(), this, string.Format(EncryptedStrings.Get(41422), tableInfo));
									}
									finally
									{
										entriesLock.ExitWriteLock();
									}
								}
							}
							finally
							{
								entriesLock.ExitUpgradeableReadLock();
							}
						}
					}
				}
			}
			catch (Exception e2)
			{
				LogHelper.Error(LoggerProvider.GetLogger(), this, EncryptedStrings.Get(41508) + e, e2);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleTableResponse(string c, string e)
		{
			try
			{
				// The game id is the path segment just before "/Table". Example: "...
				// /x/12345/Table" gives num at the last slash and num2 just after the slash before
				// it, so s is "12345".
				int num = c.LastIndexOf("/");
				int num2 = c.LastIndexOf("/", num - 1) + 1;
				string s = c.Substring(num2, num - num2);
				uint num3;
				if (!uint.TryParse(s, out num3))
				{
					LogHelper.Error(LoggerProvider.GetLogger(), this, (object)(EncryptedStrings.Get(41572) + s));
				}
				else
				{
					// Drops as many leading characters as the first line has, which leaves the
					// body only when the message begins with that line.
					e = e.Remove(0, c.Length).Trim();
					if (!e.StartsWith(EncryptedStrings.Get(34438)))
					{
						// Bodies without the expected prefix are ignored without logging.
						return;
					}
					string text = ExtractQuotedValue(e, EncryptedStrings.Get(41654));
					string text2 = ExtractQuotedValue(e, EncryptedStrings.Get(41672));
					string text3 = ExtractStringValue(e, EncryptedStrings.Get(35894));
					string textToExamine = ExtractStringValue(e, EncryptedStrings.Get(35874));
					string gameName = ExtractStringValue(e, EncryptedStrings.Get(41696));
					if (string.IsNullOrEmpty(text) && string.IsNullOrEmpty(text2))
					{
						LogHelper.Warn(LoggerProvider.GetLogger(), this, EncryptedStrings.Get(41728));
					}
					else
					{
						int num4;
						// The first quoted value must parse as the seat count or nothing is
						// stored.
						if (!int.TryParse(text, out num4))
						{
							LogHelper.Error(LoggerProvider.GetLogger(), this, (object)(EncryptedStrings.Get(41820) + text));
						}
						else
						{
							int num5;
							if (!int.TryParse(text2, out num5))
							{
								// A failed parse of the second value is only logged: num5 stays 0,
								// so the table is classed as Regular.
								LogHelper.Error(LoggerProvider.GetLogger(), this, (object)(EncryptedStrings.Get(41884) + text2));
							}
							GameLimit limit = ValueParser.ParseLimit(text3);
							TableInfo tableInfo = new TableInfo();
							tableInfo.SetGameId(num3);
							tableInfo.SetSeats(num4);
							// Example: 6 seats with a second value of 9 gives Zone; a second value
							// of 6 gives Regular.
							tableInfo.SetTableType(num5 > num4 ? TableType.Zone : TableType.Regular);
							tableInfo.SetLimit(limit);
							tableInfo.SetGameType(ValueParser.ParseGameType(textToExamine));
							tableInfo.SetGameName(gameName);
							// The record is built before the lock is taken, so the write lock is
							// held only for the add.
							entriesLock.EnterUpgradeableReadLock();
							try
							{
								if (!entries.ContainsKey(num3))
								{
									entriesLock.EnterWriteLock();
									try
									{
										entries.Add(num3, tableInfo);
										LogHelper.Info(LoggerProvider.GetLogger(), this, string.Format(EncryptedStrings.Get(41422), tableInfo));
									}
									finally
									{
										entriesLock.ExitWriteLock();
									}
								}
							}
							finally
							{
								entriesLock.ExitUpgradeableReadLock();
							}
						}
					}
				}
			}
			catch (Exception e2)
			{
				LogHelper.Error(LoggerProvider.GetLogger(), this, e2);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleZoneDataResponse(string c, string e)
		{
			try
			{
				e = e.Remove(0, c.Length).Trim();
				// A body of "null" deserializes to null, and the foreach below then throws; the
				// catch at the end logs it.
				IEnumerable<ZoneTableInfo> enumerable = JsonConvert.DeserializeObject<IEnumerable<ZoneTableInfo>>(e);
				entriesLock.EnterUpgradeableReadLock();
				try
				{
					foreach (ZoneTableInfo current in enumerable)
					{
						if (!entries.ContainsKey(current.gameId))
						{
							// The write lock is taken lazily at the first unknown id and held for
							// the rest of the loop, so a list with no new ids never blocks
							// readers.
							if (!entriesLock.IsWriteLockHeld)
							{
								entriesLock.EnterWriteLock();
							}
							TableInfo tableInfo = new TableInfo();
							tableInfo.SetGameId(current.gameId);
							tableInfo.SetGameName(current.gameName);
							tableInfo.SetFoundFullRing(true);
							tableInfo.SetSeats(current.seats);
							tableInfo.SetGameType(ValueParser.ParseGameType(current.gameType));
							tableInfo.SetLimit(ValueParser.ParseLimit(current.limit));
							tableInfo.SetTableType(TableType.ZoneListed);
							entries.Add(current.gameId, tableInfo);
						}
					}
				}
				finally
				{
					// The write lock must be released before the upgradeable lock, and only if it
					// was actually taken.
					if (entriesLock.IsWriteLockHeld)
					{
						entriesLock.ExitWriteLock();
					}
					entriesLock.ExitUpgradeableReadLock();
				}
			}
			catch (Exception e2)
			{
				LogHelper.Error(LoggerProvider.GetLogger(), this, EncryptedStrings.Get(41962), e2);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override CatcherJsonDataObject DecodeJsonData(byte[] c)
		{
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override string DecodePayload(byte[] c)
		{
			// The two stored strings are removed from the whole UTF-8 text before the content is
			// extracted.
			string text = Encoding.UTF8.GetString(c).Replace(EncryptedStrings.Get(6690), string.Empty).Replace(EncryptedStrings.Get(34638), string.Empty);
			string result = ExtractContent(text);
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnTableClosed(uint c)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void OnStatusChanged(CatcherStatus c)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private string ExtractQuotedValue(string c, string e)
		{
			// The +1 makes a miss (-1) come out as 0, so the check below catches it; the separator
			// search then begins one character after the key's start.
			int num = c.IndexOf(e, StringComparison.OrdinalIgnoreCase) + 1;
			if (num <= 0)
			{
				return string.Empty;
			}
			// The value starts one character past the start of the separator match; if there is no
			// separator, IndexOf gives -1, so num2 becomes 0 and the end search runs from the
			// start of the string.
			int num2 = c.IndexOf(EncryptedStrings.Get(42032), num) + 1;
			int num3 = c.IndexOf(EncryptedStrings.Get(31122), num2, StringComparison.OrdinalIgnoreCase);
			string result = string.Empty;
			// An end marker at or before the start gives an empty string, the same result as a
			// missing key.
			if (num3 > num2)
			{
				result = c.Substring(num2, num3 - num2);
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private string ExtractStringValue(string c, string e)
		{
			int num = c.IndexOf(e, StringComparison.OrdinalIgnoreCase) + 1;
			if (num <= 0)
			{
				return string.Empty;
			}
			// The value starts two characters past the start of the separator match, one more than
			// in ExtractQuotedValue. Example: a match at 10 gives a start of 12 here and 11 there.
			int num2 = c.IndexOf(EncryptedStrings.Get(42032), num) + 2;
			int num3 = c.IndexOf(EncryptedStrings.Get(42038), num2, StringComparison.OrdinalIgnoreCase);
			string result = string.Empty;
			if (num3 > num2)
			{
				result = c.Substring(num2, num3 - num2);
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public FeedCatcher()
		{
			this.entriesLock = new ReaderWriterLockSlim();
			this.entries = new Dictionary<uint, TableInfo>();
		}
	}
}
