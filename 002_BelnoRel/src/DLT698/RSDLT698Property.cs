/*
 * Describes one attribute of a DL/T 698 object, with its value, error codes and data items, and
 * builds its attribute descriptor bytes.
 */
using System.Collections.Generic;
using System.Linq;
using BelnoRel;

namespace BelnoRel.DLT698
{
    public class RSDLT698Property
    {
        public RSDLT698Object Parent;
        public int GroupID;
        public int ClassID = 1;
        public string ObjectID = "0000";
        public string PropertyName;
        /// <summary>
        /// Attribute index 2 and class 1 are the defaults until a caller sets others.
        /// </summary>
        public int PropertyIndex = 2;
        public int DataType;
        public byte[] Value = new byte[0];
        public int GetError = 0;
        public int SetError = 0;
        public bool Checked = false;
        public int ElementIndex;
        public List<RSDLT698Data> DataList = new List<RSDLT698Data>();
        public RSDLT698Data Data;

        /// <summary>
        /// Returns the object ID's bytes, then PropertyIndex and ElementIndex, each cast to a byte.
        /// A two-byte object ID gives four bytes.
        /// </summary>
        public byte[] GetOAD()
        {
            List<byte> lst = new List<byte>();
            lst.AddRange(RSTools.HexStrToByteArray(ObjectID));
            lst.Add((byte)PropertyIndex);
            lst.Add((byte)ElementIndex);
            return lst.ToArray();
        }
    }
}
