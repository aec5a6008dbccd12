using Dalnorex.Math;
using Xunit;

namespace Tests.Dalnorex
{
    public class FunctionsTests
    {
        [Fact]
        public void IterateMoveToStepsTowardsAndSnapsOntoTheDestination()
        {
            var step = Functions.IterateMoveTo(new Vector3(0, 0, 0), new Vector3(10, 0, 0), 4);
            Assert.Equal(4, step.X, 4);
            var last = Functions.IterateMoveTo(new Vector3(8, 0, 0), new Vector3(10, 0, 0), 4);
            Assert.Equal(10, last.X);
            var same = Functions.IterateMoveTo(new Vector3(1, 2, 3), new Vector3(1, 2, 3), 4);
            Assert.Equal(new Vector3(1, 2, 3), same);
        }
    }
}
