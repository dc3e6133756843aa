/*
 * Provides static helpers for a native host. One helper extracts the content of a CMS-signed file
 * into a text file. do_Prompt takes UTF-8 JSON from unmanaged memory and runs doPrompt. doPrompt
 * shows the Prompt dialog on its own STA thread and returns the result as JSON. The output buffer
 * is allocated with AllocHGlobal, and the caller must release it with FreeBuffer.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography;
using System.IO;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Threading;
using System.Linq;

namespace KeyManagerCtrlCS
{
    public class utils
    {
        /// <summary>
        /// Reads the whole input file and decodes it as CMS SignedData. It then writes the embedded
        /// content as UTF-8 text to the output path, overwriting any existing file.
        /// </summary>
        public static void RemoveSignature([MarshalAs(UnmanagedType.LPWStr)] StringBuilder pathCACertPHP,
                                           [MarshalAs(UnmanagedType.LPWStr)] StringBuilder pathPlist)
        {
            System.IO.StreamWriter sw;

            var signedCms = new SignedCms();

            byte[] arrayTemp;
            using (var fs = new FileStream(pathCACertPHP.ToString(), FileMode.Open, FileAccess.Read))
            {
                arrayTemp = new byte[fs.Length];
                fs.Read(arrayTemp, 0, (int)fs.Length);
            }

            bool bSignedData = false;
            try
            {
                // A decode failure is swallowed, and the code goes on to write whatever content
                // the undecoded object holds.
                signedCms.Decode(arrayTemp);
                bSignedData = true;
            }
            catch(Exception)
            { }
            if( ! bSignedData ) signedCms.ContentInfo.Content.Initialize();

            byte[] theContentCa = signedCms.ContentInfo.Content;
            // A StreamWriter given Encoding.UTF8 writes a byte order mark before the text.
            using (sw = new StreamWriter(pathPlist.ToString(), false, Encoding.UTF8)) {
                sw.Write(Encoding.UTF8.GetString(theContentCa));
            }
        }


        [STAThread]
        public static string doPrompt(string strIn)
        {
            // The input user_id is kept as the default, so a cancelled dialog still echoes it back
            // with an empty password and dialog_result "false".
            dynamic jIn      = JObject.Parse(strIn);
            string strUserID = jIn.user_id;

            string strPassword     = "";
            string strDialogResult = "false";

            bool  fOpenDialog = true;

            // Ctrl plugin上では、MessageBox.Show()を呼び出すとデッドロックしているため、
            // 別スレッドで表示して、メインスレッドは待ち状態とする。
            Thread threadPrompt = new Thread(
                () => {
                    var promptDialog = new Prompt(strIn);

                    // Values are copied only when the dialog is accepted with OK.
                    if (promptDialog.ShowDialog() == true)
                    {
                        strUserID     = promptDialog.txtUserID.Text;
                        strPassword   = promptDialog.Password;
                        strDialogResult = "true";
                    }

                    // Cleared on both accept and cancel, which releases the wait loop below.
                    fOpenDialog = false;
                });

            // ダイアログ用スレッド設定
            threadPrompt.SetApartmentState(ApartmentState.STA);

            //スレッド表示開始
            threadPrompt.Start();

            // Sleep(0) gives up the rest of the time slice while the calling thread spins until
            // the dialog thread finishes.
            do {
                Thread.Sleep(0);
            } while(fOpenDialog);

            var outputJson = new JObject();
            outputJson.Add("dialog_result", strDialogResult);
            outputJson.Add("user_id",       strUserID);
            outputJson.Add("password",      strPassword);

            // Example output on cancel with input user_id "abc":
            // {"dialog_result":"false","user_id":"abc","password":""}.
            return outputJson.ToString(Formatting.None);
        }

        /// <summary>
        /// Reads exactly uInSize bytes of UTF-8 JSON from szIn and runs doPrompt on them. It writes
        /// the output byte count as a 4-byte uint to ptrOutSize, and stores a new unmanaged buffer
        /// pointer in pSzOut.
        /// </summary>
        public static unsafe void do_Prompt(IntPtr szIn, UInt32 uInSize, IntPtr pSzOut, IntPtr ptrOutSize)
        {
            // set string to szIn
            byte[] byteArrIn = new byte[(int)uInSize];
            Marshal.Copy(szIn, byteArrIn, 0, byteArrIn.Length);

            // convert to Unicode from UTF-8
            string strUnicodeString    = Encoding.UTF8.GetString(byteArrIn);

            // prompt
            string strOut = doPrompt(strUnicodeString);

            // convert to UTF-8
            byte[] byteArrOut  = Encoding.UTF8.GetBytes(strOut);

            // generate olen
            byte[] olenBytes       = BitConverter.GetBytes((uint)byteArrOut.Length);
            // The count is in UTF-8 bytes, not characters, and there is no terminator. For
            // example, the output "é" gives a count of 2.
            Marshal.Copy(olenBytes, 0, ptrOutSize, olenBytes.Length);

            // generate szResult
            IntPtr intPtrOut = Marshal.AllocHGlobal(byteArrOut.Length);
            // The host owns this buffer and must pass it back to FreeBuffer.
            Marshal.Copy(byteArrOut, 0, intPtrOut, byteArrOut.Length);
            *(System.IntPtr*)pSzOut = intPtrOut;
        }

        /// <summary>
        /// Releases a buffer from do_Prompt and ignores a zero pointer.
        /// </summary>
        public static void FreeBuffer(System.IntPtr sz)
        {
           if (sz != IntPtr.Zero)
           {
               Marshal.FreeHGlobal(sz);
           }
        }
    }
}
