/*
 * Declares marker and data-carrying attributes placed on classes, properties and methods. They
 * hold only the names or strings given at construction and perform no checks. Only HideProperty
 * restricts its targets, to classes, and allows several on one class; the rest use the default
 * attribute usage.
 */
using System;

namespace Dalnorex.Core
{
    // -----------------------------  REFLECTION HINTS ARE BELOW ---------------------------------
    [AttributeUsage(System.AttributeTargets.Class, AllowMultiple = true)]
    public class HideProperty : Attribute
    {
        /// <summary>
        /// Name of the property to hide; each of several HideProperty attributes on one class names
        /// one property.
        /// </summary>
        public string PropertyName { get; set; }
        
        public HideProperty(string propertyName)
        {
            PropertyName = propertyName;
        }

        public override string ToString()
        {
            // For example, a property named Speed formats as HideProperty(Speed).
            return string.Format("HideProperty({0})", PropertyName);
        }
    }

    // Class attribute (say Item)
    public class AbstractPrototype : Attribute
    {
        public AbstractPrototype() 
        {
        }
    }

    // Property attribute
    public class PaletteColor : Attribute
    {
        public PaletteColor()
        {
        } 
    }
    
    // Class attribute
    public class FMODEntry : Attribute
    {
        public FMODEntry()
        {
        }
    }
    
    // Property attribute
    public class FilterAttribute : Attribute
    {
        public string Filter { get; set; }

        public FilterAttribute(string filter)
        {
            Filter = filter;
        }
    }
    
    // Method attribute (say DiceRoll)
    public class FixedPoint : Attribute
    {
        public FixedPoint() { }
    }
    
    // Property of the Interaction Prototype
    public class InteractionAttribute : Attribute
    {
        public string ParamStructType { get; set; }

        /// <summary>
        /// The parameterless form sets ParamStructType to an empty string rather than leaving it
        /// null.
        /// </summary>
        public InteractionAttribute()
        {
            ParamStructType = "";
        }
        
        public InteractionAttribute(string paramStructType)
        {
            ParamStructType = paramStructType;
        }
    }

    // Property attribute
    public class NodePositionAttribute : Attribute
    {
        public string NodeType { get; set; }

        public NodePositionAttribute(string nodeType)
        {
            NodeType = nodeType;
        }
    }

    public class NodeValueAttribute : Attribute
    {
        public string NodeType { get; set; }

        public NodeValueAttribute(string nodeType)
        {
            NodeType = nodeType;
        }
    }

    public class LocalizerConverter : Attribute
    {
        public LocalizerConverter()
        { }
    }
}
