// Stand-in for a third-party installer's setup program, run by the sample installer: it writes its
// options to setup.log beside it and exits with the code in SAMPLE_SETUP_EXIT (0 when unset).
using System;
using System.IO;

namespace SampleSetup
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "setup.log"), string.Join(" ", args));
            int code;
            return int.TryParse(Environment.GetEnvironmentVariable("SAMPLE_SETUP_EXIT"), out code) ? code : 0;
        }
    }
}
