using System;

namespace SharedElements.Annotations
{
    /// <summary>
    /// Tells the code analysis engine if the parameter is completely handled when the invoked method is on stack. 
    /// If the parameter is a delegate, indicates that delegate is executed while the method is executed. 
    /// If the parameter is an enumerable, indicates that it is enumerated while the method is executed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, Inherited = true)]
    public sealed class InstantHandleAttribute : Attribute
    {
    }

    /// <summary>
    /// Indicates that a method does not make any observable state changes. 
    /// The same as System.Diagnostics.Contracts.PureAttribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public sealed class PureAttribute : Attribute
    {
    }

    /// <summary>
    /// When applied to a target attribute, specifies a requirement for any type which is marked
    /// with the target attribute to implement or inherit specific type or types.
    /// </summary>
    /// <example>
    /// [BaseTypeRequired(typeof(IComponent)] // Specify requirement
    /// public class ComponentAttribute : Attribute
    /// {}
    /// [Component] // ComponentAttribute requires implementing IComponent interface
    /// public class MyComponent : IComponent
    /// {}
    /// </example>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    [BaseTypeRequired(typeof(Attribute))]
    public sealed class BaseTypeRequiredAttribute : Attribute
    {
        /// <summary>
        /// These attributes have no runtime behaviour and exist only as metadata for code analysis.
        /// The constructor stores baseType without checking it, since NotNull only informs the
        /// analysis.
        /// </summary>
        public BaseTypeRequiredAttribute([NotNull] Type baseType)
        {
            BaseType = baseType;
        }

        
        #region Properties

        /// <summary>
        /// The type that classes marked with the target attribute must implement or inherit.
        /// BaseTypeRequired itself is restricted this way to attribute types.
        /// </summary>
        [NotNull]
        public Type BaseType { get; private set; }
        #endregion
    }

    /// <summary>
    /// Marks a parameter for the various string formatting methods, e.g. Console.WriteLine, String.Format, StringBuilder.AppendFormat...
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class StringFormatMethodAttribute : Attribute
    {
        /// <param name="formatParameterName">identifies the string parameter corresponding to the format string to be marked.</param>
        public StringFormatMethodAttribute(string formatParameterName)
        {
            // Must be the parameter name exactly as declared on the marked method, since it is
            // matched by name. Renaming that parameter means updating this string.
            FormatParameterName = formatParameterName;
        }


        /// <value>Gets the identifier of the string format string parameter.</value>
        public string FormatParameterName { get; private set; }
    }

    /// <summary>
    /// Indicates that the marked parameter holds the name of one of the caller's parameters.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
    public sealed class InvokerParameterNameAttribute : Attribute
    {
    }

    /// <summary>
    /// Indicates that any value returned or passed to a target method 
    /// should always be localized. Otherwise - string literal values are never localized.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class LocalizationRequiredAttribute : Attribute
    {
        /// <summary>
        /// The parameterless form sets Required to true.
        /// </summary>
        public LocalizationRequiredAttribute() : this(true)
        {
        }

        /// <summary>
        /// Initializes new instance of localization required attribute.
        /// </summary>
        /// <param name="required"><c>True</c> if a value should be localized; otherwise <c>false</c>.</param>
        public LocalizationRequiredAttribute(bool required)
        {
            // False marks the element as not needing localisation.
            Required = required;
        }

        /// <summary>
        /// Gets a value indicating whether a value should be localized.
        /// </summary>
        public bool Required { get; private set; }
    }

    /// <summary>
    /// Indicates that the method raises PropertyChanged for the property named by its argument
    /// (the calling property when the argument is left out).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
    }

    /// <summary>
    /// Indicates that the value of the marked element could never be null.
    /// </summary>
    /// <example>
    /// <code>
    /// [NotNull] public object Foo() {
    ///   return null; // Warning: Possible 'null' assignment
    /// }
    /// </code>
    /// </example>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Delegate | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public sealed class NotNullAttribute : Attribute
    {
    }
}
