/*
 * Describes one DL/T 698 object: its class, identifiers, name, and its lists of properties and
 * methods.
 */
using System.Collections.Generic;
using BelnoRel;

namespace BelnoRel.DLT698
{
    public class RSDLT698Object
    {
        /// <summary>
        /// Set by RSDLT698Class.CreateObject to the class that created this object.
        /// </summary>
        public RSDLT698Class InterfaceClass;
        public int GroupID;
        public int ClassID;

        public string ObjectID;
        public string ObjectName;

        //属性列表
        public List<RSDLT698Property> PropertyList = new List<RSDLT698Property>();

        //方法列表
        public List<RSDLT698Method> MethodList = new List<RSDLT698Method>();
    }
}
