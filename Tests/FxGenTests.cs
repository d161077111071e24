/*
 * Tests that FxGen loads a text project of whitespace-separated numbers and copies its values into
 * the caller's buffer with GetData. Each Load replaces what an earlier Load read, and a missing
 * file throws FileNotFoundException.
 */
using System.IO;
using Xunit;

namespace Dalledex.Tests
{
    public class FxGenTests : TempFolder
    {
        [Fact]
        public void LoadReadsEachProjectsBitmap()
        {
            uint[] first = new uint[6], second = new uint[4];
            global::FxGen.FxGen generator = new global::FxGen.FxGen();
            generator.Load(WriteFile("first.fxgen", "3 2\n1 2 3\n4 5"));
            generator.GetData(first);
            // Spaces and line breaks both separate values. Here five values follow the two leading
            // numbers, so the sixth slot stays 0.
            Assert.Equal(new uint[] { 1, 2, 3, 4, 5, 0 }, first);

            generator.Load(WriteFile("second.fxgen", "2 2 4294967295 7 8 9"));
            generator.GetData(second);
            // The largest uint value is read without overflow.
            Assert.Equal(new uint[] { 4294967295, 7, 8, 9 }, second);

            Assert.Throws<FileNotFoundException>(() => generator.Load(Path.Combine(Folder, "missing.fxgen")));
        }
    }
}
