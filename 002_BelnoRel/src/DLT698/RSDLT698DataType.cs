/*
 * Holds one data type definition: its code, name, length and description text.
 */
namespace BelnoRel.DLT698
{
    /// <summary>
    /// 数据类型定义
    /// </summary>
    public class RSDLT698DataType
    {
        //数据代号
        public int TypeIndex;
        //数据类型
        public string TypeName;
        //数据类型长度
        public int TypeLen;
        //数据类型描述
        public string TypeComment;
        /// <summary>
        /// The name alone is returned, so lists and combo boxes display the type name.
        /// </summary>
        public override string ToString()
        {
           return TypeName;
        }
    }
}
