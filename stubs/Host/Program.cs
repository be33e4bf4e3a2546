// The phone stand-in (stubs/Host): does on this machine what MainActivity and Android do for the app.
// This file: the phone's console. It turns the phone on with the app, prints the screen each time it changes,
// and reads commands (tap N, type N text, back, tab Name, answer text, ...) until `quit` or the end of the input.
//
//   dotnet run --project stubs/Host [-- --api http://127.0.0.1:5080/] [--loyalty] [--data DIR]

#region using

using System;

#endregion

namespace GaltaDor.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var phone = new PhoneHost { AutoPrint = true };
            try
            {
                phone.Start(args);
            }
            catch (ArgumentException ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 2;
            }
            Console.WriteLine("(commands: tap N | long N | type N text | enter N | pick N item | refresh N | back | tab Name | answer text | notify ID | screen | quit)");

            string line;
            while (!phone.HasQuit && (line = Console.ReadLine()) != null)
            {
                int printed = phone.PrintCount;
                phone.Run(line).GetAwaiter().GetResult();
                if (!phone.HasQuit && phone.PrintCount == printed)
                {
                    // The command changed nothing on the screen: show it again.
                    phone.PrintScreen(true);
                }
            }

            if (!phone.HasQuit)
            {
                // The end of the input: the user leaves the app.
                phone.Run("quit").GetAwaiter().GetResult();
            }
            return 0;
        }
    }
}
