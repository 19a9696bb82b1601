/*
 * Simulates one production robot whose whole state lives in a RobotData object that the program
 * serializes and sends. Update moves one item per cycle and stops the robot on an empty input
 * pallet or a reached target. The event methods change speed or raise an error, each setting an
 * event code and log text that the next Update clears.
 */
using System;

namespace CSharpSim
{
    public class Robot
    {
        RobotData m_data;
        public RobotData data => m_data;

        string[] random_product_names = { "ball", "cube", "sphere" };

        /// <summary>
        /// A target of -1, chosen half the time, means no limit; otherwise the target is 4 to 99.
        /// The cycletime is 4 to 11, and the input pallet holds 1 to 199 items.
        /// </summary>
        public Robot ()
        {
            m_data = new RobotData
            {
                robotid = String.Format("robot_{0}", Helper.rand.Next(99999)),
                robotcellid = String.Format("{0}", Helper.rand.Next(100)),
                productname = random_product_names[Helper.rand.Next(random_product_names.Length)],
                starttime = Helper.getUnixTime(),
                currenttime = Helper.getUnixTime(),
                running = true,
                produced = 0,
                target = Helper.rand.Next(2) > 0 ? Helper.rand.Next(4, 100) : -1,
                cycletime = Helper.rand.Next(4, 12),
                station = "",
                error = false,
                eventcode = 0,
                inputpallet = Helper.rand.Next(1, 200),
                outputpallet = 0,
                speed = 2,
                log = ""
            };
        }

        public void Update()
        {
            data.currenttime = Helper.getUnixTime();
            data.log = "";
            data.eventcode = 0;

            // A robot stopped by a gripper error moves no item.
            if (!data.running)
            {
                return;
            }

            if (data.inputpallet == 0)
            {
                InputPalletEmpty();
                return;
            }

            // This is checked before producing, so with target 5 the fifth call makes item 5 and
            // the sixth stops the robot with event code 2.
            if (data.produced == data.target && data.target != -1)
            {
                TargetReached();
                return;
            }

            data.produced += 1;
            data.inputpallet -= 1;
            data.outputpallet += 1;
        }

        private void TargetReached()
        {
            data.running = false;
            data.eventcode = 2;
            data.log = "Target has been reached";
        }

        private void InputPalletEmpty()
        {
            data.running = false;
            data.eventcode = 1;
            data.log = "Input pallet is empty";
        }

        internal void SpeedUp()
        {
            // Integer halving undoes SlowDown's doubling exactly, since SpeedUp only runs when
            // speed is not 2: 7 becomes 14, then 7 again.
            data.cycletime = data.cycletime / 2;
            data.speed = 2;
            data.eventcode = 4;
            data.log = "Speeding up";
        }

        internal void SlowDown()
        {
            data.cycletime *= 2;
            data.speed = 1;
            data.eventcode = 3;
            data.log = "Slowing down";
        }

        internal void RandomError()
        {
            data.running = false;
            data.error = true;
            data.eventcode = 103;
            data.log = "Gripper dropped detail";
        }

        internal void Reset()
        {
            data.error = false;
            data.running = true;
            data.cycletime = Helper.rand.Next(4, 12);
            data.speed = 2;
            data.eventcode = 0;
            data.log = "";

            // Pallets and target are renewed only when the robot ran out of items or met its
            // target; after a gripper error the counts carry on.
            if (data.target == data.produced || data.inputpallet <= 0)
            {
                data.target = Helper.rand.Next(2) > 0 ? Helper.rand.Next(4, 100) : -1;
                data.inputpallet = Helper.rand.Next(1, 200);
                data.outputpallet = 0;
            }
        }
    }
}
