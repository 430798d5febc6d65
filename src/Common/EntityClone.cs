/*
 * Makes a TDerived from a TBase by reflection. It creates the TDerived with its parameterless
 * constructor, then copies every public instance field of TBase and each public instance property
 * that can be read and written and takes no index. The copy is shallow: reference values end up
 * shared by both objects, and members declared only on TDerived keep their defaults.
 */
using System.Reflection;

namespace QUANONEX.Scanner.Common
{
    public class EntityClone
    {
        /// <summary>
        /// A new TDerived holding every public value of the TBase, properties and fields alike.
        /// </summary>
        public static TDerived DeriveCopy<TBase, TDerived>(TBase source) where TDerived : TBase, new()
        {
            TDerived result = new TDerived();
            foreach (PropertyInfo p in typeof(TBase).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                {
                    p.SetValue(result, p.GetValue(source));
                }
            }
            foreach (FieldInfo f in typeof(TBase).GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                f.SetValue(result, f.GetValue(source));
            }
            return result;
        }
    }
}
