/*
 * Builds config file paths from command-line arguments and reads JSON config files. Each named
 * getter passes its default file name through GetConfigFilename, which may replace it with the
 * value after -configName. GetConfig then joins that name to the directory from GetConfigPath,
 * which is the value after -configPath or, without it, Application.dataPath. GetConfig<T> takes
 * such a path, reads the file and deserializes it.
 */
using UnityEngine;
using System.IO;
using Melnetra.Utils;

public class ConfigHelper
{
	public static string GetServerConfig()
	{
		return GetConfig(GetConfigFilename("serverconfig.txt"));
	}
	
	public static string GetLobbyConfig()
	{
		return GetConfig(GetConfigFilename("lobbyconfig.txt"));
	}
	
	public static string GetStandaloneClientConfig()
	{
		return GetConfig(GetConfigFilename("clientconfig.txt")); 
	}

	public static string GetInstancerConfig()
	{
		return GetConfig(GetConfigFilename("instancerconfig.txt"));
	}
	
	public static string GetInstancerExeConfig()
	{
		return GetConfig(GetConfigFilename("instancerexeconfig.txt"));
	}

	/// <summary>
	/// Returns a path, not file contents. Path.Combine drops the directory when fileName is rooted,
	/// so an absolute -configName replaces the config directory as well.
	/// </summary>
	public static string GetConfig(string fileName)
	{
		return Path.Combine(GetConfigPath(), fileName);
	}

	protected static string GetConfigPath()
	{
		string path = Application.dataPath;
		string[] commandLine = System.Environment.GetCommandLineArgs();
		if (commandLine != null && commandLine.Length > 0)
		{
			System.Collections.Generic.List<string> lArgs = new System.Collections.Generic.List<string>(commandLine);
			if ( lArgs.Contains( "-configPath" ) )
			{
				// Only the first occurrence of the flag counts, and its value is the next
				// argument, e.g. "-configPath /srv/cfg" gives "/srv/cfg".
				int Index = lArgs.IndexOf("-configPath");
				path = lArgs[Index+1];
			}
		}
		return path;
	}

	protected static string GetConfigFilename(string defaultName)
	{
		string filename = defaultName;
		string[] commandLine = System.Environment.GetCommandLineArgs();
		if(commandLine != null && commandLine.Length > 0)
		{
			System.Collections.Generic.List<string> lArgs = new System.Collections.Generic.List<string>(commandLine);
			if ( lArgs.Contains( "-configName" ) )
			{
				int Index = lArgs.IndexOf("-configName");
				filename = lArgs[Index+1];
			}
		}
		return filename;
	}
	
	/// <summary>
	/// Expects a full path such as one returned by GetServerConfig. A failed read returns
	/// default(T), which is null for class types. Otherwise the raw bytes go to JsonUtils.
	/// </summary>
	public static T GetConfig<T>(string path)
	{
		byte[] data = null;
		if(!FileUtils.TryReadFile(path, out data))
		{
			return default(T);
		}
		return JsonUtils.Deserialize<T>(data);
	}
}
