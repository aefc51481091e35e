// Stand-in for the phone: a console program that starts the app and reads a person's actions from standard input.
using System.Globalization;
using Pridavex.Core.Services;

namespace Pridavex.Device
{
    public static class Program
    {
        /// <summary>
        /// Options: --data DIR (the phone's data folder), --firebase-token TOKEN, --location LAT,LON,
        /// --softtoken HOST:PORT (the soft-token activation address setting).
        /// </summary>
        public static int Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (var i = 0; i + 1 < args.Length; i += 2)
                options[args[i].TrimStart('-')] = args[i + 1];

            var dataFolder = options.GetValueOrDefault("data", Path.Combine(Path.GetTempPath(), "pridavex-device"));
            var location = options.GetValueOrDefault("location", "0,0").Split(',');
            if (options.TryGetValue("softtoken", out var softTokenAddress))
                TokenValidationService.SoftTokenServiceAddress = softTokenAddress;

            var device = new Device(dataFolder,
                options.GetValueOrDefault("firebase-token", "device-firebase-token"),
                double.Parse(location[0], CultureInfo.InvariantCulture),
                double.Parse(location[1], CultureInfo.InvariantCulture));
            device.Start();
            Console.WriteLine(device.Execute("screen"));

            string line;
            while ((line = Console.ReadLine()) != null && !line.Trim().Equals("quit", StringComparison.OrdinalIgnoreCase))
            {
                Console.WriteLine($"> {line}");
                Console.WriteLine(device.Execute(line));
            }

            return 0;
        }
    }
}
