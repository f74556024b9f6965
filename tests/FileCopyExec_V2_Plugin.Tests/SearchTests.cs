/*
 * Fixes the behaviour of FileNameSearch normalization, word-start detection and scoring, and of
 * FileCopyExecService.MatchesSearch, which uses them.
 */
using FileCopyExec_V2_Plugin.Services;
using Xunit;

namespace FileCopyExec_V2_Plugin.Tests
{
    public sealed class SearchTests
    {
        [Fact]
        public void NormalizeKeepsUpperCasedLettersAndDigitsAndWordStartsAlignWithIt()
        {
            Assert.Equal("MYFILE2TXT", FileNameSearch.Normalize("my_File-2.txt"));
            // The indexes refer to the normalized form "XMLPARSERV2", which drops the underscore:
            // 0 is X, 3 is the P of Parser, and 9 is V.
            Assert.Equal([0, 3, 9], FileNameSearch.GetWordStartIndexes("XMLParser_v2"));
        }

        [Fact]
        public void ScoreRanksContiguousAboveFuzzyHitsAndReportsNoMatch()
        {
            var wordStarts = FileNameSearch.GetWordStartIndexes("my_File-2.txt");

            Assert.Equal(10310, FileNameSearch.GetScore("MYFILE2TXT", "FILE", wordStarts));
            Assert.Equal(225, FileNameSearch.GetScore("MYFILE2TXT", "MFT", wordStarts));
            // T and M both occur, but M only comes before T, so the order fails and nothing
            // matches.
            Assert.Equal(FileNameSearch.NoMatch, FileNameSearch.GetScore("MYFILE2TXT", "TM", wordStarts));
        }

        [Fact]
        public void MatchesSearchTakesBlankTermsAndFuzzyHitsButNotMisses()
        {
            var service = new FileCopyExecService();

            Assert.True(service.MatchesSearch("my_File-2.txt", "  "));
            // "m-f t" normalizes to "MFT" and matches M, F, T in order; "txm" fails because no M
            // follows T and X.
            Assert.True(service.MatchesSearch("my_File-2.txt", "m-f t"));
            Assert.False(service.MatchesSearch("my_File-2.txt", "txm"));
        }
    }
}
