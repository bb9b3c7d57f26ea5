/*
 * Holds a player's index and active flag. The index is either defaulted to -1 or read from a raw
 * byte record, and ToString formats both values through a resource string.
 */
namespace Players
{
	using System.Linq;

	/// Event published when a player has been removed.
	[Messaging.EventName("PlayerRemoved")]
	internal sealed class PlayerState
	{
		private int index;

		private bool isActive;

		public int Index
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return this.index;
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				this.index = value;
			}
		}

		public bool IsActive
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return this.isActive;
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				this.isActive = value;
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public PlayerState()
		{
			// -1 stands for an index that was not read from any byte record.
			this.Index = -1;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public PlayerState(System.Collections.Generic.List<byte> bytes)
		{
			this.Index = this.ParseIndex(bytes);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private int ParseIndex(System.Collections.Generic.List<byte> bytes)
		{
			// Bytes 4 to 7 hold the raw index. With fewer than 8 bytes the array is short,
			// BitConverter.ToInt32 throws, and so the constructor fails.
			byte[] indexBytes = bytes.Skip(4).Take(4).ToArray();
			// BitConverter reads in the machine's byte order. On a little-endian machine 00 00 00
			// 00 gives 0, so the stored index is 1, and 02 00 00 00 gives 3.
			return System.BitConverter.ToInt32(indexBytes, 0) + 1;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override string ToString()
		{
			return string.Format(Strings.Resources.PepD9sAI71(6498), this.Index, this.IsActive);
		}
	}
}
