/*
 * Parses a mailto URL into address, cc, bcc, subject and body, then rebuilds the URL with the body
 * URL-encoded and starts it so the system mail handler opens.
 */
using NetumModule;
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ScanToolkit
{
    // https://datatracker.ietf.org/doc/html/rfc2368
    public class MailToHelper
    {
        public static void OpenSendProgram(string url)
        {
            // Any failure is swallowed and nothing opens, for example a URL without "mailto:",
            // where index 1 is out of range.
            try
            {
                var emailAddress = Regex.Split(url, @"mailto:")[1];
                string cc = "", bcc = "", subject = "", body = "";
                // Turning '?' into '&' lets the address and every header be split on one
                // separator, and the first piece becomes the address.
                if (emailAddress.Contains('?')) emailAddress = emailAddress.Replace('?', '&');
                if (emailAddress.Contains('&'))
                {
                    string[] tempArray = emailAddress.Split('&');
                    emailAddress = tempArray[0];
                    foreach (string item in tempArray)
                    {
                        if (item.Contains('='))
                        {
                            // A limit of 2 keeps any '=' inside a value. Keys match
                            // case-insensitively, and a repeated key keeps its last value.
                            var temp = item.Split(new char[] { '=' }, 2);
                            switch (temp[0].ToLower())
                            {
                                case "cc":
                                    cc = temp[1];
                                    break;

                                case "bcc":
                                    bcc = temp[1];
                                    break;

                                case "subject":
                                    subject = temp[1];
                                    break;

                                case "body":
                                    body = temp[1];
                                    break;

                                default:
                                    break;
                            }
                        }
                    }
                }

                if (emailAddress != "" && subject != "" && body != "")
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat("mailto:{0}?subject={1}&body={2}", emailAddress, subject, URLHelpers.URLEncode(body));
                    if (cc != "") sb.AppendFormat("&cc={0}", cc);
                    if (bcc != "") sb.AppendFormat("&bcc={0}", bcc);
                    // Starting a mailto URL hands it to the shell's registered mail handler.
                    Process.Start(sb.ToString());
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
