/*
 * Holds a robot's full state as plain properties, and Newtonsoft.Json serializes it with the
 * property names as the JSON keys.
 */
using System;
namespace CSharpSim
{
    [Serializable]
    public class RobotData
    {
        public string robotid
        {
            get;
            set;
        }
        public string robotcellid
        {
            get;
            set;
        }
        public string productname
        {
            get;
            set;
        }
        /// <summary>
        /// Unix time in whole seconds, from Helper.getUnixTime.
        /// </summary>
        public int starttime
        {
            get;
            set;
        }
        public int currenttime
        {
            get;
            set;
        }
        public bool running
        {
            get;
            set;
        }
        public int produced
        {
            get;
            set;
        }
        /// <summary>
        /// -1 means the robot has no production target.
        /// </summary>
        public int target
        {
            get;
            set;
        }
        /// <summary>
        /// Length of one cycle in seconds; Program multiplies it by 1000 to get milliseconds.
        /// </summary>
        public int cycletime
        {
            get;
            set;
        }
        public string station
        {
            get;
            set;
        }
        public bool error
        {
            get;
            set;
        }
        /// <summary>
        /// Zero when nothing happened; Robot sets 1 to 4 or 103 for events, and Update resets it.
        /// </summary>
        public int eventcode
        {
            get;
            set;
        }
        public int inputpallet
        {
            get;
            set;
        }
        public int outputpallet
        {
            get;
            set;
        }
        /// <summary>
        /// 2 is normal speed, and 1 is slowed down.
        /// </summary>
        public int speed
        {
            get;
            set;
        }
        public string log
        {
            get;
            set;
        }
    }
}
