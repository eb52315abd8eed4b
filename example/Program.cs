using System;
using UnityEngine;

// The start: builds the scene on the save folder given (default "save"), then runs one command
// a line from standard input, printing the texts each command changed and the objects it showed,
// hid or destroyed, until the input ends or the game quits.
var scene = new Scene(args.Length > 0 ? args[0] : "save");
scene.Changes().ForEach(Console.WriteLine);
string line;
while (!Application.quitRequested && (line = Console.ReadLine()) != null)
{
    scene.Run(line);
    scene.Changes().ForEach(Console.WriteLine);
}
