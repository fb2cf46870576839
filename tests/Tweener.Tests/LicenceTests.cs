/*
 * Checks the licence query first with no server set and then against a local licence server on a
 * free port, reading the outcome from TweenerG's static state. The assembly attribute turns off
 * parallel test runs, because these tests change a process-wide environment variable and shared
 * static state that other classes read.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tweener.Tests
{
    public class LicenceTests
    {
        [Fact]
        public void OfflineThenRefusedByTheServerStandIn()
        {
            // With the variable unset, the query reports offline and marks the licence expired.
            Environment.SetEnvironmentVariable("TWEENER_LICENSE_SERVER", null);
            var offline = new SolverHandle(new List<string>(), null).li();
            Assert.Contains("offline", offline.Item2);
            Assert.True(TweenerG.Expired);

            // Binding port 0 makes the OS pick a free port, which is released again so the server
            // can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using var server = LicenseServer.Program.Start(port);
            Environment.SetEnvironmentVariable("TWEENER_LICENSE_SERVER", "http://127.0.0.1:" + port + "/");
            try
            {
                // The refusal carries the MAC address and leaves the non-Pro limits: quality 9 and
                // 10 curves.
                var refused = new SolverHandle(new List<string>(), null).li();
                Assert.Equal(0, refused.Item1);
                Assert.Contains(TweenerG.macaddress, refused.Item2);
                Assert.True(TweenerG.Expired);
                Assert.False(TweenerG.Pro);
                Assert.Equal(9, TweenerG.Maxqual);
                Assert.Equal(10, TweenerG.Maxncurves(false));
                Atoms.atoms.Add(new Atom(3, "Test"));
                // After the refusal, doli empties Atoms.atoms, including the atom added just
                // before. The variable is unset again in finally so later tests run offline.
                TweenerG.doli();
                Assert.Empty(Atoms.atoms);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TWEENER_LICENSE_SERVER", null);
            }
        }
    }
}
