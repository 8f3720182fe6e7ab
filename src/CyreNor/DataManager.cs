/*
 * Saves, loads and deletes squadron data as JSON text files in Application.persistentDataPath,
 * named Squadron plus a number plus .squad. Saving numbers the files by list position, and loading
 * probes numbers from 0 up to SquadronManager's maximum.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

namespace CyreNor
{
    public static class DataManager
    {
        public static void SaveSquadronsToDisk(List<SquadronData> squadrons)
        {
            // Each squadron is written to the file for its list index, replacing any existing file
            // with that name.
            for (int i = 0; i < squadrons.Count; i++)
            {
                string squadAsJson = JsonUtility.ToJson(squadrons[i]);
                StreamWriter writer = new StreamWriter( Application.persistentDataPath + "/Squadron" + i + ".squad");
                writer.Write(squadAsJson);
                writer.Close();
            }
        }

        public static void SaveMatchResultToFile(DogfightResultFileData dogfightResult)
        {

        }

        public static List<SquadronData> LoadSquadronsFromDisk()
        {
            List<SquadronData> squadrons = new List<SquadronData>();

            // Missing numbers are skipped, so the list is compacted: files 0 and 2 give two
            // entries, the second read from file 2.
            for (int i = 0; i < PersistentSingleton<SquadronManager>.Instance.MaxNumberOfSquadrons; i++)
            {
                if (File.Exists(Application.persistentDataPath + "/Squadron" + i + ".squad"))
                {
                    StreamReader reader = new StreamReader(Application.persistentDataPath + "/Squadron" + i + ".squad");
                    // Only the first line is read; JsonUtility.ToJson without pretty printing
                    // writes a single line.
                    string squadAsJson = reader.ReadLine();
                    SquadronData squadron = null;

                    try
                    {
                        squadron = JsonUtility.FromJson<SquadronData>(squadAsJson);
                    }
                    catch (Exception e)
                    {
                        throw e;
                    }
                    finally
                    {
                        reader.Close();
                    }

                    squadrons.Add(squadron);
                }
            }

            Debug.Log("Loaded " + squadrons.Count + " squadrons");
            return squadrons;
        }

        /// <summary>
        /// These IDs are file numbers, the positions SaveSquadronsToDisk used; absent files are
        /// skipped.
        /// </summary>
        public static void DeleteSquadronFromDisk(List<int> squadronIDs)
        {
            for(int i = 0; i < squadronIDs.Count; i++)
            {
                string path = Application.persistentDataPath + "/Squadron" + squadronIDs[i] + ".squad";
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
        }

        public static void DeleteAllSquadronFiles()
        {
            string path = Application.persistentDataPath + "/";

            string[] tempPath = System.IO.Directory.GetFiles(path, "*.squad");

            foreach (string s in tempPath)
            {
                if (File.Exists(s))
                {
                    File.Delete(s);
                }
            }
        }
    }
}
