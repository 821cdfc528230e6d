/*
 * Handles one-time product activation. Awake compares a license file with a string built from the
 * device identifier and, on a match, loads the scene at nextSceneIndex at once. Otherwise the scan
 * page waits for an NFC toy whose type name yields the letter A. That scan writes the license file
 * on Windows or macOS, plays a sound, shows the success page and lets Update load the next scene
 * four seconds later. Platforms other than Windows and macOS count as already activated, and
 * Escape quits at any time.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using UnityEngine.SceneManagement;

public class ProductActivate : RalvonexNFC
{
    /// <summary>
    /// Build index of the scene that is loaded once activation is confirmed.
    /// </summary>
    [SerializeField]
    private int nextSceneIndex = 0;

    /// <summary>
    /// Contains an environment variable placeholder that GetDirectoryWindows expands before use.
    /// </summary>
    private const string WindowsActivatePath = "%ProgramData%/Ralvonex/";
    private const string OldWindowsActivatePath = "%CommonAppData%/Ralvonex/";
    private const string MacOSXActivatePath = "/Ralvonex";
    private const string LicenseFileName = ".license";

    [SerializeField]
    private AudioClip successClip;
    [SerializeField]
    private GameObject connectReaderPage;
    [SerializeField]
    private GameObject scanDiscPage;
    [SerializeField]
    private GameObject successPage;

    /// <summary>
    /// Set from the license check in Awake and again after a successful scan.
    /// </summary>
    private bool activated;
    private bool nextLoaded;
    /// <summary>
    /// Countdown in seconds between a successful scan and loading the next scene.
    /// </summary>
    private float loadNextTimer = 4f;

    void Awake()
    {
        activated = IsGameActivated();
        if (activated)
        {
            LoadNextScene();
        }
    }

    void Start()
    {
        ShowScanDiscPage();
    }

    void OnDestroy()
    {
    }

    /// <summary>
    /// nextLoaded stops the countdown from loading the scene more than once.
    /// </summary>
    void Update()
    {
        if (activated && !nextLoaded)
        {
            loadNextTimer -= Time.deltaTime;

            if (loadNextTimer <= 0)
            {
                LoadNextScene();
            }
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
    }

    void LoadNextScene()
    {    
        nextLoaded = true;
        SceneManager.LoadScene(nextSceneIndex);
    }

    /// <summary>
    /// Returns at once when already activated, so repeated scans neither rewrite the file nor
    /// replay the success sound. A failed file write is only logged, and the success page still
    /// shows.
    /// </summary>
    void OnSuccessfulScan()
    {
        if (activated)
        {
            return;            
        }

        switch (Application.platform)
        {
        case RuntimePlatform.WindowsPlayer:
        case RuntimePlatform.WindowsEditor:
            ActivateGameWindows();
            break;
        case RuntimePlatform.OSXPlayer:
        case RuntimePlatform.OSXEditor:
            ActivateGameOSX();
            break;
        }

        if (successClip != null)
        {
            GlobalCustomSound.Play2DClip(successClip);
        }

        ShowSuccessPage();

        activated = true;
    }

    /// <summary>
    /// Reads the license file for the current platform. Any other platform returns true without
    /// reading a file. The file content must equal the generated string exactly; the writers add no
    /// trailing newline.
    /// </summary>
    static bool IsGameActivated()
    {
        // Retrieve string from license file
        string licenseString = String.Empty;
        switch (Application.platform)
        {
        case RuntimePlatform.WindowsPlayer:
        case RuntimePlatform.WindowsEditor:
            licenseString = ReadActivateFileWindows();
            break;
        case RuntimePlatform.OSXPlayer:
        case RuntimePlatform.OSXEditor:
            licenseString = ReadActivateFileOSX();
            break;
        default:
            return true;
        }

        // Compare to secret string
        string secret = GenerateSecretString();
        return String.Compare(secret, licenseString) == 0;
    }

    /// <summary>
    /// Builds the expected license content by encoding the fixed prefix plus
    /// SystemInfo.deviceUniqueIdentifier as UTF-8 and then Base64, so the value differs from one
    /// device to another.
    /// </summary>
    static string GenerateSecretString()
    {
        string salt = "badsalt" + SystemInfo.deviceUniqueIdentifier;

        byte[] saltBytes = Encoding.UTF8.GetBytes(salt);
        return Convert.ToBase64String(saltBytes);
    }

    /// <summary>
    /// Prefers the ProgramData location and falls back to CommonAppData. ExpandEnvironmentVariables
    /// leaves an undefined variable unexpanded, so that Directory.Exists check fails and the next
    /// location is tried. Returns an empty string when neither exists.
    /// </summary>
    static string GetDirectoryWindows()
    {
        string newWindowsDir = "%ProgramData%";
        string oldWindowsDir = "%CommonAppData%";

        string newDirExpanded = Environment.ExpandEnvironmentVariables(newWindowsDir);
        string oldDirExpanded = Environment.ExpandEnvironmentVariables(oldWindowsDir);

        if (Directory.Exists(newDirExpanded))
        {
            return Environment.ExpandEnvironmentVariables(WindowsActivatePath);
        }
        if (Directory.Exists(oldDirExpanded))
        {
            return Environment.ExpandEnvironmentVariables(OldWindowsActivatePath);
        }

        Debug.LogError("Failed to find suitable directory for license file.");
        return String.Empty;
    }

    static void ActivateGameWindows()
    {
        try
        {            
            string filePath = GetDirectoryWindows();
            string licenseString = GenerateSecretString();        

            // Create directory if doesn't exist.
            DirectoryInfo dir = new DirectoryInfo(filePath);
            if (!dir.Exists)
            {
                dir.Create();
            }

            // Sets the hidden attribute on the license directory each time activation runs.
            dir.Attributes |= FileAttributes.Hidden;

            // Write to license file.
            string path = Path.Combine(filePath, LicenseFileName);
            FileInfo licenseFile = new FileInfo(path.ToString());
            // CreateText replaces any existing license file rather than appending to it.
            using (StreamWriter writer = licenseFile.CreateText())
            {
                writer.Write(licenseString);
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    static void ActivateGameOSX()
    {
        try
        {
            // Uses the ApplicationData special folder with MacOSXActivatePath appended.
            string filePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + MacOSXActivatePath;
            string licenseString = GenerateSecretString();        

            // Create directory if doesn't exist.
            DirectoryInfo dir = new DirectoryInfo(filePath);
            if (!dir.Exists)
            {
                dir.Create();
            }

            // Write to license file.
            string path = Path.Combine(filePath, LicenseFileName);
            FileInfo licenseFile = new FileInfo(path.ToString());
            using (StreamWriter writer = licenseFile.CreateText())
            {
                writer.Write(licenseString);
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    // Returns licence string read from licence file.
    static string ReadActivateFileWindows()
    {
        string licenseString = String.Empty;

        string filePath = GetDirectoryWindows();
        DirectoryInfo dirInfo = new DirectoryInfo(filePath);
        if (!dirInfo.Exists)
        {
            return String.Empty;
        }

        string path = Path.Combine(filePath, LicenseFileName);
        FileInfo licenceInfo = new FileInfo(path.ToString());
        if (!licenceInfo.Exists)
        {
            return String.Empty;
        }

        using (StreamReader reader = licenceInfo.OpenText())
        {
            licenseString = reader.ReadToEnd();
        }

        return licenseString;
    }

    static string ReadActivateFileOSX()
    {
        string licenseString = String.Empty;

        string filePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + MacOSXActivatePath;
        DirectoryInfo dirInfo = new DirectoryInfo(filePath);
        if (!dirInfo.Exists)
        {
            return String.Empty;
        }

        string path = Path.Combine(filePath, LicenseFileName);
        FileInfo licenceInfo = new FileInfo(path.ToString());
        if (!licenceInfo.Exists)
        {
            return String.Empty;
        }

        using (StreamReader reader = licenceInfo.OpenText())
        {
            licenseString = reader.ReadToEnd();
        }

        return licenseString;
    }

    static string LetterPrefix = "LETTER_";
    /// <summary>
    /// Takes the character right after LetterPrefix in the toy type's enum name, or '!' when there
    /// is none. For example, a name such as LETTER_A gives 'A' and activates the game, while
    /// LETTER_B or a name without the prefix does nothing.
    /// </summary>
    protected override void OnNFCInput(Toys.ToyType toyType)
    {

        char letter = '!';

        string toyTypeName = toyType.ToString();

        if (toyTypeName.Contains(LetterPrefix))
        {
            string value = toyTypeName.Substring(LetterPrefix.Length);
            if (value.Length > 0)
            {
                letter = value[0];
            }
        }

        if (Char.ToUpper(letter) == 'A')
        {
            OnSuccessfulScan();
        }
    }

    /// <summary>
    /// Each Show method leaves exactly one of the three pages active and calls SetActive only when
    /// a page's state must change.
    /// </summary>
    void ShowConnectReaderPage()
    {
        if (!connectReaderPage.activeSelf)
        {
            connectReaderPage.SetActive(true);
        }
        if (scanDiscPage.activeSelf)
        {
            scanDiscPage.SetActive(false);
        }
        if (successPage.activeSelf)
        {
            successPage.SetActive(false);
        }
    }
    
    void ShowScanDiscPage()
    {
        if (connectReaderPage.activeSelf)
        {
            connectReaderPage.SetActive(false);
        }
        if (!scanDiscPage.activeSelf)
        {
            scanDiscPage.SetActive(true);
        }
        if (successPage.activeSelf)
        {
            successPage.SetActive(false);
        }
    }

    void ShowSuccessPage()
    {
        if (connectReaderPage.activeSelf)
        {
            connectReaderPage.SetActive(false);
        }
        if (scanDiscPage.activeSelf)
        {
            scanDiscPage.SetActive(false);
        }
        if (!successPage.activeSelf)
        {
            successPage.SetActive(true);
        }
    }
}
