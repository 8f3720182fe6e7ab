using System.IO;
using ParserFile;
using Xunit;

namespace Game.Tests
{
    public class ParserFileTests
    {
        [Fact]
        public void ChunkKeysParseAndMissingKeysLeaveValuesUntouched()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            File.WriteAllText(path, "[Palette]\nWidth 2.5\nCount 7\nName Blue Leader\nBad x\n");
            CParserFileChunk chunk = new CParserFile(path).GetChunk("Palette");
            float width = 0f;
            int count = 0, bad = 4;
            string name = null;
            Assert.True(chunk.GetFloat("Width", ref width));
            Assert.True(chunk.GetValue("Count", ref count));
            Assert.True(chunk.GetString("Name", ref name));
            Assert.False(chunk.GetValue("Bad", ref bad));
            Assert.False(chunk.GetValue("Missing", ref bad));
            Assert.Equal((2.5f, 7, "Blue Leader", 4), (width, count, name, bad));
            Assert.Null(new CParserFile(path).GetChunk("Absent"));
            File.Delete(path);
        }
    }
}
