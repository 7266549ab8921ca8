using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// This can be udplcated to new projects to quickly
// set up online announcement and bug tracking system
public class NetworkManager : MonoBehaviour
    {
   
    [Tooltip("Bug Tracking Server Path")]
    public string BugRptPath = "http://www.studio.example/Beta/BugReport/post.php";

    [Tooltip("Version Update Path (Local Json preferred)")]
    public string UpdatePath = "https://studio.example/Beta/MuffinFight/Updates/action-";

    [Tooltip("Delay after sending message to client of a critical issue/update prior to the program terminating.")]
    public float ExitDelay = 5;
    [Tooltip("Application identifier")]
    public string AppName = "MFIGHT-1";

    // Universal Access Report Key for Critical Error Reports

    /* 
     * -------------------------------------------
     * NOTE: this should be changed for your other clients
     * both on the client and in the PHP submit file
     * -------------------------------------------
     */

    private string _reportKey = "REPORT_KEY_PLACEHOLDER";

        static public NetworkManager Instance;
    // Update is called once per frame
    void Update()
        {

        }

    void Start()
    {
        // A second manager destroys itself so Instance keeps pointing at the first one started.
        if (Instance != null && Instance != this)
        {
            // this only lets one copy of this manager exist
            // across multiple loads of the game
            Destroy(gameObject);
            return;
        }

        NetworkManager.Instance = this;

        StartCoroutine(CheckForUpdates());
        
    }
        /// <summary>
        /// Submits a bug report to developers via an http post file.
        /// </summary>
        /// <param name="message">Message is sent as an HTML page so HTML can be used</param>
        public void ReportBug(string message)
        {
            StartCoroutine(ReportBugRequest(message));
        }

        /// <summary>
        /// Posts the bug report together with device information and a hash
        /// built from the application name, the report date and the report key.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        IEnumerator ReportBugRequest(string message)
        {
            Debug.Log("Submitting bug report.");

            //needed to avoid a time dependant issue where a user hits restart before report completed
            //or before app terminated because of a critical issue.
            string reportDate = System.DateTime.UtcNow.ToShortDateString()+"-"+ System.DateTime.UtcNow.ToShortTimeString();

            //no spaces as those are a problem in URL postings and php
            reportDate = reportDate.Replace(" ","_");


            //create a 'semi-unique' application instance identifier
            string hashPass = AppName + reportDate + _reportKey;
            // The server must build the same string, AppName then date then key, and compare the
            // lowercase hex digest. Changing the order breaks the match.
            string hash = Md5Sum(hashPass).ToLower();

            // add device info to the msg
            string osInfo = SystemInfo.operatingSystem+ "</br>";
            osInfo += (SystemInfo.deviceModel+" "+ SystemInfo.deviceName+
                " "+ SystemInfo.deviceType+" "+ SystemInfo.deviceUniqueIdentifier+"</br>");
            // Device info goes before the caller's text, separated by HTML line breaks, since the
            // message is sent as an HTML page.
            message = osInfo + message;


            // create a form to transmit this over -- note no spaces in date, bc needed for PHP $_POST
            WWWForm form = new WWWForm();
            form.AddField("appname", AppName); //only so one application doesn't overwrite another
            form.AddField("date", reportDate);
            form.AddField("msg", message);
            form.AddField("hash", hash);

            using (UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Post(BugRptPath, form))
            {

                yield return www.SendWebRequest();
                // A failed post is only logged and never retried.
                Debug.Log("Response: " + www.downloadHandler.text +"-"+www.error);
            }

        }

    // hex string of the MD5 digest of the input
    string Md5Sum(string input)

    {
        Debug.Log("MD5 Checking");
        // hash the ASCII bytes of the input
        byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
        // Non-ASCII characters in AppName or the date become '?' before hashing, so the server
        // must encode the same way.
        string hexResult="";

        System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
        byte[] hash = md5.ComputeHash(inputBytes);
       
        // convert byte array to hex string
        for(int i=0;i<hash.Length;i++){
            // "X2" writes two uppercase hex digits per byte, so the 16-byte digest becomes 32
            // characters. ReportBugRequest lowercases them.
            hexResult=hexResult+hash[i].ToString("X2");

        }

        Debug.Log("MD5 Results : " + hexResult + ":" + hash.ToString() );

        return hexResult;

     }

    /// <summary>
    /// Check for updates from server. The response is split on ':' as
    /// action:URL:command
    /// open - opens the URL, warn - opens the URL and terminates after ExitDelay,
    /// close - terminates after ExitDelay
    /// </summary>
    /// <returns></returns>
    IEnumerator CheckForUpdates()
    {
        Debug.Log("Checking for updates");

        //pass the version of the app installed forcing what it gets back to be only updates designed
        //to target a specific app...so it shows prior app updates but not the next version
        string updatePath = UpdatePath + Muffin.Data.DataLoader.Instance.SessionData.Version.Replace(".", "-");

        using (UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Get(updatePath))
        {
            yield return www.SendWebRequest();

            //make sure there is no error..page doesn't exist or other issue is only logged, bc it
            //will be a common occurence
            if (www.isNetworkError ||
                www.isHttpError )
            {
                Debug.Log("Response error " + www.error + " checking for updates (this is normal when no updates are found)");
                
            }
            else
            {//its good so do something

                Debug.Log("Update response recieved.");

                string tmpString = www.downloadHandler.text;

                string[] jsonSplit = tmpString.Split(':');

                //check for scripting failures
                if (jsonSplit.Length > 2 && jsonSplit[0].ToLower() == "action")
                {
                    if (jsonSplit[2].ToLower().Trim() == "open")
                    {
                        Debug.Log("A recommended update is available!");
                        Application.OpenURL(("http://"+jsonSplit[1]));

                    }
                    if (jsonSplit[2].ToLower().Trim() == "warn")
                    {
                        Debug.Log("An update is available, but a critical issue has been detected in the current version, and it will be terminated as a preventative measure");
                        Application.OpenURL(("http://" + jsonSplit[1]));
                        // The wait gives the opened page and the log time before Application.Quit,
                        // which does nothing in the editor.
                        yield return new WaitForSeconds(ExitDelay);
                        Application.Quit();

                    }
                    if (jsonSplit[2].ToLower().Trim() == "close")
                    {
                        Debug.Log("A serious issue has been detected while verifying the build/update.  Application is force terminated and an update is currently unavailable.  Please contact support for more information.");
                        yield return new WaitForSeconds(ExitDelay);
                        Application.Quit();
                    }

                }

            } //no error processing of page response

        }// www

    }


}
