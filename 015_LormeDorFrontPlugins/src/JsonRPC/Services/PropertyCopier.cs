namespace LormeDor.Front.Plugins.JsonRPC.Services
{
    /// <summary>
    /// Copies public properties that match by name and exact type from one object to another via
    /// reflection.
    /// </summary>
    public class PropertyCopier<TParent, TChild>
        where TParent : class
        where TChild : class
    {
        /// <summary>
        /// Uses runtime types, so properties of derived classes take part; read-only properties on
        /// the child are skipped, indexer properties on the child would make SetValue throw.
        /// </summary>
        public static void Copy(TParent parent, TChild child)
        {
            // Get the type of each object
            var parentType = parent.GetType();
            var childType = child.GetType();

            // Return the list of properties available in each type
            System.Reflection.PropertyInfo[] parentProperties = parentType.GetProperties();
            System.Reflection.PropertyInfo[] childProperties = childType.GetProperties();

            foreach (System.Reflection.PropertyInfo parentObjectProperty in parentProperties)
            {
                foreach (System.Reflection.PropertyInfo childObjectProperty in childProperties)
                {
                    if (parentObjectProperty.Name == childObjectProperty.Name && parentObjectProperty.PropertyType == childObjectProperty.PropertyType && childObjectProperty.CanWrite)
                    {
                        childObjectProperty.SetValue(child, parentObjectProperty.GetValue(parent));
                        // Names are unique per type here, so the first match ends the inner
                        // search.
                        break;
                    }
                }
            }
        }
    }
}
