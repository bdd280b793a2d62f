/*
 * Sends a single form-encoded HTTP POST and returns the response body as a string; failures of any
 * kind are swallowed rather than thrown.
 */
using System;
using System.Net;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace rallalia.Utils
{
    class Net
    {
        // Single Http Post query for checking software version

        /// <summary> 
        /// Заюытие страницы
        /// </summary>
        /// <param name="url">Адрес страницы.</param>
        /// <param name="data">Query параметры POST.</param>
        /// <returns>The string of downloaded page</returns> 
        public static string Post(string url, string data)
        {
            string locResult = null;
            try
            {
                // ASCII encoding turns any non-ASCII character in data into '?', so data is
                // expected to be URL-encoded already.
                byte[] buffer = Encoding.ASCII.GetBytes(data);
                HttpWebRequest WebReq = (HttpWebRequest)WebRequest.Create(url);
                WebReq.Method = "POST";
                WebReq.ContentType = "application/x-www-form-urlencoded";
                WebReq.ContentLength = buffer.Length;
                Stream PostData = WebReq.GetRequestStream();
                PostData.Write(buffer, 0, buffer.Length);
                PostData.Close();
                // GetResponse throws for HTTP error statuses, which the catch below turns into an
                // empty result.
                HttpWebResponse WebResp = (HttpWebResponse)WebReq.GetResponse();
                Console.WriteLine(WebResp.StatusCode);
                Console.WriteLine(WebResp.Server);
                using (Stream Answer = WebResp.GetResponseStream())
                {
                    StreamReader _Answer = new StreamReader(Answer);
                    locResult = _Answer.ReadToEnd();
                }
            }
            catch (Exception) { }

            // The result is trimmed and always ends in one newline, so a failed request returns
            // "\n".
            return (locResult ?? "").Trim() + "\n";
        }


    }
}
