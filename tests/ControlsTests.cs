using System;
using Xunit;

namespace NorriNex.Tests
{
    public class ControlsTests
    {
        [Fact]
        public void CounterCountsToMaxAndResets()
        {
            var host = TestHost.Start("Counter", "Enable=true", "Max=4", "Interval=5");
            Assert.Equal(0, host.Values("Count")[0]);
            // At a 5 ms interval, 800 ms is far more than four ticks, so the count must have
            // stopped at Max.
            host.Run(800);
            Assert.Equal(4, host.Values("Count")[0]);
            host.SetInput("Reset", "true");
            host.Solve();
            Assert.Equal(0, host.Values("Count")[0]);
        }

        [Fact]
        public void CurrentTimeSolvesAgainWhileEnabled()
        {
            var host = TestHost.Start("Current Time", "Enable=true");
            var first = (DateTime)host.Values("Time")[0];
            // More than a second passes, so a later solution gives a later time.
            host.Run(1300);
            Assert.True((DateTime)host.Values("Time")[0] > first);
        }

        [Fact]
        public void SmoothNumberMovesHoldsAndResets()
        {
            var host = TestHost.Start("Smooth Number", "Number=0", "Delay=0.4");
            host.SetInput("Number", "10");
            host.Solve();
            host.Run(150);
            var midway = (double)host.Values("Number")[0];
            // 150 ms into a 0.4 s move, the number is only partway.
            Assert.InRange(midway, 0.5, 9.5);
            host.SetInput("Animate", "false");
            host.Solve();
            var held = (double)host.Values("Number")[0];
            host.Run(500);
            // With Animate false the number holds.
            Assert.Equal(held, (double)host.Values("Number")[0]);
            host.SetInput("Animate", "true");
            host.Solve();
            host.Run(600);
            // 600 ms exceeds the 0.4 s delay, so the number reaches 10.
            Assert.Equal(10.0, host.Values("Number")[0]);
            host.SetInput("Reset", "true");
            host.Solve();
            // Reset returns to 0, not to the 10 on its input.
            Assert.Equal(0.0, host.Values("Number")[0]);
        }
    }
}
