/*
 * Checks that CommonUtil matches file extensions whole, so a cut-short extension such as .ht or
 * .zi is not recognised.
 */
using Dorlavik.Antivirus.Util;
using Xunit;

namespace Dorlavik.Tests
{
    public class CommonUtilTests
    {
        [Fact]
        public void FilesAreKnownByTheirWholeExtension()
        {
            CommonUtil util = new CommonUtil();
            Assert.True(util.isExecutable("page.html"));
            Assert.True(util.isExecutable("page.htm"));
            Assert.False(util.isExecutable("page.ht"));
            Assert.True(util.isCompressed("files.zip"));
            Assert.False(util.isCompressed("files.zi"));
        }
    }
}
