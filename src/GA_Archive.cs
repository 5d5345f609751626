/*
 * Persists analytics submissions to one file under the app's persistent data folder and reads them
 * back as queue items. ArchiveData appends one line per call, "<category> <json>", and skips the
 * write when the estimated size would pass the configured maximum. GetArchivedData parses every
 * line, rebuilds items from the JSON arrays, then deletes the file, so each archived line is
 * returned once. Both methods build the path from FILE_NAME, so they must see the same value.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;

public class GA_Archive
{
    public string FILE_NAME = "GA_archive";

    /// <summary>
    /// Archives data into a local GA file
    /// </summary>
    /// <param name="json">Json string</param>
    /// <param name="serviceType">Service type</param>
    public void ArchiveData(string json, GA_Submit.CategoryType serviceType)
    {
        StreamWriter sw = null;
        string path = Application.persistentDataPath + "/" + FILE_NAME;

        if(File.Exists(path))
        {
            FileInfo fi = new FileInfo(path);
            // The estimate counts two bytes per UTF-16 code unit of json. For example, a 900-byte
            // file plus a 60-character json gives 1020; with a 1000-byte limit sw stays null and
            // the data is dropped without error.
            long totalSize = fi.Length + Encoding.Unicode.GetByteCount(json);
            if(totalSize <= GA.SettingsGA.ArchiveMaxFileSize)
            {
                sw = File.AppendText(path);
            }
        }
        else
        {
            int fileSize = Encoding.Unicode.GetByteCount(json);
            if(fileSize <= GA.SettingsGA.ArchiveMaxFileSize)
                sw = File.CreateText(path);
        }

        if(sw != null)
        {
            // The category name and the JSON are separated by one space, and the reader splits on
            // the first space to recover them.
            sw.WriteLine(serviceType + " " + json);
            sw.Close();
        }
    }

    /// <summary>
    /// Fetch archived user events and remove archive file from local dir
    /// </summary>
    /// <returns>List of archived items</returns>
    public List<GA_Submit.Item> GetArchivedData()
    {
        List<GA_Submit.Item> items = new List<GA_Submit.Item>();
        StreamReader sr = null;
        string path = Application.persistentDataPath + "/" + FILE_NAME;

        if(File.Exists(path))
        {
            sr = File.OpenText(path);
        }

        if(sr != null)
        {
            string line = null;
            while((line = sr.ReadLine()) != null)
            {
                string[] data = line.Split(' ');

                // If json message is empty continue
                if(data.Length < 2)
                {
                    continue;
                }

                string json = data[0];
                // The message is cut from the original line rather than taken from data[1], so
                // spaces inside the JSON survive.
                string message = line.Substring(data[0].Length + 1);

                bool foundHeader = false;
                // This default is never used for an item, because lines whose header matches no
                // category are skipped below.
                GA_Submit.CategoryType serviceType = GA_Submit.CategoryType.GA_User;

                foreach(KeyValuePair<GA_Submit.CategoryType, string> entry in GA_Submit.Categories)
                {
                    if(entry.Key.ToString().Equals(json))
                    {
                        serviceType = entry.Key;
                        foundHeader = true;
                    }
                }

                if(!foundHeader)
                {
                    continue;
                }

                // Only a JSON array is accepted. Each element becomes one item, and AddTime is the
                // time of this reload, not of the original submission.
                ArrayList messageArray = GA_MiniJSON.JsonDecode(message) as ArrayList;
                if(messageArray == null)
                {
                    continue;
                }

                foreach(Hashtable currentMessage in messageArray)
                {
                    GA_Submit.Item item = new GA_Submit.Item
                    {
                        Type = serviceType,
                        Parameters = currentMessage,
                        AddTime = Time.time
                    };
                    items.Add(item);
                }
            }

            // The reader is closed before the delete so no open handle remains on the file; the
            // archive then stays absent until the next ArchiveData call.
            sr.Close();
            File.Delete(path);
        }

        return items;
    }
}
