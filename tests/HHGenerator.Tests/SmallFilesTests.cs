/*
 * Tests building a PlayerState from a list of bytes and mapping window handles to session numbers
 * in a SessionIdStore.
 */
namespace HHGenerator.Tests
{
    using System;
    using System.Collections.Generic;
    using Players;
    using SessionTracking;
    using Xunit;

    /// <summary>
    /// Job 9: a player state read from message bytes, and session numbers.
    /// </summary>
    public class SmallFilesTests
    {
        [Fact]
        public void APlayerStateTakesBytesFourToSevenPlusOne()
        {
            // The bytes at positions 4 to 7 are 2,0,0,0, and the expected Index is 3. A list of
            // five bytes is too short and must throw.
            Assert.Equal(3, new PlayerState(new List<byte> { 9, 9, 9, 9, 2, 0, 0, 0, 9 }).Index);
            Assert.ThrowsAny<ArgumentException>(() => new PlayerState(new List<byte> { 9, 9, 9, 9, 2 }));
        }

        [Fact]
        public void AHandleKeepsItsSessionNumberUntilReset()
        {
            SessionIdStore store = new SessionIdStore();
            int small = store.GetSessionId(new IntPtr(7));
            Assert.InRange(small, 1000000, 9999998);
            Assert.Equal(small, store.GetSessionId(new IntPtr(7)));
            // Handle 100000 is expected to come back as its own value, unlike handle 7.
            Assert.Equal(100000, store.GetSessionId(new IntPtr(100000)));

            store.Reset();
            Assert.NotEqual(small, store.GetSessionId(new IntPtr(7)));
        }
    }
}
