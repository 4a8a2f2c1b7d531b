// The phone stand-in's start: runs the app and reads a user's commands from standard input.
using System;
using System.IO;

namespace Phone
{
    static class Program
    {
        const string Help = @"commands: show | tap <number or text> | type <number or placeholder> = <text> | answer <button or text> | answer (cancels) | move <row number or text> to <place> | back | airplane on|off | quit";

        static int Main(string[] args)
        {
            // --data <folder>: the phone's storage, where the app keeps its settings and database.
            var data = Array.IndexOf(args, "--data");
            if (data >= 0 && data + 1 < args.Length)
            {
                Directory.CreateDirectory(args[data + 1]);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.GetFullPath(args[data + 1]));
            }
            var phone = Phone.StartApp();
            Console.WriteLine(Help);
            Console.Write(phone.Screen());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                var space = line.IndexOf(' ');
                var command = space < 0 ? line : line.Substring(0, space);
                var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
                try
                {
                    switch (command)
                    {
                        case "":
                        case "show":
                            Console.Write(phone.Screen());
                            break;
                        case "tap":
                            Console.Write(phone.Tap(rest));
                            break;
                        case "type":
                            var equals = rest.IndexOf('=');
                            if (equals < 0)
                                throw new ArgumentException("type <number or placeholder> = <text>");
                            Console.Write(phone.Type(rest.Substring(0, equals).Trim(), rest.Substring(equals + 1).Trim()));
                            break;
                        case "answer":
                            Console.Write(phone.Answer(rest));
                            break;
                        case "move":
                            var to = rest.LastIndexOf(" to ", StringComparison.Ordinal);
                            if (to < 0 || !int.TryParse(rest.Substring(to + 4).Trim(), out var place))
                                throw new ArgumentException("move <row number or text> to <place>");
                            Console.Write(phone.Move(rest.Substring(0, to).Trim(), place));
                            break;
                        case "back":
                            Console.Write(phone.Back());
                            break;
                        case "airplane":
                            Console.Write(phone.Airplane(rest == "on"));
                            break;
                        case "quit":
                            phone.Dispose();
                            return 0;
                        default:
                            Console.WriteLine(Help);
                            break;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("?? " + (e.InnerException ?? e).Message);
                }
                if (phone.Ended)
                    break;
            }
            phone.Dispose();
            return 0;
        }
    }
}
