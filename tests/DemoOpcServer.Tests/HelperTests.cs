/*
 * Checks Helper.ParseNumberString on lists split by commas, semicolons and spaces, with "-" and
 * ".." ranges. Single numbers come before expanded ranges and duplicates stay, while reversed,
 * negative or malformed pieces are dropped.
 */
using Xunit;

namespace DemoOpcServer.Tests
{
    public class HelperTests
    {
        [Fact]
        public void ParseNumberString_TurnsAListIntoNumbers()
        {
            Assert.Equal(new uint[] { 1, 3, 4, 5, 8, 9 }, Helper.ParseNumberString("1, 3-5;8..9"));
        }

        [Fact]
        public void ParseNumberString_PutsSingleNumbersBeforeRangesAndKeepsDuplicates()
        {
            // The single 2 comes first, then 8..9 and 1-2 expanded in order, so 2 appears twice.
            Assert.Equal(new uint[] { 2, 8, 9, 1, 2 }, Helper.ParseNumberString("8 .. 9; 2, 1 - 2"));
        }

        [Fact]
        public void ParseNumberString_DropsWhatIsNoNumberOrRange()
        {
            Assert.Empty(Helper.ParseNumberString("5-3"));
            Assert.Equal(new uint[] { 2 }, Helper.ParseNumberString("x, 2, -1, 1-2-3, a..4"));
            Assert.Equal(new uint[] { 4 }, Helper.ParseNumberString(",,;4;"));
        }
    }
}
