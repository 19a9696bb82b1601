/*
 * Runs the built program as a child process against a loopback TCP listener and checks what it
 * sends over the socket, what it echoes to standard output, how Escape ends it and how it fails on
 * bad arguments. Listen asks the system for a free port, which each test passes to the program
 * with -p, and Accept then waits for the program to connect to it. Each test kills the process and
 * stops the listener in a finally block, so a failed assertion leaves neither a running child nor
 * an open port.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace CSharpSim.Tests
{
    public class ProgramTests
    {
        static readonly string program = Path.Combine(AppContext.BaseDirectory, "CSharpSim.dll");

        /// <summary>
        /// Standard input is redirected, and Console.KeyAvailable throws without a terminal, so a
        /// run started straight from dotnet ends at its first sleep.
        /// </summary>
        static Process Start(string file, params string[] args)
        {
            // Standard input is redirected so a test can type keys into the program, and standard
            // output so its lines can be read.
            var info = new ProcessStartInfo(file, args) { RedirectStandardInput = true, RedirectStandardOutput = true };
            return Process.Start(info);
        }

        static TcpListener Listen(out string port)
        {
            // Port 0 lets the system pick a free port, which is only known once Start has bound
            // the socket.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            return listener;
        }

        /// <summary>
        /// Fails, rather than hangs, when the program does not connect or send.
        /// </summary>
        static TcpClient Accept(TcpListener listener)
        {
            var accept = listener.AcceptTcpClientAsync();
            Assert.True(accept.Wait(10000), "the program did not connect");
            // Reads on the accepted stream time out after ten seconds instead of blocking the test
            // forever.
            accept.Result.ReceiveTimeout = 10000;
            return accept.Result;
        }

        [Fact]
        public void Streams_the_robot_state_and_echoes_it_with_v()
        {
            var listener = Listen(out string port);
            using (var proc = Start("dotnet", program, "-p", port, "-v"))
            using (var client = Accept(listener))
            {
                try
                {
                    // JObject.Load stops after the first complete JSON object, so this works
                    // without any delimiter after it.
                    var sent = JObject.Load(new JsonTextReader(new StreamReader(client.GetStream())));
                    // The sequence comparison also checks the order of the property names.
                    Assert.Equal(new[] { "robotid", "robotcellid", "productname", "starttime", "currenttime",
                        "running", "produced", "target", "cycletime", "station", "error", "eventcode",
                        "inputpallet", "outputpallet", "speed", "log" }, sent.Properties().Select(p => p.Name));
                    Assert.True((bool)sent["running"]);
                    Assert.Equal(0, (int)sent["produced"]);
                    Assert.Equal(0, (int)sent["eventcode"]);
                    Assert.Equal(2, (int)sent["speed"]);

                    // With -v the program first prints Connected and then the same object on one
                    // line, and DeepEquals ignores formatting differences.
                    Assert.Equal("Connected", proc.StandardOutput.ReadLine());
                    Assert.True(JToken.DeepEquals(sent, JObject.Parse(proc.StandardOutput.ReadLine())));
                }
                finally
                {
                    // The program keeps running until Escape, so it has to be killed here.
                    proc.Kill();
                    listener.Stop();
                }
            }
        }

        [Fact]
        public void Escape_ends_the_run()
        {
            var listener = Listen(out string port);
            // script gives the program a terminal, where Console.KeyAvailable sees the key.
            using (var proc = Start("script", "-qec", "dotnet \"" + program + "\" -p " + port, "/dev/null"))
            using (var client = Accept(listener))
            {
                try
                {
                    // Blocking for the first byte shows the program is sending, and the short wait
                    // that follows confirms it has not exited yet.
                    client.GetStream().ReadByte();
                    Assert.False(proc.WaitForExit(500));
                    // 0x1B is the Escape character, and Flush pushes it through script to the
                    // program.
                    proc.StandardInput.Write('\x1b');
                    proc.StandardInput.Flush();
                    Assert.True(proc.WaitForExit(5000));
                    Assert.Equal(0, proc.ExitCode);
                }
                finally
                {
                    // Killing the entire tree also ends the dotnet child that script started.
                    proc.Kill(true);
                    listener.Stop();
                }
            }
        }

        [Fact]
        public void Start_ends_on_a_bad_port_value_or_no_listener()
        {
            // One value is not a number and the other is above 65535, the largest TCP port.
            foreach (var value in new[] { "notanumber", "70000" })
            {
                using (var proc = Start("dotnet", program, "-p", value))
                {
                    Assert.Equal("Invalid arguments", proc.StandardOutput.ReadLine());
                    proc.WaitForExit();
                    Assert.NotEqual(0, proc.ExitCode);
                }
            }

            // Stopping the listener straight away leaves a port with nothing listening, so the
            // connection is refused.
            Listen(out string port).Stop();
            using (var proc = Start("dotnet", program, "-p", port))
            {
                // ReadToEnd returns only once the program has closed its output, that is, once it
                // has exited.
                string output = proc.StandardOutput.ReadToEnd();
                Assert.Contains("refused", output);
                Assert.DoesNotContain("Connected", output);
            }
        }
    }
}
