/*
 * Keeps one native handle per ImporterIdentifier behind a ReaderWriterLockSlim, so lookups can run
 * in parallel while changes are made one at a time. RemoveHandle is the only path that releases a
 * handle: it flushes, unmaps and closes it under the write lock before dropping the key.
 */
using BovadaHHGenerator.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;
namespace Importing.Handles
{
	internal class ImporterHandleStore : ImporterServiceBase
	{
		private Dictionary<ImporterIdentifier, IntPtr> handles;

		private ReaderWriterLockSlim handlesLock;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetHandle(ImporterIdentifier c, IntPtr e)
		{
			// IntPtr.Zero is never stored, so a zero returned by GetHandle always means that no
			// handle is stored.
			if (!(e == IntPtr.Zero))
			{
				try
				{
					this.handlesLock.EnterWriteLock();
					if (!this.handles.ContainsKey(c))
					{
						this.handles.Add(c, e);
					}
					else
					{
						// Overwrites the stored pointer without passing the old one through
						// ReleaseHandle.
						this.handles[c] = e;
					}
				}
				finally
				{
					this.handlesLock.ExitWriteLock();
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RemoveHandle(ImporterIdentifier c)
		{
			try
			{
				this.handlesLock.EnterWriteLock();
				if (this.handles.ContainsKey(c))
				{
					IntPtr c2 = this.handles[c];
					// Release happens under the write lock, so no GetHandle call can return this
					// pointer while it is being released.
					this.ReleaseHandle(c2);
					this.handles.Remove(c);
				}
			}
			finally
			{
				this.handlesLock.ExitWriteLock();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public IntPtr GetHandle(ImporterIdentifier c)
		{
			IntPtr result;
			try
			{
				this.handlesLock.EnterReadLock();
				if (this.handles.ContainsKey(c))
				{
					result = this.handles[c];
				}
				else
				{
					result = IntPtr.Zero;
				}
			}
			finally
			{
				this.handlesLock.ExitReadLock();
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ReleaseHandle(IntPtr c)
		{
			if (!(c == IntPtr.Zero))
			{
				// Each native step is checked separately, and a failure is logged with
				// GetLastError without stopping the later steps.
				if (!NativeMethods.FlushViewOfFile(c))
				{
					LogHelper.Warn(LoggerProvider.GetLogger(), this, string.Format(CultureInfo.InvariantCulture, EncryptedStrings.Get(44070), new object[]
					{
						NativeMethods.GetLastError()
					}));
				}
				if (!NativeMethods.UnmapViewOfFile(c))
				{
					LogHelper.Warn(LoggerProvider.GetLogger(), this, string.Format(CultureInfo.InvariantCulture, EncryptedStrings.Get(44166), new object[]
					{
						NativeMethods.GetLastError()
					}));
				}
				if (!NativeMethods.CloseHandle(c))
				{
					LogHelper.Warn(LoggerProvider.GetLogger(), this, string.Format(CultureInfo.InvariantCulture, EncryptedStrings.Get(44258), new object[]
					{
						NativeMethods.GetLastError()
					}));
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ImporterHandleStore()
		{
			this.handles = new Dictionary<ImporterIdentifier, IntPtr>();
			this.handlesLock = new ReaderWriterLockSlim();
		}
	}
}
