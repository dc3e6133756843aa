/*
 * Extracts the plist from a signed file to a given path when called with two arguments. Called
 * with one argument, it passes that JSON as UTF-8 into the native prompt, reads back a result
 * buffer, and prints two fields from the deserialized JSON. Three unmanaged blocks carry the input
 * bytes and the output pointer and length, and they are released in the finally block.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Newtonsoft.Json;
using KeyManagerCtrlCS;

// ネイティブのホストプラグインが行う呼び出しの例
class Program
{
    static int Main(string[] args)
    {
        if (args.Length == 2)
        {
            // 署名付きファイルから plist を取り出す
            utils.RemoveSignature(new StringBuilder(args[0]), new StringBuilder(args[1]));
            return 0;
        }
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: Example.exe <signed-file> <plist-path> | Example.exe <json>");
            // Exit code 2 marks wrong usage, apart from the 0 of both normal paths.
            return 2;
        }

        // 認証情報の入力 (Windows のみ)
        byte[] arrIn      = Encoding.UTF8.GetBytes(args[0]);
        IntPtr szIn       = Marshal.AllocHGlobal(arrIn.Length);
        // Pointer-sized slot that do_Prompt fills with the address of its output buffer.
        IntPtr pSzOut     = Marshal.AllocHGlobal(IntPtr.Size);
        // Slot for the output byte count, written as a uint and read back below as Int32.
        IntPtr ptrOutSize = Marshal.AllocHGlobal(sizeof(uint));
        try
        {
            Marshal.Copy(arrIn, 0, szIn, arrIn.Length);
            utils.do_Prompt(szIn, (uint)arrIn.Length, pSzOut, ptrOutSize);

            IntPtr szOut  = Marshal.ReadIntPtr(pSzOut);
            byte[] arrOut = new byte[Marshal.ReadInt32(ptrOutSize)];
            Marshal.Copy(szOut, arrOut, 0, arrOut.Length);
            // The bytes are already copied into arrOut, so the native buffer is handed back to the
            // library for release.
            utils.FreeBuffer(szOut);

            var result = JsonConvert.DeserializeObject<skmDirect_parameters>(Encoding.UTF8.GetString(arrOut));
            Console.WriteLine("dialog_result: " + result.dialog_result);
            Console.WriteLine("user_id: " + result.user_id);
        }
        finally
        {
            // Runs even when the prompt or deserialization throws, so none of the three blocks
            // leaks.
            Marshal.FreeHGlobal(szIn);
            Marshal.FreeHGlobal(pSzOut);
            Marshal.FreeHGlobal(ptrOutSize);
        }
        return 0;
    }
}
