/*
 * Describes one method of a DL/T 698 object and builds its method descriptor bytes from the object
 * ID and method index.
 */
using System.Collections.Generic;
using System.Linq;
using BelnoRel;

namespace BelnoRel.DLT698
{
    public class RSDLT698Method
    {
        public RSDLT698Object Parent;
        public int GroupID;
        public int ClassID;

        public string ObjectID = "0000";
        public int MethodIndex;
        public string MethodName;
        public byte[] Value = new byte[0];
        public bool Checked = false;
        public RSDLT698Data DataObject = new RSDLT698Data();

        /// <summary>
        /// Returns the object ID's bytes, then MethodIndex cast to a byte, then a trailing 0. A
        /// two-byte object ID gives four bytes.
        /// </summary>
        public byte[] GetOMD()
        {
            List<byte> lst = new List<byte>();
            lst.AddRange(RSTools.HexStrToByteArray(ObjectID));
            lst.Add((byte)MethodIndex);
            lst.Add(0);
            return lst.ToArray();
        }
    }
}
