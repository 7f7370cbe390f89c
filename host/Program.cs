using System;
using System.Linq;

// Starts the game as Unity would, then reads commands, one a line, and prints the screen after each.
public static class Program
{
    public static void Main(string[] args)
    {
        Session session = new Session(args.Contains("--debug"));
        Console.Write(session.Screen());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.WriteLine("> " + line);
            try
            {
                Console.Write(session.Do(line));
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
            {
                Console.Write(Session.Help);
            }
        }
    }
}
