using NUnit.Framework;

namespace Calleno.Tests
{
    [TestFixture]
    public class BuildTest
    {
        [Test]
        public void Placeholder() { Assert.Pass(); }
    }
}
