/*
 * Decodes text sent by WM_COPYDATA: ReceiveMsg reads the COPYDATASTRUCT at LParam, accepts only
 * payloads tagged 12, and decodes their bytes as UTF-16, setting m.Result to 1 on success and 0
 * for other tags.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace MultiMonitor
{
    public class MessageReceiver
    {
        COPYDATASTRUCT CdsMsg;
        
        IntPtr iPtrForCdsMsg;
        public MessageReceiver()
        {
            CdsMsg.dwData=(IntPtr)12;
            CdsMsg.lpData=Marshal.AllocCoTaskMem(1024);
            iPtrForCdsMsg = Marshal.AllocCoTaskMem(Marshal.SizeOf(CdsMsg));
        }
        /// <summary>
        /// Releases both CoTaskMem blocks allocated in the constructor when the object is
        /// finalized.
        /// </summary>
        ~MessageReceiver()
        {
            Marshal.FreeCoTaskMem(CdsMsg.lpData);
            Marshal.FreeCoTaskMem(iPtrForCdsMsg);
        }
        
        public string ReceiveMsg(ref Message m)
        {
            //receive message
            // LParam must point to a COPYDATASTRUCT, so call this only with a WM_COPYDATA message.
            COPYDATASTRUCT cds=(COPYDATASTRUCT)Marshal.PtrToStructure(m.LParam,typeof(COPYDATASTRUCT));
            // With a zero byte count the method returns an empty string and leaves m.Result
            // untouched.
            if(cds.cbData>0)
            {
                if(cds.dwData==(IntPtr)12)
                {
                    byte[] arrRecMsg=new byte[cds.cbData];
                    Marshal.Copy(cds.lpData,arrRecMsg,0,cds.cbData);
                    System.Text.Encoding encUnicode=System.Text.Encoding.Unicode;
                    // Unicode here is UTF-16 little-endian, so a 10-byte payload yields 5
                    // characters.
                    char[] ch=encUnicode.GetChars(arrRecMsg);
                    string RecMsg=new string(ch);
                    m.Result=(IntPtr)1;
                    return RecMsg;    
                }
                else
                {
                    // A result of 0 tells the sender the data was not processed.
                    m.Result=(IntPtr)0;
                }
            } 
            return "";
        }

    }

    [StructLayout(LayoutKind.Sequential)]
    public struct COPYDATASTRUCT
    {
        public IntPtr dwData;
        public int cbData;
        public IntPtr lpData;
    } 
}
