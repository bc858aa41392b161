/*
 * Tests for map zoom steps and for a point helper. The zoom tests step up and down a fixed list of
 * scales, check that the ends and off-list values stay unchanged, and check how a scale snaps to
 * its nearest step. The geometry test moves a point away from another point along the line between
 * them.
 */
using System.Windows;
using ELLEDEX.MapLibrary.Layout;
using ELLEDEX.MapLibrary.Map;
using Xunit;

namespace RensaTro.Tests.MapLibrary
{
    public class MapScaleTests
    {
        [Fact]
        public void ZoomMovesOneStepAlongTheScaleList()
        {
            // From 1, one step up is 1.5 and one step down is 0.8; from 0.8, one step down is 0.5.
            Assert.Equal(1.5, MindMapUtils.GetLargerMapScale(1));
            Assert.Equal(0.8, MindMapUtils.GetSmallerMapScale(1));
            Assert.Equal(0.5, MindMapUtils.GetSmallerMapScale(0.8));
        }

        [Fact]
        public void ZoomStopsAtTheEndsAndLeavesOffStepScales()
        {
            // 4 is the top step and 0.2 the bottom step, so neither moves. 0.7 is not on the list
            // and is returned unchanged.
            Assert.Equal(4, MindMapUtils.GetLargerMapScale(4));
            Assert.Equal(0.2, MindMapUtils.GetSmallerMapScale(0.2));
            Assert.Equal(0.7, MindMapUtils.GetLargerMapScale(0.7));
        }

        [Fact]
        public void NearestScaleIsTheNextStepUpOrOneAboveTheLargest()
        {
            // 0.6 rounds up to the next step, 0.8. 0.1 lies below the smallest step and gives 0.2.
            // 5 lies above the largest step and gives 1.
            Assert.Equal(0.8, MindMapUtils.GetNearestMapScale(0.6));
            Assert.Equal(0.2, MindMapUtils.GetNearestMapScale(0.1));
            Assert.Equal(1, MindMapUtils.GetNearestMapScale(5));
        }
    }

    public class LineGeometryTests
    {
        [Fact]
        public void PointIsMovedDirectlyAwayFromTheOther()
        {
            // The point (0, 0) moves 5 units along the line away from (10, 0), which gives (-5,
            // 0). The asserts compare to six decimal places.
            Point moved = new Point(0, 0).Add(new Point(10, 0), 5);
            Assert.Equal(-5, moved.X, 6);
            Assert.Equal(0, moved.Y, 6);
        }
    }
}
