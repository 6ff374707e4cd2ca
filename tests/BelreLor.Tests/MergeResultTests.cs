using Xunit;

namespace BelreLor.Tests
{
    /// <summary>
    /// A merge result is a value: a result set on a copy leaves the original without one.
    /// </summary>
    public class MergeResultTests
    {
        [Fact]
        public void ACopyCarriesItsOwnResult()
        {
            var merged = new MergeResult(3, "brief.docx", "brief_1024.docx", "3f2504e0-4f89-11d3-9a0c-0305e82c3301");
            MergeResult failed = merged;
            failed.Result = "Het dossier bestaat niet.";

            Assert.Null(merged.Result);
            Assert.Equal("Het dossier bestaat niet.", failed.Result);
            Assert.Equal("brief_1024.docx", failed.TargetFileName);
        }
    }
}
