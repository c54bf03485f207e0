using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Player;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: FreshStart]

/// <summary>Each test begins as a fresh start of the program: the game's static fields as they were
/// when it was loaded. Within a test they carry over between sessions, as in one run of the game.</summary>
[AttributeUsage(AttributeTargets.Assembly)]
public class FreshStartAttribute : Xunit.Sdk.BeforeAfterTestAttribute {
	static Dictionary<FieldInfo, object> at_start;

	[System.Runtime.CompilerServices.ModuleInitializer]
	internal static void Remember() => at_start = typeof(ma2Global).Assembly.GetTypes()
		.Where(t => !t.ContainsGenericParameters)
		.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
		.Where(f => !f.IsLiteral && !f.IsInitOnly)
		.ToDictionary(f => f, f => f.GetValue(null) is Array a ? a.Clone() : f.GetValue(null));

	public override void Before(MethodInfo test) {
		foreach (var (f, v) in at_start) f.SetValue(null, v is Array a ? a.Clone() : v);
	}
}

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

	/// <summary>Runs the commands and returns what they printed.</summary>
	public string Do(params string[] lines) {
		int from = output.GetStringBuilder().Length;
		foreach (string line in lines) host.Execute(line);
		string printed = output.ToString().Substring(from);
		Assert.DoesNotContain("error:", printed);
		return printed;
	}
}
