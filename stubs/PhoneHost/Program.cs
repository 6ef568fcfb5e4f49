// Stand-in for the phone: the console that starts it.
using System;

namespace PhoneHost
{
    public static class Program
    {
        /// <summary>
        /// Starts the app assembly named by the first argument and reads one touch a line from
        /// standard input until the app closes or the input ends.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: PhoneHost APP_ASSEMBLY.dll");
                return 2;
            }

            Phone phone = new Phone(args[0]);
            Console.Write(phone.Start());
            string line;
            while (!phone.IsClosed && (line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length > 0)
                    Console.Write(phone.Do(line));
            }
            if (!phone.IsClosed)
                Console.Write(phone.Do("quit"));
            return 0;
        }
    }
}
