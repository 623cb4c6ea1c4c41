// Stand-in for the LLBLGen Pro runtime (SD.LLBLGen.Pro.ORMSupportClasses), which is not served here: only
// what the program and its data layer call. An entity maps to the table of its name, its fields to the
// columns named by its FieldIndex enum, the key fields first.
using System;
using System.Collections.Generic;

namespace SD.LLBLGen.Pro.ORMSupportClasses
{
    public enum EntityState
    {
        New,
        Fetched
    }

    public class EntityField2
    {
        public EntityField2(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public object CurrentValue { get; set; }

        /// <summary>
        /// The value as last read from or written to the database.
        /// </summary>
        public object DbValue { get; set; }

        public bool IsChanged { get; set; }

        public static IPredicate operator ==(EntityField2 field, object value)
        {
            return new FieldCompareValuePredicate(field.Name, value, false);
        }

        public static IPredicate operator !=(EntityField2 field, object value)
        {
            return new FieldCompareValuePredicate(field.Name, value, true);
        }

        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj);
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }
    }

    public class EntityFields2
    {
        private readonly List<EntityField2> _fields = new List<EntityField2>();

        public EntityFields2(IEnumerable<string> names)
        {
            foreach (string name in names)
                _fields.Add(new EntityField2(name));
        }

        public EntityState State { get; set; }

        public int Count
        {
            get { return _fields.Count; }
        }

        public EntityField2 this[int index]
        {
            get { return _fields[index]; }
        }

        public EntityField2 this[string name]
        {
            get { return _fields.Find(f => String.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }
    }

    public abstract class EntityBase2
    {
        protected EntityBase2(string entityName, Type fieldIndexType, int primaryKeyFieldCount)
        {
            LLBLGenProEntityName = entityName;
            Fields = new EntityFields2(Enum.GetNames(fieldIndexType));
            PrimaryKeyFieldCount = primaryKeyFieldCount;
            IsNew = true;
        }

        public string LLBLGenProEntityName { get; }

        public EntityFields2 Fields { get; }

        public int PrimaryKeyFieldCount { get; }

        public bool IsNew { get; set; }

        public bool TestOriginalFieldValueForNull(Enum fieldIndex)
        {
            return Fields[Convert.ToInt32(fieldIndex)].DbValue == null;
        }

        public bool TestCurrentFieldValueForNull(Enum fieldIndex)
        {
            return Fields[Convert.ToInt32(fieldIndex)].CurrentValue == null;
        }

        /// <summary>
        /// Marks the field changed when the value differs from the current one.
        /// </summary>
        public bool SetNewFieldValue(int fieldIndex, object value)
        {
            EntityField2 field = Fields[fieldIndex];
            if (Equals(field.CurrentValue, value))
                return false;
            field.CurrentValue = value;
            field.IsChanged = true;
            return true;
        }

        /// <summary>
        /// A null field reads as the type's default value.
        /// </summary>
        protected T GetFieldValue<T>(Enum fieldIndex)
        {
            object value = Fields[Convert.ToInt32(fieldIndex)].CurrentValue;
            return value == null ? default(T) : (T)value;
        }

        protected void SetFieldValue(Enum fieldIndex, object value)
        {
            SetNewFieldValue(Convert.ToInt32(fieldIndex), value);
        }
    }
}
