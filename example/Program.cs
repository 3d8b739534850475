using System;

// Loads the island and runs one typed command a line until the end of input.
Island island = Island.Load(Console.Out);
string line;
while ((line = Console.ReadLine()) != null)
{
    island.Run(line);
}
