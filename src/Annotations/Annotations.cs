/*
 * Declares marker attributes that carry nullability, format-string, value-provider and
 * property-change hints on code elements. None of them has behavior: the five without constructor
 * arguments are pure markers, and the other three only keep a constructor string in a get-only
 * property.
 */
using System;

namespace ActOutlookAddIn.Annotations
{
    /// <summary>
    /// Applies to classes, methods, properties, fields, events, interfaces, parameters, delegates
    /// and generic parameters; having no members, its presence alone is the hint.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property
                    | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface
                    | AttributeTargets.Parameter | AttributeTargets.Delegate
                    | AttributeTargets.GenericParameter)]
    public sealed class CanBeNullAttribute : Attribute
    {
    }

    /// <summary>
    /// Uses exactly the same target set as CanBeNullAttribute, so the two can mark the same kinds
    /// of element.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property
                    | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface
                    | AttributeTargets.Parameter | AttributeTargets.Delegate
                    | AttributeTargets.GenericParameter)]
    public sealed class NotNullAttribute : Attribute
    {
    }

    /// <summary>
    /// Narrower target set than NotNullAttribute: no classes, events, interfaces or generic
    /// parameters.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field
                    | AttributeTargets.Parameter | AttributeTargets.Delegate)]
    public sealed class ItemNotNullAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field
                    | AttributeTargets.Parameter | AttributeTargets.Delegate)]
    public sealed class ItemCanBeNullAttribute : Attribute
    {
    }

    /// <summary>
    /// The name given to the constructor identifies the parameter holding the format string; the
    /// property is get-only, so it is fixed once the attribute is built.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property
                    | AttributeTargets.Delegate)]
    public sealed class StringFormatMethodAttribute : Attribute
    {
        public StringFormatMethodAttribute([NotNull] string formatParameterName)
        {
            this.FormatParameterName = formatParameterName;
        }

        [NotNull]
        public string FormatParameterName { get; }
    }

    /// <summary>
    /// AllowMultiple is true, so one member may carry several of these, each with its own Name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter,
                    AllowMultiple = true)]
    public sealed class ValueProviderAttribute : Attribute
    {
        public ValueProviderAttribute([NotNull] string name)
        {
            this.Name = name;
        }

        [NotNull]
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class InvokerParameterNameAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
        /// <summary>
        /// This constructor leaves ParameterName null, which is why that property is marked
        /// CanBeNull while the other constructor sets it.
        /// </summary>
        public NotifyPropertyChangedInvocatorAttribute()
        {
        }

        public NotifyPropertyChangedInvocatorAttribute([NotNull] string parameterName)
        {
            this.ParameterName = parameterName;
        }

        [CanBeNull]
        public string ParameterName { get; }
    }
}
