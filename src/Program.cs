/*
 * Runs the robot simulation as a TCP client of a local listener on the chosen port. Each loop
 * sends the robot's state as JSON, sleeps a random part of the cycle, may trigger a random event,
 * sleeps the rest and lets the robot produce one item. When the robot stops, the user chooses to
 * reset it or end the loop, and Escape during any sleep exits the process.
 */
using Newtonsoft.Json;
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CSharpSim
{
    class Program
    {

        static int port = 12312;
        static bool verbose = false;
        static Socket socket;

        static void Send(Robot rob)
        {
            // The stream is created without owning the socket, so disposing it after each message
            // leaves the connection open; messages are written back to back with no separator.
            using (var stream = new System.Net.Sockets.NetworkStream(socket))
            {
                // Code page 1255 is only available because Main registers the code pages provider
                // before any Send.
                Byte[] data = System.Text.Encoding.GetEncoding(1255).GetBytes(JsonConvert.SerializeObject(rob.data));
                stream.Write(data, 0, data.Length);
                if (verbose)
                {
                    Console.WriteLine(JsonConvert.SerializeObject(rob.data));
                }
            }
        }

        /// <summary>
        /// Sleeps for time steps of 10 ms, so 500 gives about five seconds, and checks the keyboard
        /// at each step; Escape exits with code 0, and other keys are read and ignored.
        /// </summary>
        private static void SleepAndCheckForEnd (int time)
        {
            for (int i = 0; i < time; ++i)
            {
                Thread.Sleep(10);
                if (Console.KeyAvailable)
                {
                    switch (Console.ReadKey(true).Key)
                    {
                        case ConsoleKey.Escape:
                            Environment.Exit(0);
                            break;
                    }
                }
            }
        }

        static void Main(string[] args)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            Robot rob = new Robot();

            socket = new Socket(SocketType.Stream, ProtocolType.Tcp);

            ParseArgs(args);

            // give time for unity to load level first ...
            Thread.Sleep(2000);

            try
            {
                socket.Connect("127.0.0.1", port);
            }
            catch (SocketException ex)
            {
                Console.WriteLine(ex.Message);
                return;
            }
            Console.WriteLine("Connected");

            while (true)
            {
                if (!rob.data.running)
                {
                    // Sent before the prompt, so the client sees the stop and its event code before
                    // Reset clears it.
                    Send(rob);
                    Console.WriteLine("Robot stopped, reset it? (yes/no): ");
                    string answer = Console.ReadLine()?.ToLower();
                    if (answer == "yes")
                    {
                        rob.Reset();
                    }
                    else
                    {
                        break;
                    }
                }

                // Splits one cycle of cycletime seconds into a wait phase and a production phase:
                // with cycletime 6 and a draw of 2, it waits 2000 ms and then produces for 4000
                // ms.
                var time_wait = Helper.rand.Next(0, rob.data.cycletime) * 1000;
                var time_produce = rob.data.cycletime * 1000 - time_wait;

                // wait for a while and before producing (to have the correct "toggle" phase)
                Send(rob);
                SleepAndCheckForEnd(time_wait / 10);

                // trigger a random event with 20% change ...
                if (Helper.rand.NextDouble() < 0.2)
                {
                    TriggerRandomEvent(rob);
                }

                // production ...
                SleepAndCheckForEnd(time_produce / 10);
                rob.Update();

            }

            Console.ReadLine();
            socket.Close();
        }

        /// <summary>
        /// Unknown arguments are ignored, and a later -p overrides an earlier one; the loop also
        /// visits the value after -p as an argument of its own.
        /// </summary>
        static void ParseArgs(string[] args)
        {
            if (args.Length == 0)
            {
                return;
            }
            for (var i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "-p":
                        // "-p" with no value after it, or a value that is not a port number (0 to
                        // 65535), ends the process with -1.
                        if (args.Length > i + 1)
                        {
                            ushort p;
                            if (ushort.TryParse(args[i + 1], out p))
                            {
                                port = p;
                            }
                            else
                            {
                                Console.WriteLine("Invalid arguments");
                                System.Environment.Exit(-1);
                            }
                        }
                        else
                        {
                            Console.WriteLine("Invalid arguments");
                            System.Environment.Exit(-1);
                        }
                        break;
                    case "-v":
                        verbose = true;
                        break;
                }
            }
        }

        private static void TriggerRandomEvent (Robot rob)
        {
            // Half of the events toggle speed between normal (2) and slowed, and the other half
            // stop the robot with an error, so each happens in about 10% of cycles.
            if (Helper.rand.NextDouble() < .5)   //Random
            {
                if (rob.data.speed == 2)
                {
                    rob.SlowDown();
                }
                else
                {
                    rob.SpeedUp();
                }
            }
            else
            {
                rob.RandomError();
            }
            // Sending here lets the client see the event code before the next Update clears it.
            Send(rob);
        }
    }
}
