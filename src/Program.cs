/*
 * Flushes every database on a Redis server from the command line. Main validates the arguments,
 * gets a connection string from GetConfiguration, connects through StackExchange.Redis and flushes
 * the first endpoint, turning each failure stage into its own exit code.
 */
using System;
using System.Configuration;
using StackExchange.Redis;

// ReSharper disable once CheckNamespace
namespace RedisFlush
{
    public class Program
    {
        /// <summary>
        /// Exit codes: 0 on success, 1 for bad arguments or no configuration, 2 when connecting
        /// fails, 3 when flushing fails.
        /// </summary>
        public static int Main(string[] args)
        {
            // Check for help
            if (args.Length > 1
                || (args.Length != 0 && (args[0].StartsWith("-") || args[0].StartsWith("/"))))
            {
                // Reached with two or more arguments, or one argument starting with "-" or "/", so
                // a switch is never used as a connection string.
                DisplayHelp();
                return 1;
            }

            // Get the connection string and check that it is valid
            string connection = GetConfiguration(args);
            // Empty only when neither the argument nor any configured setting gave a value.
            if (string.IsNullOrEmpty(connection))
            {
                DisplayHelp();
                return 1;
            }

            // Connect
            ConnectionMultiplexer redis;
            try
            {
                // Any exception here is reported as exit code 2.
                redis = ConnectionMultiplexer.Connect(connection);
            }
            catch
            {
                Console.WriteLine("Failed to connect.");
                return 2;
            }

            // Perform the flush
            try
            {
                // Only the first endpoint is flushed; other endpoints in the string stay
                // untouched.
                IServer server = redis.GetServer(redis.GetEndPoints()[0]);
                server.FlushAllDatabases();
            }
            catch (Exception exc)
            {
                Console.WriteLine("Failed to flush. Error Message:\r\n{0}", exc.Message);
                return 3;
            }

            // Success
            return 0;
        }

        private static void DisplayHelp()
        {
            Console.Write(@"
Syntax: redisflush.exe [configuration]

configuration:  The configuration to be used in the connect (optional).
                e.g. ""localhost:6379,abortConnect=False,password=ABC12345678""
                
                If configuration is missing, the app setting
                ""RedisConnection"" will be used. The app.config file may not
                be required when an Azure server application setting
                ""RedisConnection"" has been set (as environment variable
                ""APPSETTING_RedisConnection"").
");
        }

        private static string GetConfiguration(string[] args)
        {
            // Lookup order: command-line argument, then the app setting, then the environment
            // variables "RedisConnection" and "APPSETTING_RedisConnection".
            string connection = args.Length == 1 ? args[0] : ConfigurationManager.AppSettings["RedisConnection"];
            if (string.IsNullOrEmpty(connection))
            {
                connection = Environment.GetEnvironmentVariable("RedisConnection");
                if (string.IsNullOrEmpty(connection))
                {
                    // Attempt to retrieve the app setting from environment variables. This is required to enable
                    // retrieving the configuration from an Azure web application.
                    connection = Environment.GetEnvironmentVariable("APPSETTING_RedisConnection");
                }
            }
            // FlushAllDatabases is an admin command, so "localhost:6379" becomes
            // "localhost:6379,allowAdmin=True"; the case-insensitive check avoids adding it twice.
            if (!string.IsNullOrEmpty(connection) && connection.IndexOf("allowAdmin=True", StringComparison.InvariantCultureIgnoreCase) < 0)
            {
                connection = connection + ",allowAdmin=True";
            }
            return connection;
        }
    }
}
