/*
 * Describes one interface class of DL/T 698 objects. It holds group and class numbers, a name and
 * the objects that belong to it.
 */
using System.Collections.Generic;
using BelnoRel;

namespace BelnoRel.DLT698
{
    public class RSDLT698Class
    {
        public int GroupID;
        public int ClassID;
        public string ClassName;
        public List<RSDLT698Object> ObjectList = new List<RSDLT698Object>();
        /// <summary>
        /// The new object is linked back to this class and copies its group and class numbers. It
        /// is not added to ObjectList.
        /// </summary>
        public RSDLT698Object CreateObject()
        {
            return new RSDLT698Object()
            {
                InterfaceClass = this,
                GroupID = this.GroupID,
                ClassID = this.ClassID,                
            };
        }

    }
}
