/*
 * Takes a folder path from an input field and hands it to one of two workshop upload popups,
 * either to publish a new item or to update an existing one. Before the upload it scans the
 * folder's file names and records in the static IsMap flag whether any of them marks a map mod. If
 * the folder is missing, the error panel is shown instead.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UploadMod : MonoBehaviour
{
    public InputField inpt;
    SteamWorkshopUploadNewItemExamplePopup pu;
    public SteamWorkshopUpdateItemFromFolderExamplePopup pu2;
    public Transform Menu, Error;
    public Text ErrorMessage;

    public static bool IsMap;

    void Start()
    {
        pu = GetComponent<SteamWorkshopUploadNewItemExamplePopup>();
    }

    void Update()
    {
        
    }

    /// <summary>
    /// Returns bare file names without their folder, or an empty array when the folder does not
    /// exist.
    /// </summary>
    static string[] GetFileNames(string folderPath)
    {
        if (Directory.Exists(folderPath))
        {
            return Directory.GetFiles(folderPath).Select(Path.GetFileName).ToArray();
        }
        else
        {
            System.Console.WriteLine("The specified folder does not exist.");
            return new string[0];
        }
    }

    public void UpdateString(bool update)
    {
        // Resetting the text on each call keeps earlier error messages from piling up.
        ErrorMessage.text = "Error! ";
        string url = inpt.text;
        Debug.Log("url " + url);
        if (Directory.Exists(url))
        {
            string[] files = GetFileNames(url);
            IsMap = false;
            foreach (string file in files)
            {
                Debug.Log(file);
                // A file counts as a map mod only if its name starts with MAPMO.
                if (file.Length > 4 && file[0] == 'M' && file[1] == 'A' && file[2] == 'P' && file[3] == 'M' && file[4] == 'O')
                {
                    IsMap = true;
                    Debug.Log("IS A MAP MOD!!!");
                }
            }


            pu.dummyItemContentFolder = url;
            pu2.uploadRootFolderPath = url;
            if (update)
            {
                pu2.UpdateExisting();
            }
            else
            {
                pu.UploadNew();
            }
            
            Menu.gameObject.SetActive(false);
            return;
        }
        Error.gameObject.SetActive(true);
        ErrorMessage.text += "Folder location does not exist! ";
        return;
    }
}
