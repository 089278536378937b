// The start: dotnet run --project example -- FOLDER, then one command a line on standard input.
using System;
using System.IO;

if (args.Length != 1) {
	Console.Error.WriteLine ("usage: dotnet run --project example -- FOLDER");
	return 1;
}
Directory.CreateDirectory (args [0]);
ComposerScene scene = new ComposerScene (Path.GetFullPath (args [0]));
Console.Write (scene.Show ());
string line;
while ((line = Console.ReadLine ()) != null) {
	Console.WriteLine ("> " + line);
	scene.Tap (line);
	Console.Write (scene.Show ());
}
return 0;
