// Starts the game at scn_title (or the scene given) and runs the commands read from standard input.
using System;
using System.Text;

Console.OutputEncoding = Encoding.UTF8;
var host = new Player.Host(Console.Out);
host.Start(args.Length > 0 ? args[0] : "scn_title");
string line;
while ((line = Console.ReadLine()) != null && host.Execute(line)) { }
