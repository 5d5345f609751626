/*
 * Finds and loads JSON config files. The folder defaults to Unity's Application.dataPath, and the
 * file name defaults to the name each getter passes in. Both can be replaced by the command-line
 * value that follows -configPath or -configName. GetConfig reads the file bytes through FileUtils
 * and deserializes them with JsonUtils.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Melnetra.Utils
{
    /// <summary>
    /// Loads json configuration files, the location and name of which can be
    /// overridden on the command line with -configPath and -configName.
    /// </summary>
    public class ConfigLoader
    {
        public static T GetConfig<T>(string path)
        {
            byte[] bytes = null;
            if (FileUtils.TryReadFile(path, out bytes))
            {
                return JsonUtils.Deserialize<T>(bytes);
            }

            // A file that is missing or can't be read gives default(T), which is null for class
            // types, so callers must check for it.
            return default(T);
        }

        public static string GetServerConfigPath()
        {
            // A single -configName replaces the file name for the server, lobby and client configs
            // alike, so all three getters then return the same path.
            return Path.Combine(GetConfigPath(), GetConfigFilename("serverconfig.txt"));
        }

        public static string GetLobbyConfigPath()
        {
            return Path.Combine(GetConfigPath(), GetConfigFilename("lobbyconfig.txt"));
        }

        public static string GetClientConfigPath()
        {
            return Path.Combine(GetConfigPath(), GetConfigFilename("clientconfig.txt"));
        }

        protected static string GetConfigPath()
        {
            string configPath = UnityEngine.Application.dataPath;
            string[] commandLine = Environment.GetCommandLineArgs();

            if (null != commandLine && commandLine.Length != 0)
            {
                List<string> args = new List<string>(commandLine);
                // Only the first -configPath is used. If the flag is the last argument there is no
                // value after it, and the default folder is kept.
                if (args.Contains("-configPath"))
                {
                    int index = args.IndexOf("-configPath");
                    if (index + 1 < args.Count)
                    {
                        // For example, the arguments "-configPath cfg -configName a.txt" lead
                        // these getters to combine cfg with a.txt.
                        configPath = args[index + 1];
                    }
                }
            }

            return configPath;
        }

        protected static string GetConfigFilename(string defaultName)
        {
            string configName = defaultName;
            string[] commandLine = Environment.GetCommandLineArgs();

            if (null != commandLine && commandLine.Length != 0)
            {
                List<string> args = new List<string>(commandLine);
                if (args.Contains("-configName"))
                {
                    int index = args.IndexOf("-configName");
                    if (index + 1 < args.Count)
                    {
                        configName = args[index + 1];
                    }
                }
            }

            return configName;
        }
    }
}
