// Stand-in for OpenNETCF.ORM (not served by any registry), written from the program's callers
// (src/Model, src/Repository, src/ModelAdapter): the entity, field and reference attributes.
using System;
using System.Reflection;

namespace OpenNETCF.ORM
{
    public enum KeyScheme { None, Identity }

    public enum FieldSearchOrder { NotSearchable, Ascending }

    public enum ReferenceType { OneToMany }

    /// <summary>
    /// Persistent keeps one connection open until Dispose; the others open one per operation
    /// (a transaction always keeps its connection).
    /// </summary>
    public enum ConnectionBehavior { Persistent, HoldMaintenance, Full, Cached, SharedOpenClose }

    /// <summary>Marks a class stored as a table. Derived classes inherit it.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class EntityAttribute : Attribute
    {
        public EntityAttribute() { }

        public EntityAttribute(KeyScheme keyScheme)
        {
            KeyScheme = keyScheme;
        }

        public KeyScheme KeyScheme { get; set; }

        /// <summary>Table name; null means the class name.</summary>
        public string NameInStore { get; set; }
    }

    /// <summary>Marks a property (public or not, own or inherited) stored as a column of the same name.</summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class FieldAttribute : Attribute
    {
        public FieldAttribute()
        {
            AllowsNulls = true;
        }

        public int Length { get; set; }
        public bool AllowsNulls { get; set; }
        public bool IsPrimaryKey { get; set; }
        public bool RequireUniqueValue { get; set; }
        public FieldSearchOrder SearchOrder { get; set; }

        public string FieldName { get; internal set; }
        internal PropertyInfo PropertyInfo { get; set; }
    }

    /// <summary>An array property holding the rows of another entity whose ReferenceField equals this entity's key.</summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class ReferenceAttribute : Attribute
    {
        public ReferenceAttribute(Type referencedType, string referenceField)
        {
            ReferenceEntityType = referencedType;
            ReferenceField = referenceField;
        }

        public ReferenceType ReferenceType { get; set; }
        public Type ReferenceEntityType { get; private set; }
        public string ReferenceField { get; private set; }
        public PropertyInfo PropertyInfo { get; internal set; }
    }
}
