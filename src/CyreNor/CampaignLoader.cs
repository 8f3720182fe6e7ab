/*
 * Saves and loads CampaignData as JSON files named by slot under the application's persistent data
 * folder, using Unity's JsonUtility. Saving and loading build the same path, e.g. slot 2 maps to
 * Campaign/campaign2.json, so a slot written by SaveCampaignToFile is read back by
 * LoadCampaignFromFile.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace CyreNor
{
    public static class CampaignLoader
    {
        static string _campaignDirectoryPath = Application.persistentDataPath + "/Campaign/";
        static string _campaignSaveFileName = "campaign";
        static string _campaignSaveFileType = ".json";

        public static CampaignData LoadCampaignFromFile(int saveFileSlot)
        {
            CampaignData fromFile = null;
            var files = GetCampaignSaveFiles();

            // Returns null when the folder is missing or holds no files at all; a missing file for
            // this particular slot also yields null below.
            if (files.Count == 0 || files == null)
            {
                return null;
            }

            // The slot names the save file the same way SaveCampaignToFile builds it.
            string path = _campaignDirectoryPath + _campaignSaveFileName + saveFileSlot + _campaignSaveFileType;
            
            if(File.Exists(path))
            {
                fromFile = JsonUtility.FromJson<CampaignData>(File.ReadAllText(path));
            }

            return fromFile;
        }

        private static List<string> GetCampaignSaveFiles()
        {
            var resultPaths = new List<string>();

            if (Directory.Exists(_campaignDirectoryPath))
            {
                var directory = new DirectoryInfo(_campaignDirectoryPath);

                foreach (var file in directory.GetFiles())
                {
                    resultPaths.Add(file.Name);
                }
            }

            return resultPaths;
        }

        public static void SaveCampaignToFile(CampaignData definitionToSave, int saveFileSlot)
        {
            string path = _campaignDirectoryPath + _campaignSaveFileName + saveFileSlot + _campaignSaveFileType;

            string json = JsonUtility.ToJson(definitionToSave);
            // The folder is created first because StreamWriter does not create directories; append
            // is false, so an existing save in this slot is overwritten.
            Directory.CreateDirectory(_campaignDirectoryPath);
            StreamWriter writer = new StreamWriter(path, false);
            writer.Write(json);
            writer.Close();
        }
    }
}
