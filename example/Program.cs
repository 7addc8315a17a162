using System;

// The example host: plays the engine's part for the scripts. Each line of standard input,
// "N Axis=value ...", runs N frames of 1/60 s with those axes held; a report follows each.
DemoScene scene = new DemoScene();
string line;
while((line = Console.ReadLine()) != null) {
	if(line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) {
		continue;
	}
	try {
		scene.Play(line);
	} catch(FormatException e) {
		Console.WriteLine("? " + e.Message + " (expected: N Axis=value ..., axes " + string.Join(", ", DemoScene.Axes) + ")");
		continue;
	}
	Console.WriteLine("> " + line.Trim());
	Console.WriteLine(scene.Report());
}
