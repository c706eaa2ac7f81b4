/*
 * Works out how many licence days remain and whether the machine counts as registered. It asks a
 * remote server for an XML reply, and when that fails it falls back to trial or full rows in a
 * local SQLite table chosen by a setting. It writes an encrypted install date and activation
 * values under HKLM and later reads them back. Most network paths first poll the domain with HEAD
 * requests until it answers, then pull one tag's text out of the reply by plain string search.
 * checkRegistration returns its verdict and also sets the public fields type, Registered and
 * regdate, so callers read those fields after calling it.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Data.SQLite;
using Microsoft.Win32;
using System.Collections;
using Dorlavik.Properties;
using Dorlavik.Classes.Connection;
using Dorlavik.classes.Connection;
using Dorlavik.Connection;
using Dorlavik.Logs;


namespace Dorlavik.Antivirus
{

    public class ApplicationActivation
    {
        /// <summary>
        /// Helper that performs the actual fetch in GetRemainingDays, GetRemainingDaysNew and
        /// Getversion; the GetWebRequest method further down is a separate routine on this class.
        /// </summary>
        ApplicationRequirement.InternetConnectionAndWebRequest Internet_WebRequest = new ApplicationRequirement.InternetConnectionAndWebRequest();
        private Dorlavik.Classes.Connection.DataConnection _DataConnection = new Dorlavik.Classes.Connection.DataConnection();
        private RegistryKey rkey;
        /// <summary>
        /// Days remaining, set only when checkRegistration succeeds; a failed check leaves the
        /// previous value in place.
        /// </summary>
        public Int32 Registered = 0;
        /// <summary>
        /// Static, so the reachability wait in GetRemainingDays runs once per process and is shared
        /// by every instance.
        /// </summary>
        static Boolean isOn = false;
        /// <summary>
        /// Set by checkRegistration: 1 for a valid activation key, 3 for a running trial, 0 in
        /// every failing case.
        /// </summary>
        public Int32 type = 0;
        /// <summary>
        /// Decrypted start date of the licence that checkRegistration accepted.
        /// </summary>
        public String regdate = "";
        /// <summary>
        /// Waits for the domain on the first call only, then fetches URL and reads the number
        /// inside &lt;days_left&gt;. Any exception falls back to the local table chosen by
        /// ActVersionPoint: 1 selects the trial table and 2 the full table. Any other value leaves
        /// the result at 0.
        /// </summary>
        public Int32 GetRemainingDays(String URL)
        {
            Int32 iDaysLeft = 0;
            try
            {

                if (isOn == false)
                {
                    // Loops with no delay or limit until a HEAD request to the domain returns 200,
                    // so the caller does not get control back while the domain is unreachable.
                    while (true)
                    {
                        if (RemoteFileExists(ExternalUrls.Domain))
                            break;

                    }
                    isOn = true;
                }


                String strResponse = Internet_WebRequest.GetWebRequest(URL);
                // ReturnResponseDays logs its own parse errors and returns an empty list, so [0]
                // then throws and control moves to the fallback below. For example, the reply
                // "<r><days_left>12</days_left></r>" yields 12.
                iDaysLeft = Convert.ToInt32(ReturnResponseDays(strResponse)[0].ToString());
            }
            catch (Exception ex)
            {
                if (Settings.Default.ActVersionPoint == 1) iDaysLeft = ReturnTrialVersionReaminingDays();
                if (Settings.Default.ActVersionPoint == 2) iDaysLeft = ReturnFullVersionReaminingDays();
            }
            return iDaysLeft;
        }

        /// <summary>
        /// Same lookup and fallback as GetRemainingDays, but without the reachability wait, so it
        /// returns after a single request attempt.
        /// </summary>
        public Int32 GetRemainingDaysNew(String URL)
        {
            Int32 iDaysLeft = 0;
            try
            {


                String strResponse = Internet_WebRequest.GetWebRequest(URL);
                iDaysLeft = Convert.ToInt32(ReturnResponseDays(strResponse)[0].ToString());
            }
            catch (Exception ex)
            {
                if (Settings.Default.ActVersionPoint == 1) iDaysLeft = ReturnTrialVersionReaminingDays();
                if (Settings.Default.ActVersionPoint == 2) iDaysLeft = ReturnFullVersionReaminingDays();
            }
            return iDaysLeft;
        }

        /// <summary>
        /// Reads the trial rows; with several rows the last one read decides the result, and with
        /// no rows it returns 7. Column 0 is the expiry. TimeSpan.Days truncates toward zero before
        /// 1 is added: an expiry 2.5 days ahead gives 2+1=3, one 0.5 days past gives 0+1=1, and one
        /// 1.5 days past gives -1+1=0. Read errors are logged, and the last value computed is kept.
        /// </summary>
        public Int32 ReturnTrialVersionReaminingDays()
        {
            Int32 iTotalRemaniningDays = 7;
            SQLiteDataReader reader = (SQLiteDataReader)_DataConnection.SelectQuery(Queries.TrialSelect);

            try
            {
                while (reader.Read())
                {
                    DateTime dtExpiry = Convert.ToDateTime(reader[0].ToString());

                    DateTime dtActivation = Convert.ToDateTime(reader[1].ToString());
                    // Round-tripping Now through its string form drops the fractions of a second;
                    // the full-licence method uses DateTime.Now directly.
                    DateTime dtCurrent = Convert.ToDateTime(DateTime.Now.ToString());

                    String strMacId = reader[2].ToString();
                    iTotalRemaniningDays = (dtExpiry - dtCurrent).Days + 1;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CreateLogFile("Activation-ReturnTrialVersionReaminingDays" + ex.Message);
            }
            return iTotalRemaniningDays;
        }
        /// <summary>
        /// Same calculation and defaults as the trial method, run over the full-licence query.
        /// </summary>
        public Int32 ReturnFullVersionReaminingDays()
        {
            Int32 iTotalRemaniningDays = 7;
            SQLiteDataReader reader = (SQLiteDataReader)_DataConnection.SelectQuery(Queries.FullSelect);

            try
            {
                while (reader.Read())
                {
                    DateTime dtExpiry = Convert.ToDateTime(reader[0].ToString());

                    DateTime dtActivation = Convert.ToDateTime(reader[1].ToString());
                    DateTime dtCurrent = DateTime.Now;

                    String strMacId = reader[2].ToString();
                    iTotalRemaniningDays = (dtExpiry - dtCurrent).Days + 1;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CreateLogFile("Activation-ReturnFullVersionReaminingDays" + ex.Message);
            }
            return iTotalRemaniningDays;
        }

        /// <summary>
        /// Waits for the domain on every call, then returns the text inside &lt;version&gt;. It
        /// returns "1.0" when anything throws, including an empty parse result being indexed.
        /// </summary>
        public String Getversion(String URL)
        {
            String iDaysLeft = "1.0";
            try
            {

                while (true)
                {
                    if (RemoteFileExists(ExternalUrls.Domain))
                        break;
                }




                String strResponse = Internet_WebRequest.GetWebRequest(URL);
                iDaysLeft = ReturnResponseDays1(strResponse)[0].ToString();
            }
            catch (Exception ex)
            {
            }
            return iDaysLeft;
        }

        /// <summary>
        /// Takes the text between the opening tag and the closing tag, which is built by inserting
        /// '/' after '&lt;'. For "&lt;x&gt;&lt;version&gt;2.3&lt;/version&gt;&lt;/x&gt;", start is
        /// 3 and the content begins at 3+9=12. The closing tag is at 15, so Substring(12, 3) gives
        /// "2.3". A missing closing tag makes the length negative; the exception is logged and an
        /// empty list is returned.
        /// </summary>
        public ArrayList ReturnResponseDays1(String xmlResponse)
        {
            String[] sResponseType = { "<version>" };
            ArrayList alResponseText = new ArrayList();

            try
            {
                foreach (String s in sResponseType)
                {
                    Int32 start = xmlResponse.IndexOf(s);
                    String text = xmlResponse.Substring(start + s.Length, xmlResponse.IndexOf(s.Insert(1, "/")) - (start + s.Length));

                    alResponseText.Add(text);
                }
            }
            catch (Exception Ex)

            {
                ErrorLog.CreateLogFile("Activation-ReturnResponseDays" + Ex.Message);
            }

            return alResponseText;
        }

        /// <summary>
        /// Sends a HEAD request and returns true only for status 200. HttpWebRequest.GetResponse
        /// throws WebException on error statuses, so those, and failed connections, all return
        /// false.
        /// </summary>
        public static bool RemoteFileExists(string url)
        {
            try
            {
                //Creating the HttpWebRequest
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                //Setting the Request method HEAD, you can also use GET too.
                request.Method = "HEAD";
                //Getting the Web Response.
                HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                //Returns TURE if the Status code == OK
                return response.StatusCode == HttpStatusCode.OK;
            }
            catch
            {
                //Any exception will returns false.
                return false;
            }
        }
        /// <summary>
        /// Sends a GET request with the default credentials, follows at most 4 redirects and
        /// decodes the body as UTF-8. Create runs outside the try, so a malformed URL throws to the
        /// caller, while failures while reading the response return "".
        /// </summary>
        public static string GetResponse(string sURL)
        {
            //  creating the URL request
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(sURL);
            // retrieve the response from the server
            request.MaximumAutomaticRedirections = 4;
            // Sends the current Windows user's credentials when the server asks for
            // authentication.
            request.Credentials = CredentialCache.DefaultCredentials;
            try
            {
                HttpWebResponse ResponseWeb = (HttpWebResponse)request.GetResponse();
                Stream ReceiveStream = ResponseWeb.GetResponseStream();
                StreamReader sreader = new StreamReader(ReceiveStream, Encoding.UTF8);
                string sReturn = sreader.ReadToEnd();
                ResponseWeb.Close();
                sreader.Close();
                return sReturn;
            }
            catch (Exception ex)
            {
                return "";
            }
        }


        /// <summary>
        /// Same extraction as ReturnResponseDays1, for the &lt;days_left&gt; tag; its result feeds
        /// the [0] lookups in the remaining-days methods.
        /// </summary>
        public ArrayList ReturnResponseDays(String xmlResponse)
        {
            String[] sResponseType = { "<days_left>" };
            ArrayList alResponseText = new ArrayList();

            try
            {
                foreach (String s in sResponseType)
                {
                    Int32 start = xmlResponse.IndexOf(s);
                    String text = xmlResponse.Substring(start + s.Length, xmlResponse.IndexOf(s.Insert(1, "/")) - (start + s.Length));

                    alResponseText.Add(text);
                }
            }
            catch (Exception Ex)

            {
                ErrorLog.CreateLogFile("Activation-ReturnResponseDays" + Ex.Message);
            }

            return alResponseText;
        }

        /// <summary>
        /// Like GetRemainingDays, it waits for the domain, but it does so on every call. It then
        /// reads the whole response body, and logs any failure and returns "".
        /// </summary>
        public String GetWebRequest(String URL)
        {

            String strResponse = "";
            WebRequest webRequest = WebRequest.Create(URL);

            try
            {

                while (true)
                {
                    if (RemoteFileExists(ExternalUrls.Domain))
                        break;

                }
                using (WebResponse webResponse = webRequest.GetResponse())
                {
                    using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream()))
                    {
                        strResponse = streamReader.ReadToEnd();
                    }

                }
            }
            catch (Exception ex)
            {
                ErrorLog.CreateLogFile("Activation-GetWebRequest" + ex.Message);
            }

            return strResponse;
        }


        /// <summary>
        /// Extracts the two tags in order: index 0 holds the response code and index 1 the response
        /// text. If the first tag fails to parse, the loop stops and the list is empty; if only the
        /// second fails, the list holds one element.
        /// </summary>
        public ArrayList ReturnResponseText(String xmlResponse)
        {
            String[] sResponseType = { "<response_code>", "<response_text>" };
            ArrayList alResponseText = new ArrayList();

            try
            {
                foreach (String s in sResponseType)
                {
                    Int32 start = xmlResponse.IndexOf(s);
                    String text = xmlResponse.Substring(start + s.Length, xmlResponse.IndexOf(s.Insert(1, "/")) - (start + s.Length));

                    alResponseText.Add(text);
                }
            }
            catch (Exception Ex)

            {
                ErrorLog.CreateLogFile("Activation-ReturnResponseText" + Ex.Message);
            }

            return alResponseText;
        }
        /// <summary>
        /// Stores the current time, encrypted, as "Insdate", creating the activation subkey if
        /// needed. The 12-hour "hh … tt" format is parsed back by Convert.ToDateTime in
        /// checkRegistration. Writing to HKLM needs elevated rights, and any failure is swallowed
        /// silently.
        /// </summary>
        public void InstallDate()
        {
            try
            {
                rkey = Registry.LocalMachine.OpenSubKey(@"Software", true);
                rkey = rkey.CreateSubKey(@"Cytavik\Activation");
                String indate = CryptorEngine.Encrypt(DateTime.Now.ToString("dd-MMM-yyyy hh:mm:ss tt"), true);
                rkey.SetValue("Insdate", indate);
                rkey.Close();
            }
            catch
            {

            }
        }
        /// <summary>
        /// Stores the encrypted activation date, key and validity days. The target subkey depends
        /// on whether a different activation subkey can be opened. Only the else branch writes to
        /// the subkey that checkRegistration and checkInstall read.
        /// </summary>
        public void RegietsredOnRegistry(String key, String date, String validity)
        {
            try
            {
                RegistryKey subrkey = Registry.LocalMachine.OpenSubKey(@"Software\Lansatia\Total Security\Activation");
                if (subrkey == null)
                {
                    rkey = Registry.LocalMachine.OpenSubKey(@"Software", true);
                    rkey = rkey.CreateSubKey(@"LansatiaDocumentConverter\Activation");
                    rkey.SetValue("Act Date", CryptorEngine.Encrypt(date.ToString(), true));
                    rkey.SetValue("Act Key", CryptorEngine.Encrypt(key.ToString(), true));
                    rkey.SetValue("Act Valid", CryptorEngine.Encrypt(validity.ToString(), true));
                    rkey.Close();
                }
                else
                {
                    rkey = Registry.LocalMachine.OpenSubKey(@"Software", true);
                    rkey = rkey.CreateSubKey(@"Cytavik\Activation");
                    rkey.SetValue("Act Date", CryptorEngine.Encrypt(date.ToString(), true));
                    rkey.SetValue("Act Key", CryptorEngine.Encrypt(key.ToString(), true));
                    rkey.SetValue("Act Valid", CryptorEngine.Encrypt(validity.ToString(), true));
                    rkey.Close();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// A non-empty "Act Key" means a full licence: Act Date plus Act Valid days, compared at
        /// whole-day precision. A missing "Act Key" means a trial: Insdate plus 7 days, compared at
        /// full time precision. A key that is present but empty fails. Example: activation on day
        /// D, validity 30, today D+9, so the end is D+30, the span is 21, Registered is 21 and type
        /// is 1.
        /// </summary>
        public Boolean checkRegistration()
        {
            try
            {
                RegistryKey checType1 = Registry.LocalMachine.OpenSubKey(@"Software\Cytavik\Activation");
                if (checType1 != null)
                {
                    object objActivationkey = checType1.GetValue("Act Key");
                    if (objActivationkey != null)
                    {
                        if (objActivationkey.ToString() != "")//for full				
                        {
                            object objDate = checType1.GetValue("Act Date");
                            if (objDate != null)
                            {
                                if (objDate.ToString() != "")
                                {
                                    // Both dates are formatted as "dd-MMM-yyyy" and parsed again,
                                    // which drops the time of day, so the full-licence comparison
                                    // works in whole days.
                                    String currentdate = DateTime.Now.ToString("dd-MMM-yyyy");
                                    String DecodedStringDate = CryptorEngine.Decrypt(objDate.ToString(), true);
                                    DecodedStringDate = Convert.ToDateTime(DecodedStringDate).ToString("dd-MMM-yyyy");
                                    object objvalidity = checType1.GetValue("Act Valid");
                                    if (objvalidity != null)
                                    {
                                        if (objvalidity.ToString() != "")
                                        {
                                            String strvalidifound = CryptorEngine.Decrypt(objvalidity.ToString(), true);
                                            try
                                            {
                                                // An activation date later than today fails the
                                                // check.
                                                if (Convert.ToDateTime(DecodedStringDate) <= Convert.ToDateTime(currentdate))
                                                {

                                                    // The comparison is strictly greater than, so on the
                                                    // day when the activation date plus validity equals
                                                    // today, the licence already counts as expired.
                                                    if (Convert.ToDateTime(DecodedStringDate).AddDays(Convert.ToInt32(strvalidifound.ToString())) > Convert.ToDateTime(currentdate))
                                                    {

                                                        TimeSpan sp;
                                                        sp = Convert.ToDateTime(DecodedStringDate).AddDays(Convert.ToInt32(strvalidifound.ToString())) - Convert.ToDateTime(currentdate);
                                                        regdate = DecodedStringDate;
                                                        // Both ends are at midnight, so TotalDays is a whole
                                                        // number and the cast loses nothing here.
                                                        int totaldays = (int)sp.TotalDays;
                                                        type = 1;
                                                        Registered = totaldays;
                                                        return true;

                                                    }
                                                    else
                                                    {
                                                        type = 0;
                                                        return false;
                                                    }

                                                }
                                                else
                                                {
                                                    type = 0;
                                                    return false;
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // Reached when the decrypted date or the validity
                                                // does not parse as a date or an integer.
                                                type = 0;
                                                return false;
                                            }
                                        }
                                        else
                                        {
                                            type = 0;
                                            return false;
                                        }
                                    }
                                    else
                                    {
                                        type = 0;
                                        return false;
                                    }
                                }
                                else
                                {
                                    type = 0;
                                    return false;
                                }
                            }
                            else
                            {
                                type = 0;
                                return false;
                            }
                        }
                        else
                        {
                            type = 0;
                            return false;
                        }
                    }
                    else//for trial
                    {
                        // Trial path, taken when no "Act Key" value exists; it relies on the
                        // Insdate written by InstallDate through checkInstall.
                        object objInstalldate1 = checType1.GetValue("Insdate");

                        if (objInstalldate1 != null)
                        {
                            String DecodedStringDate = CryptorEngine.Decrypt(objInstalldate1.ToString(), true);
                            if (Convert.ToDateTime(DecodedStringDate) <= DateTime.Now)
                            {

                                // The comparison uses the exact time. For an install 6.5 days ago
                                // the span is 0.5 days, so Registered becomes 0 while the method
                                // still returns true with type 3.
                                if (Convert.ToDateTime(DecodedStringDate).AddDays(7) > DateTime.Now)
                                {

                                    TimeSpan sp;
                                    sp = Convert.ToDateTime(DecodedStringDate).AddDays(7) - DateTime.Now;
                                    regdate = DecodedStringDate;
                                    int totaldays = (int)sp.TotalDays;
                                    type = 3;
                                    Registered = totaldays;
                                    return true;
                                }
                                else
                                {
                                    type = 0;
                                    return false;
                                }

                            }
                            else
                            {
                                type = 0;
                                return false;
                            }
                        }
                        else
                        {
                            type = 0;
                            return false;
                        }
                    }
                }
                else
                {
                    type = 0;
                    return false;
                }

            }
            catch
            {
                // Any other exception, such as an Insdate that does not parse, is treated as not
                // registered.
                type = 0;
                return false;
            }


        }
        /// <summary>
        /// Writes Insdate only when the subkey or the value is missing, so an existing install date
        /// is never overwritten. Running it before checkRegistration gives a fresh install a 7-day
        /// trial starting now.
        /// </summary>
        public void checkInstall()
        {


            try
            {
                RegistryKey subrkey2 = Registry.LocalMachine.OpenSubKey(@"Software\Cytavik\Activation");
                if (subrkey2 != null)
                {
                    object regInstalldate = subrkey2.GetValue("Insdate");

                    if (regInstalldate == null)
                    {
                        InstallDate();
                    }
                }
                else
                {
                    InstallDate();
                }
            }
            catch
            {
            }


        }
    }
}
