using System;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OCAPIServer.Tests
{
    public class StartTests
    {
        [Fact]
        public void Placeholder()
        {
            Assert.Equal(0, Cnc.PLC.SBit[98]);
        }
    }
}
