// Plays the game from a terminal: one command a line on standard input, the screen after each.
using System;

Host host = new Host();
Console.WriteLine(host.Screen());
Console.WriteLine(Host.Help);
string line;
while ((line = Console.ReadLine()) != null)
{
    Console.WriteLine("> " + line);
    Console.WriteLine(host.Run(line) ?? host.Screen());
}
