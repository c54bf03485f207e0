using System;
using System.IO;
using Player;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The player started on a scene with its own save file, driven by typed commands.</summary>
public class Session {
	readonly StringWriter output = new StringWriter();
	readonly Host host;

	public Session(string scene, string prefs_file = null) {
		PrefsFile = prefs_file ?? Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".json");
		Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", PrefsFile);
		host = new Host(output);
		host.Start(scene);
	}

	public string PrefsFile { get; }

	public string Output => output.ToString();

	/// <summary>Runs the commands and returns what they printed.</summary>
	public string Do(params string[] lines) {
		int from = output.GetStringBuilder().Length;
		foreach (string line in lines) host.Execute(line);
		string printed = output.ToString().Substring(from);
		Assert.DoesNotContain("error:", printed);
		return printed;
	}
}
