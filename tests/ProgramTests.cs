using System;
using StackExchange.Redis;
using Xunit;

namespace RedisFlush.Tests
{
    // One class, so the tests that set environment variables never run side by side.
    public class ProgramTests
    {
        private const string Server = "127.0.0.1:6379";

        // Puts a key in databases 0 and 1 and returns how many of the two are left after the run.
        private static int KeysLeftAfter(Func<int> run, out int exitCode)
        {
            using ConnectionMultiplexer redis = ConnectionMultiplexer.Connect(Server);
            redis.GetDatabase(0).StringSet("key", "value");
            redis.GetDatabase(1).StringSet("key", "value");
            exitCode = run();
            // The count is 2 when nothing was flushed and 0 when both databases were emptied.
            return (redis.GetDatabase(0).KeyExists("key") ? 1 : 0) + (redis.GetDatabase(1).KeyExists("key") ? 1 : 0);
        }

        [Fact]
        public void ArgumentFlushesEveryDatabase()
        {
            Assert.Equal(0, KeysLeftAfter(() => Program.Main(new[] { Server }), out int exitCode));
            Assert.Equal(0, exitCode);
        }

        [Theory]
        [InlineData("RedisConnection")]
        [InlineData("APPSETTING_RedisConnection")]
        public void NoArgumentTakesEnvironmentVariable(string name)
        {
            Environment.SetEnvironmentVariable(name, Server);
            try
            {
                Assert.Equal(0, KeysLeftAfter(() => Program.Main(new string[0]), out int exitCode));
                Assert.Equal(0, exitCode);
            }
            finally
            {
                // Clearing the variable keeps later no-argument runs falling through to help.
                Environment.SetEnvironmentVariable(name, null);
            }
        }

        [Theory]
        [InlineData("-x")]
        [InlineData("/x")]
        [InlineData(Server, Server)]
        [InlineData]
        public void HelpLeavesDataAlone(params string[] args)
        {
            Assert.Equal(2, KeysLeftAfter(() => Program.Main(args), out int exitCode));
            Assert.Equal(1, exitCode);
        }

        [Theory]
        [InlineData("127.0.0.1:1,connectTimeout=500", 2)]
        [InlineData("127.0.0.1:1,connectTimeout=500,syncTimeout=500,abortConnect=False", 3)]
        public void FailedConnectionIsToldApartFromFailedFlush(string configuration, int expected)
        {
            Assert.Equal(expected, Program.Main(new[] { configuration }));
        }
    }
}
