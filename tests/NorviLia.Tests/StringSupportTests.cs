/*
 * Checks the four string validators of ECStringSupport at their boundaries: inclusive length
 * limits, a forbidden character at any position, a forbidden character only in the last position,
 * and a code-point range. Each fact calls the static checks directly with literal inputs, and the
 * last fact expects all four checks to refuse null.
 */
using NorviLia;
using Xunit;

namespace NorviLia.Tests
{
    // The name checks of every job rest on these rules.
    public class StringSupportTests
    {
        [Fact]
        public void LengthBoundsAreInclusiveAtBothEnds()
        {
            // With bounds 2 and 4, lengths 2 and 4 pass while 1 and 5 fail, so both limits count
            // as allowed; the empty forbidden set leaves length as the only test.
            Assert.True(ECStringSupport.CheckStringLengthNGChars("ab", 2, 4, ""));
            Assert.True(ECStringSupport.CheckStringLengthNGChars("abcd", 2, 4, ""));
            Assert.False(ECStringSupport.CheckStringLengthNGChars("a", 2, 4, ""));
            Assert.False(ECStringSupport.CheckStringLengthNGChars("abcde", 2, 4, ""));
        }

        [Fact]
        public void ForbiddenCharacterAnywhereIsRefused()
        {
            // The forbidden characters come as one string, each character of it a separate ban, so
            // '|' at the start and '*' in the middle are both caught.
            Assert.False(ECStringSupport.CheckStringLengthNGChars("|ab", 1, 10, "/*?<>|"));
            Assert.False(ECStringSupport.CheckStringLengthNGChars("a*b", 1, 10, "/*?<>|"));
            Assert.False(ECStringSupport.CheckStringNGChars("ab'", "'\""));
            Assert.True(ECStringSupport.CheckStringNGChars("abc", "'\""));
        }

        [Fact]
        public void ForbiddenLastCharacterIsRefusedOnlyAtTheEnd()
        {
            // A trailing space fails, but the same space inside the name passes, and an empty
            // string is accepted.
            Assert.False(ECStringSupport.CheckStringEndNGChars("WS1 ", " ."));
            Assert.True(ECStringSupport.CheckStringEndNGChars("W S1", " ."));
            Assert.True(ECStringSupport.CheckStringEndNGChars("", " ."));
        }

        [Fact]
        public void UnicodeRangeIsChecked()
        {
            // The range 0x20 to 0x7e is inclusive, so '~' (0x7e) at the top edge passes and
            // U+3042, above it, fails.
            Assert.True(ECStringSupport.CheckStringLengthUnicode("Abc~", 1, 10, 0x20, 0x7e));
            Assert.False(ECStringSupport.CheckStringLengthUnicode("Ab\u3042", 1, 10, 0x20, 0x7e));
        }

        [Fact]
        public void NullIsRefusedByEveryCheck()
        {
            Assert.False(ECStringSupport.CheckStringLengthNGChars(null, 0, 10, ""));
            Assert.False(ECStringSupport.CheckStringLengthUnicode(null, 0, 10, 0x20, 0x7e));
            Assert.False(ECStringSupport.CheckStringNGChars(null, ""));
            Assert.False(ECStringSupport.CheckStringEndNGChars(null, ""));
        }
    }
}
