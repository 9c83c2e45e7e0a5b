using Intel.DAL.Common.DataTree;
using Xunit;

namespace DataTree.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void TreeOfOneVertexNavigates()
        {
            TreeNav nav = new TreeNav(TreeFactory.Default.CreateVertex("root", 8, 0));
            Assert.Equal("root", nav.Name);
        }
    }
}
