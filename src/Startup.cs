/*
 * Keeps four values in a settings.ini in the given directory: a firmware path, a voice path, a COM
 * port and a static-use flag, one key=value line each in that order. The one-argument constructor
 * loads them and creates a default file when none exists. The other constructors rewrite the file
 * with new values. Each rewrite reads the whole file, keeps only the lines holding one of the four
 * keys in their existing order, replaces the changed key's line and writes everything back, so any
 * other lines are dropped.
 */
using System;
using System.IO;
using System.Text;

namespace LI_Communicator
{
    class Startup
    {
        /// <summary>
        /// These stay empty unless ReadPaths succeeds or a constructor sets them.
        /// </summary>
        public string firmwarePath = "";
        public string voicePath = "";
        public string comPort = "";
        public string useStaticChecked = "";
        private string curDirectory = "";

        public Startup(string curDirectory) 
        {
            this.curDirectory = curDirectory;
            ReadPaths();
        }
        public Startup(string port, string curDirectory)
        {
            this.curDirectory = curDirectory;
            comPort = port;
            StringBuilder sb = new StringBuilder();

            // Nothing here catches errors, so a missing settings.ini makes this constructor throw.
            // The fields other than comPort stay empty in this instance.
            string[] lines=System.IO.File.ReadAllLines(this.curDirectory + "\\settings.ini");
            foreach (string s in lines)
            {
                if (s.Contains("firmwarePath="))
                {
                    sb.Append(s + "\r\n");
                }
                if (s.Contains("voicePath="))
                {
                    sb.Append(s + "\r\n");
                }
                if (s.Contains("comPort="))
                {
                    sb.Append("comPort=" + comPort + "\r\n");
                }
                 if (s.Contains("useStatic="))
                {
                    sb.Append(s + "\r\n");
                }
             }

            System.IO.File.WriteAllText(this.curDirectory + "\\settings.ini", sb.ToString());
        }
        /// <summary>
        /// Null means leave that line unchanged. Each non-null argument triggers its own full read
        /// and rewrite of the file, so passing all three rewrites it three times.
        /// </summary>
        public Startup(string firmware, string voice, string useStatic, string curDirectory) 
        {
            this.curDirectory = curDirectory;
            if (firmware != null)
            {
                firmwarePath = firmware;
                UpdateINI("firmware");
            }
            if (voice != null)
            {
                voicePath = voice;
                UpdateINI("voice");
            }
            if (useStatic != null)
            {
                useStaticChecked = useStatic;
                UpdateINI("static");
            }
        }

        private void ReadPaths()
        {
            //reads the file with the stored values
            //1 line per value: firmware|voice|port|static
            TextReader tr = null;
            try
            {
                // Lines are taken by position, not by key, so the file must keep the order
                // firmware, voice, port, static.
                tr = new StreamReader((curDirectory + "\\settings.ini"));
                
                String line1 = tr.ReadLine(); //line 1
                String line2 = tr.ReadLine(); //line 2
                String line3 = tr.ReadLine(); //line 3
                // If the file has fewer than four lines, ReadLine returns null and the Substring
                // call on it throws into the general catch. That field and the ones after it stay
                // empty.
                String line4 = tr.ReadLine();

                // Takes everything after the first '='. For "comPort=COM3", IndexOf gives 7, so
                // Substring(8, 12 - 8) yields "COM3". A line without '=' gives IndexOf -1 and
                // therefore the whole line.
                firmwarePath = line1.Substring( line1.IndexOf("=") + 1, (line1.Length - ( line1.IndexOf("=") + 1) ));
                voicePath = line2.Substring( line2.IndexOf("=") + 1, (line2.Length - (line2.IndexOf("=") + 1)));
                comPort = line3.Substring(line3.IndexOf("=") + 1, (line3.Length - (line3.IndexOf("=") + 1)));
                useStaticChecked = line4.Substring(line4.IndexOf("=") + 1, (line4.Length - (line4.IndexOf("=") + 1)));
            }
            catch (FileNotFoundException)
            {
                // The new file holds defaults, but this instance's fields stay empty, including
                // useStaticChecked even though the file now says N.
                CreateINI();
            }
            catch (Exception)
            {
                //ignore annoying error
            }
            finally
            {
                //also closed when a line is missing, else the file stays open and can't be rewritten
                if (tr != null) { tr.Close(); }
            }
        }

        private void CreateINI()
        {
            try
            {
                //creates the ini and saves the paths, used if none exist, e.g. first start
                TextWriter tw = new StreamWriter((curDirectory + "\\settings.ini"));
                tw.WriteLine("firmwarePath=");
                tw.WriteLine("voicePath=");
                tw.WriteLine("comPort=");
                // The static flag is the only key that gets a value in a fresh file; the other
                // three start empty.
                tw.WriteLine("useStatic=N");
                tw.Close();
            }
            catch (Exception)
            {
                //ignore annoying error
            }
        }

        private void UpdateINI(string option)
        {
            try
            {
                //replaces the line and rewrites the whole file
                StringBuilder sb = new StringBuilder();

                // Throws when the file is missing; the rethrow below passes that error, and any
                // write error, on to the caller.
                string[] lines = System.IO.File.ReadAllLines(curDirectory + "\\settings.ini");

                if (option == "firmware")
                {
                    // A key that is absent from the file is not added back, so a new value for it
                    // is not written. A line containing several keys is appended once per key it
                    // holds.
                    foreach (string s in lines)
                    {
                        if (s.Contains("firmwarePath="))
                        {
                            sb.Append("firmwarePath=" + firmwarePath + "\r\n");
                        }
                        if (s.Contains("voicePath="))
                        {
                            sb.Append(s + "\r\n");
                        }
                        if (s.Contains("comPort="))
                        {
                            sb.Append(s + "\r\n");
                        }
                        if (s.Contains("useStatic="))
                        {
                            sb.Append(s + "\r\n");
                        }
                    }
                    System.IO.File.WriteAllText(curDirectory + "\\settings.ini", sb.ToString());
                }
                else if (option == "voice")
                {
                    foreach (string s in lines)
                    {
                        if (s.Contains("firmwarePath="))
                        {
                            sb.Append(s + "\r\n");
                        }
                        if (s.Contains("voicePath="))
                        {
                            sb.Append("voicePath=" + voicePath + "\r\n");
                        }
                        if (s.Contains("comPort="))
                        {
                            sb.Append(s + "\r\n");
                        }
                        if (s.Contains("useStatic="))
                        {
                            sb.Append(s + "\r\n");
                        }
                    }
                    System.IO.File.WriteAllText(curDirectory + "\\settings.ini", sb.ToString());
                }
                else if (option == "static")
                {
                    foreach (string s in lines)
                    {
                        if (s.Contains("firmwarePath="))
                        {
                            sb.Append(s + "\r\n");
                        }
                        if (s.Contains("voicePath="))
                        {
                            sb.Append(s + "\r\n");
                        }
                        if (s.Contains("comPort="))
                        {
                            sb.Append(s + "\r\n");
                        }
                        if (s.Contains("useStatic="))
                        {
                            sb.Append("useStatic=" + useStaticChecked + "\r\n");
                        }
                    }
                    System.IO.File.WriteAllText(curDirectory + "\\settings.ini", sb.ToString());
                }
            }
            catch (Exception)
            {
                //the setting is not stored: the caller shows why
                throw;
            }
        }
    }
}
