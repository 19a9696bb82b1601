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
        /// <summary>
        /// Starts the built program with standard input and output redirected. Console.KeyAvailable
        /// throws without a terminal, so the run ends at its first sleep.
        /// </summary>
        static Process Start(string args)
        {
            return Start(new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "CSharpSim.dll") + " " + args));
        }

        static Process Start(ProcessStartInfo info)
        {
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            return Process.Start(info);
        }

        [Fact]
        public void Streams_the_robot_state_and_echoes_it_with_v()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            using (var proc = Start("-p " + port + " -v"))
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    {
                        var reader = new JsonTextReader(new StreamReader(client.GetStream()));
                        var sent = JObject.Load(reader);

                        Assert.Equal(new[] { "robotid", "robotcellid", "productname", "starttime", "currenttime",
                            "running", "produced", "target", "cycletime", "station", "error", "eventcode",
                            "inputpallet", "outputpallet", "speed", "log" }, sent.Properties().Select(p => p.Name));
                        Assert.True((bool)sent["running"]);
                        Assert.Equal(0, (int)sent["produced"]);
                        Assert.Equal(0, (int)sent["eventcode"]);
                        Assert.Equal(2, (int)sent["speed"]);

                        Assert.Equal("Connected", proc.StandardOutput.ReadLine());
                        Assert.True(JToken.DeepEquals(sent, JObject.Parse(proc.StandardOutput.ReadLine())));
                    }
                }
                finally
                {
                    proc.Kill();
                    listener.Stop();
                }
            }
        }

        [Fact]
        public void Escape_ends_the_run()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // script gives the program a terminal, where Console.KeyAvailable sees the key.
            var info = new ProcessStartInfo("script");
            info.ArgumentList.Add("-qec");
            info.ArgumentList.Add("dotnet \"" + Path.Combine(AppContext.BaseDirectory, "CSharpSim.dll") + "\" -p " + port);
            info.ArgumentList.Add("/dev/null");
            using (var proc = Start(info))
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    {
                        client.GetStream().ReadByte();
                        Assert.False(proc.WaitForExit(500));
                        proc.StandardInput.Write('\x1b');
                        proc.StandardInput.Flush();
                        Assert.True(proc.WaitForExit(5000));
                        Assert.Equal(0, proc.ExitCode);
                    }
                }
                finally
                {
                    proc.Kill(true);
                    listener.Stop();
                }
            }
        }

        [Fact]
        public void Start_ends_on_a_bad_port_value_or_no_listener()
        {
            using (var proc = Start("-p notanumber"))
            {
                Assert.Equal("Invalid arguments", proc.StandardOutput.ReadLine());
                proc.WaitForExit();
                Assert.NotEqual(0, proc.ExitCode);
            }

            var unused = new TcpListener(IPAddress.Loopback, 0);
            unused.Start();
            int port = ((IPEndPoint)unused.LocalEndpoint).Port;
            unused.Stop();
            using (var proc = Start("-p " + port))
            {
                string output = proc.StandardOutput.ReadToEnd();
                proc.WaitForExit();
                Assert.Contains("refused", output);
                Assert.DoesNotContain("Connected", output);
            }
        }
    }
}
