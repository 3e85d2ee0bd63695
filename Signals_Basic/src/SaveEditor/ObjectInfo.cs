/*
 * Pairs an object with one of its reflected fields, so that field can be read or set on it.
 */
using System.Reflection;

namespace Signals_Basic.SaveEditor
{
    public class ObjectInfo
    {
        public object obj;
        public FieldInfo fieldInfo;

        public ObjectInfo(object obj, FieldInfo fieldInfo)
        {
            this.obj = obj;
            this.fieldInfo = fieldInfo;
        }
    }
}
