/*
 * Acts as both installer and Chrome native messaging host. With no arguments it writes a host
 * manifest next to the executable and registers that manifest's path under the current user's
 * Chrome NativeMessagingHosts key. When Chrome starts it with an origin containing the extension
 * ID, it reads one JSON message from the Port and passes the message's "url" to Launcher.Launch.
 * Any other argument shape does nothing.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Chrome4Net.NativeMessaging;
using Newtonsoft.Json.Linq;
using Microsoft.Win32;
using System.Reflection;

namespace SBChromeStart
{
    public class Startup
    {
        /// <summary>
        /// Matched as a substring of the origin argument Chrome passes, and written into the
        /// manifest's allowed_origins list.
        /// </summary>
        const string DISPATCH_APP_ID = "YOUR_CHROME_EXTENSION_ID";
        const string INSTALL_APP_ID = "com.lormenix.sbchromestart";
        /// <summary>
        /// GetValue and SetValue need this hive-qualified form; the key's default value holds the
        /// manifest path.
        /// </summary>
        const string REGISTRY_KEY = @"HKEY_CURRENT_USER\Software\Google\Chrome\NativeMessagingHosts\" + INSTALL_APP_ID;
        [STAThread]
        public static void Main(string[] args)
        {

            // Test if input argument was supplied:
            if (args.Length == 0)
            {
                Install();
            }
            else if (args.Length >= 2 && args[0].Contains(DISPATCH_APP_ID))
            {
                try
                {
                    // Only one message is read, so each launch handles a single request.
                    var port = new Port();
                    string message = port.Read();
                    var jsonRequest = JObject.Parse(message);
                    // A missing field, or a value that is not an absolute URI, throws and lands in
                    // the catch below.
                    var sourceURL = new Uri(jsonRequest["source"].ToString());
                    var currentURI = new Uri(jsonRequest["url"].ToString());
                   

                    Launcher.Launch(new string[] { currentURI.AbsoluteUri });
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                    // The message box is the only error report a user sees.
                    MessageBox.Show("Failed to receive message from the browser!");
                }
            }
        }

        private static void Install()
        {
            // Check the manifest file.
            string manifestFile = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + @"\" + Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location) + ".manifest.json";
            try
            {
                // An existing manifest is kept as is, even if its path or origin is out of date.
                // For C:\Tools\SBChromeStart.exe the file is C:\Tools\SBChromeStart.manifest.json.
                if (!File.Exists(manifestFile))
                {
                    Console.WriteLine("Creating this host manifest:");
                    StreamWriter streamWriter = File.CreateText(manifestFile);
                    streamWriter.Write(new JObject(
                        new JProperty("name", INSTALL_APP_ID),
                        new JProperty("description", "LormeNix Sapphire Build ClickOnce Extension"),
                        new JProperty("type", "stdio"),
                        new JProperty("path", Assembly.GetEntryAssembly().Location),
                        new JProperty("allowed_origins",
                            new JArray(new JValue(String.Format("chrome-extension://{0}/", DISPATCH_APP_ID))))
                        ).ToString());
                    streamWriter.Close();
                    Console.WriteLine("Manifest created successfully");
                    Console.WriteLine();
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Error error creating the host manifest: {0}", ex.Message);
                Console.Error.WriteLine(ex.ToString());
            }

            // Configure registry value.
            try
            {
                // Skipped when a default value already exists, so a moved executable keeps its old
                // registration.
                if (Registry.GetValue(REGISTRY_KEY, null, null) == null)
                {
                    Console.WriteLine("Registering this host:");
                    Console.WriteLine("[{0}]", REGISTRY_KEY);
                    // Printed in .reg file syntax, which needs doubled backslashes.
                    Console.WriteLine(@"@=""{0}""", manifestFile.Replace(@"\", @"\\"));
                    // The empty name sets the key's default value.
                    Registry.SetValue(REGISTRY_KEY, "", manifestFile);
                    Console.WriteLine("Host registered successfully");
                    Console.WriteLine();
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Error registering the host: {0}", ex.Message);
            }
        }
    }
}
