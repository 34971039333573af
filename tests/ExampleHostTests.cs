using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Lantedor.Media.Processor.PrivacyProtector.Example;

namespace Lantedor.Media.Processor.PrivacyProtector.Tests
{
    public class ExampleHostTests
    {
        [Fact]
        public async Task Main_RunsTestModuleOverAPpmFrameAndWritesItsEdges()
        {
            var header = Encoding.ASCII.GetBytes("P6\n4 3\n255\n");
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ppm");
            File.WriteAllBytes(path, header.Concat(TestModuleTests.s_pixels).ToArray());

            Assert.Equal(0, await Program.Main(new[] { "TestModule", "1.0", "7", path }));

            var output = File.ReadAllBytes(path + ".out.ppm");
            Assert.Equal(header, output.Take(header.Length));
            Assert.Equal(new byte[] { 255, 255, 255, 30, 30, 30 }, output.Skip(header.Length + (4 + 1) * 3).Take(6));
            File.Delete(path);
            File.Delete(path + ".out.ppm");
        }
    }
}
