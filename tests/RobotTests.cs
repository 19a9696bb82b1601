/*
 * Drives Robot directly: each test sets fields on its data object, calls Update, SlowDown,
 * SpeedUp, RandomError or Reset, and then checks the counters, the running and error flags and
 * eventcode. Within a test, the steps build on the state left by the step before.
 */
using Xunit;

namespace CSharpSim.Tests
{
    public class RobotTests
    {
        [Fact]
        public void Update_moves_an_item_and_stops_on_an_empty_pallet_or_a_reached_target()
        {
            var rob = new Robot();
            // A target of -1 keeps the target from stopping Update, as the first asserts show.
            rob.data.target = -1;
            rob.data.inputpallet = 5;

            // One Update moves one item: input 5 to 4, output 0 to 1, produced 0 to 1.
            rob.Update();
            Assert.Equal(1, rob.data.produced);
            Assert.Equal(4, rob.data.inputpallet);
            Assert.Equal(1, rob.data.outputpallet);
            Assert.True(rob.data.running);

            rob.data.inputpallet = 0;
            // An empty input pallet stops the robot with eventcode 1, and nothing is produced.
            rob.Update();
            Assert.False(rob.data.running);
            Assert.Equal(1, rob.data.eventcode);
            Assert.Equal(1, rob.data.produced);

            rob = new Robot();
            rob.data.inputpallet = 5;
            // With 0 already produced, a target of 0 counts as reached, giving eventcode 2.
            rob.data.target = 0;
            rob.Update();
            Assert.False(rob.data.running);
            Assert.Equal(2, rob.data.eventcode);
            Assert.Equal(0, rob.data.produced);

            // Once the stop condition is gone, a later Update sets eventcode back to 0 and leaves
            // the log empty.
            rob.data.target = -1;
            rob.Update();
            Assert.Equal(0, rob.data.eventcode);
            Assert.Equal("", rob.data.log);
        }

        [Fact]
        public void Events_change_speed_or_stop_the_robot_with_an_error()
        {
            var rob = new Robot();
            rob.data.cycletime = 5;

            // From a cycle time of 5, SlowDown gives 10, speed 1 and eventcode 3, while SpeedUp
            // gives 2, speed 2 and eventcode 4.
            rob.SlowDown();
            Assert.Equal(10, rob.data.cycletime);
            Assert.Equal(1, rob.data.speed);
            Assert.Equal(3, rob.data.eventcode);

            rob.data.cycletime = 5;
            rob.SpeedUp();
            Assert.Equal(2, rob.data.cycletime);
            Assert.Equal(2, rob.data.speed);
            Assert.Equal(4, rob.data.eventcode);

            rob.RandomError();
            Assert.False(rob.data.running);
            Assert.True(rob.data.error);
            Assert.Equal(103, rob.data.eventcode);
        }

        [Fact]
        public void Reset_runs_again_and_draws_a_new_pallet_only_after_an_empty_pallet_or_a_met_target()
        {
            var rob = new Robot();
            rob.data.target = -1;
            rob.data.produced = 3;
            rob.data.inputpallet = 10;
            rob.data.outputpallet = 3;
            rob.RandomError();

            // A reset after an error keeps both pallets as they were, here 10 and 3.
            rob.Reset();
            Assert.True(rob.data.running);
            Assert.False(rob.data.error);
            Assert.Equal(0, rob.data.eventcode);
            Assert.Equal(10, rob.data.inputpallet);
            Assert.Equal(3, rob.data.outputpallet);

            rob.data.inputpallet = 0;
            // After an empty-pallet stop, Reset draws a new input pallet between 1 and 199,
            // empties the output pallet and keeps produced.
            rob.Update();
            rob.Reset();
            Assert.True(rob.data.running);
            Assert.InRange(rob.data.inputpallet, 1, 199);
            Assert.Equal(0, rob.data.outputpallet);
            Assert.Equal(3, rob.data.produced);

            // With produced at 3, a target of 3 is met, so this Reset also empties the output
            // pallet.
            rob.data.target = 3;
            rob.data.outputpallet = 3;
            rob.Update();
            rob.Reset();
            Assert.True(rob.data.running);
            Assert.Equal(0, rob.data.outputpallet);
        }
    }
}
