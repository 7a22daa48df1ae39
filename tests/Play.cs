using System;
using System.IO;
using EngineStandIn;
using Xunit;

// The engine stand-in's state is static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public static class Play
    {
        /// <summary>
        /// Runs frames until the condition holds, failing after maxSeconds of game time.
        /// </summary>
        public static void Until(Func<bool> condition, float maxSeconds = 10)
        {
            for (var frames = 0; !condition(); frames++)
            {
                Assert.True(frames * UnityEngine.Time.deltaTime < maxSeconds, "timed out");
                Host.RunFrames(1);
            }
        }

        /// <summary>
        /// What the action writes to the console, the scripts' Debug output among it.
        /// </summary>
        public static string Output(Action action)
        {
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }

            return output.ToString();
        }
    }
}
