// Starts the game: builds the scene, then takes one input line at a time from standard input, runs a frame
// and prints the screen.
using System;
using Example;

Game.Build();
Console.WriteLine(Game.Screen());
for (string line; (line = Console.ReadLine()) != null;)
{
    try
    {
        if (!Game.Input(line))
            break;
    }
    catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
    {
        Console.WriteLine($"not understood: {line}");
        continue;
    }
    Console.WriteLine(Game.Screen());
}
