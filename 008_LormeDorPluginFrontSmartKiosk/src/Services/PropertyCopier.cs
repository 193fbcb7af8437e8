/*
 * Copies the values of public properties from one object to another wherever both have a property
 * with the same name and type.
 */
using System.Reflection;

namespace LormeDor.Plugin.Front.SmartKiosk.Services
{
    public class PropertyCopier<TParent, TChild>
    where TParent : class
    where TChild : class
    {
        public static void Copy(TParent parent, TChild child)
        {
            PropertyInfo[] parentProperties = parent.GetType().GetProperties();
            PropertyInfo[] childProperties = child.GetType().GetProperties();

            foreach (PropertyInfo parentProperty in parentProperties)
            {
                foreach (PropertyInfo childProperty in childProperties)
                {
                    // Types must match exactly and the target must be writable; the first match
                    // ends the inner search.
                    if (parentProperty.Name == childProperty.Name && parentProperty.PropertyType == childProperty.PropertyType && childProperty.CanWrite)
                    {
                        childProperty.SetValue(child, parentProperty.GetValue(parent));
                        break;
                    }
                }
            }
        }
    }
}
