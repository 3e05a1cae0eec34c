using System;

/// <summary>
/// The start: dotnet run --project example [-- --platform NAME] [-- --data DIR], then one command
/// a line on standard input (type "help").
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        NorvitiaPlatform.PlatformType platform = NorvitiaPlatform.PlatformType.PC;
        string data = "data";
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--platform")
            {
                platform = (NorvitiaPlatform.PlatformType)Enum.Parse(typeof(NorvitiaPlatform.PlatformType), args[++i], true);
            }
            else if (args[i] == "--data")
            {
                data = args[++i];
            }
        }

        Host host = new Host();
        host.Start(data, platform);

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.Write(host.Run(line));
            if (host.HasQuit)
            {
                return 0;
            }
        }
        // End of input closes the game as quitting does, so the save is written.
        host.Run("quit");
        return 0;
    }
}
