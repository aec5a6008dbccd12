/*
 * Attributes that store column and table settings; they only keep the values passed to their
 * constructors.
 */
using System;
namespace Dalnorex.Utility
{
    /// <summary>
    /// Simple propertyattribute that adds constraints to columns in sqlite for database persistency
    /// </summary>
    public class ColumnAttribute : Attribute
    {
        public bool PrimaryKey;
        /// <summary>
        /// Typed as object, so a usage can pass a constant of any attribute-legal type; it is null
        /// when omitted.
        /// </summary>
        public object Default;
        /// <summary>
        /// Keeps -1 when no length is given.
        /// </summary>
        public int Length;
        /// <summary>
        /// The public fields can also be set as named arguments where the attribute is applied.
        /// </summary>
        public bool AutoIndex;
        public ColumnAttribute(bool primaryKey = false, object defaultVal = null, int length = -1, bool autoIndex = false)
        {
            this.AutoIndex = autoIndex;
            this.PrimaryKey = primaryKey;
            this.Length = length;
            this.Default = defaultVal;
        }
    }

    public class TableAttribute : Attribute
    {
        public bool AutoPrimaryKey;
        public TableAttribute(bool autoPrimaryKey)
        {
            this.AutoPrimaryKey = autoPrimaryKey;
        }
    }
}
