/*
 * Declares annotation attributes that code-analysis tooling reads from metadata: nullability,
 * format strings, purity, implicit use, path and view references and similar contracts. None of
 * the types has behaviour of its own. Each only stores its constructor arguments in read-only
 * properties, or in settable ones for MacroAttribute. Several are applied to one another, such as
 * NotNull on constructor parameters and MeansImplicitUse on PublicAPIAttribute. The
 * ImplicitUseKindFlags and ImplicitUseTargetFlags passed to the last two attributes choose which
 * kind of use, and which related symbols, count as used.
 */
using System;

namespace Lib.Annotations
{
    /// <summary>
    /// Names, by string, the parameter of the marked method, constructor, property or delegate that
    /// holds a format string. The name is stored as given, and nothing here checks that such a
    /// parameter exists.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property |
                    AttributeTargets.Delegate)]
    public sealed class StringFormatMethodAttribute([NotNull] string formatParameterName) : Attribute
    {
        /// <summary>
        /// NotNull on the primary-constructor parameter and on this property is only an annotation,
        /// so a null argument would simply be stored.
        /// </summary>
        [NotNull]
        public string FormatParameterName { get; } = formatParameterName;
    }

    /// <summary>
    /// AllowMultiple lets one property, field or parameter carry several provider names.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter,
        AllowMultiple = true)]
    public sealed class ValueProviderAttribute([NotNull] string name) : Attribute
    {
        [NotNull]
        public string Name { get; } = name;
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class InvokerParameterNameAttribute : Attribute
    {
    }

    /// <summary>
    /// ParameterName is null when the parameterless constructor is used, and otherwise holds the
    /// string passed in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
        public NotifyPropertyChangedInvocatorAttribute()
        {
        }

        public NotifyPropertyChangedInvocatorAttribute([NotNull] string parameterName)
        {
            ParameterName = parameterName;
        }

        [CanBeNull]
        public string ParameterName { get; }
    }

    /// <summary>
    /// AllowMultiple allows several contract strings on one method. The one-argument constructor
    /// forwards with forceFullStates false, so both properties are always set through the
    /// two-argument constructor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContractAnnotationAttribute : Attribute
    {
        public ContractAnnotationAttribute([NotNull] string contract) : this(contract, false)
        {
        }

        public ContractAnnotationAttribute([NotNull] string contract, bool forceFullStates)
        {
            Contract = contract;
            ForceFullStates = forceFullStates;
        }

        [NotNull]
        public string Contract { get; }
        public bool ForceFullStates { get; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class LocalizationRequiredAttribute : Attribute
    {
        /// <summary>
        /// Applying the attribute without arguments means Required is true; false has to be passed
        /// explicitly.
        /// </summary>
        public LocalizationRequiredAttribute() : this(true)
        {
        }

        public LocalizationRequiredAttribute(bool required)
        {
            Required = required;
        }

        public bool Required { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
    public sealed class CannotApplyEqualityOperatorAttribute : Attribute
    {
    }

    /// <summary>
    /// The attribute applies its own rule to itself: BaseTypeRequired(typeof(Attribute)) states
    /// that the classes it marks are expected to derive from Attribute. AllowMultiple allows
    /// several required base types on one class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    [BaseTypeRequired(typeof(Attribute))]
    public sealed class BaseTypeRequiredAttribute([NotNull] Type baseType) : Attribute
    {
        [NotNull]
        public Type BaseType { get; } = baseType;
    }

    /// <summary>
    /// MeansImplicitUse with WithMembers makes a type marked PublicAPI count as used together with
    /// its members, even without references in code. Comment stays null unless the string
    /// constructor is used.
    /// </summary>
    [MeansImplicitUse(ImplicitUseTargetFlags.WithMembers)]
    public sealed class PublicAPIAttribute : Attribute
    {
        public PublicAPIAttribute()
        {
        }

        public PublicAPIAttribute([NotNull] string comment)
        {
            Comment = comment;
        }

        [CanBeNull]
        public string Comment { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class InstantHandleAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class PureAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MustUseReturnValueAttribute : Attribute
    {
        public MustUseReturnValueAttribute()
        {
        }

        public MustUseReturnValueAttribute([NotNull] string justification)
        {
            Justification = justification;
        }

        [CanBeNull]
        public string Justification { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class PathReferenceAttribute : Attribute
    {
        public PathReferenceAttribute()
        {
        }

        /// <summary>
        /// The basePath parameter is itself marked PathReference, so the base path is annotated as
        /// a path too.
        /// </summary>
        public PathReferenceAttribute([NotNull, PathReference] string basePath)
        {
            BasePath = basePath;
        }

        [CanBeNull]
        public string BasePath { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class SourceTemplateAttribute : Attribute
    {
    }

    /// <summary>
    /// This is the only attribute here with settable properties, so its values are given as named
    /// arguments. Editable stays 0 when not set, and AllowMultiple allows several on one method or
    /// parameter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter, AllowMultiple = true)]
    public sealed class MacroAttribute : Attribute
    {
        [CanBeNull]
        public string Expression { get; set; }
        public int Editable { get; set; }
        [CanBeNull]
        public string Target { get; set; }
    }


    /// <summary>
    /// The six location-format attributes below share one shape: a required format string stored
    /// unchanged, assembly, property or field targets, and AllowMultiple so several formats can be
    /// registered on the same target.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field,
        AllowMultiple = true)]
    public sealed class AspMvcAreaMasterLocationFormatAttribute(
        [NotNull] string format) : Attribute
    {
        [NotNull]
        public string Format { get; } = format;
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field,
        AllowMultiple = true)]
    public sealed class AspMvcAreaPartialViewLocationFormatAttribute(
        [NotNull] string format) : Attribute
    {
        [NotNull]
        public string Format { get; } = format;
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field,
        AllowMultiple = true)]
    public sealed class AspMvcAreaViewLocationFormatAttribute(
        [NotNull] string format) : Attribute
    {
        [NotNull]
        public string Format { get; } = format;
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field,
        AllowMultiple = true)]
    public sealed class AspMvcMasterLocationFormatAttribute(
        [NotNull] string format) : Attribute
    {
        [NotNull]
        public string Format { get; } = format;
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field,
        AllowMultiple = true)]
    public sealed class AspMvcPartialViewLocationFormatAttribute(
        [NotNull] string format) : Attribute
    {
        [NotNull]
        public string Format { get; } = format;
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field,
        AllowMultiple = true)]
    public sealed class AspMvcViewLocationFormatAttribute(
        [NotNull] string format) : Attribute
    {
        [NotNull]
        public string Format { get; } = format;
    }

    /// <summary>
    /// AnonymousProperty is null with the parameterless constructor and holds the given string
    /// otherwise.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class AspMvcAreaAttribute : Attribute
    {
        public AspMvcAreaAttribute()
        {
        }

        public AspMvcAreaAttribute([NotNull] string anonymousProperty)
        {
            AnonymousProperty = anonymousProperty;
        }

        [CanBeNull] public string AnonymousProperty { get; }
    }

    /// <summary>
    /// The marker attributes from here to AspMvcEditorTemplateAttribute carry no data; only the
    /// target kinds in their AttributeUsage differ.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class AspMvcMasterAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcModelTypeAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class AspMvcSuppressViewErrorAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class AspMvcDisplayTemplateAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class AspMvcEditorTemplateAttribute : Attribute
    {
    }

    /// <summary>
    /// The marked element may be null: check before use.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property |
                    AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Event)]
    public sealed class CanBeNullAttribute : Attribute
    {
    }

    /// <summary>
    /// The marked element is never null.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property |
                    AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Event)]
    public sealed class NotNullAttribute : Attribute
    {
    }

    /// <summary>
    /// The marked symbol is used implicitly (reflection, XAML, serialisation): not unused.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class UsedImplicitlyAttribute(ImplicitUseKindFlags useKindFlags, ImplicitUseTargetFlags targetFlags)
        : Attribute
    {
        /// <summary>
        /// Both shorter constructors forward to the primary constructor and fill any omitted flag
        /// set with Default. So [UsedImplicitly] means Default for both, and [UsedImplicitly(x)]
        /// means Default use kind with target flags x.
        /// </summary>
        public UsedImplicitlyAttribute() : this(ImplicitUseKindFlags.Default, ImplicitUseTargetFlags.Default)
        {
        }

        public UsedImplicitlyAttribute(ImplicitUseTargetFlags targetFlags) : this(ImplicitUseKindFlags.Default, targetFlags)
        {
        }

        public ImplicitUseKindFlags UseKindFlags { get; } = useKindFlags;
        public ImplicitUseTargetFlags TargetFlags { get; } = targetFlags;
    }

    /// <summary>
    /// An attribute marked with this one makes the symbols that it marks count as used implicitly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.GenericParameter)]
    public sealed class MeansImplicitUseAttribute(ImplicitUseKindFlags useKindFlags, ImplicitUseTargetFlags targetFlags)
        : Attribute
    {
        /// <summary>
        /// This forwards the same way as UsedImplicitlyAttribute, but it goes on attribute classes
        /// or generic parameters, and its flags then apply to whatever those attributes mark.
        /// </summary>
        public MeansImplicitUseAttribute() : this(ImplicitUseKindFlags.Default, ImplicitUseTargetFlags.Default)
        {
        }

        public MeansImplicitUseAttribute(ImplicitUseTargetFlags targetFlags) : this(ImplicitUseKindFlags.Default, targetFlags)
        {
        }

        public ImplicitUseKindFlags UseKindFlags { get; } = useKindFlags;
        public ImplicitUseTargetFlags TargetFlags { get; } = targetFlags;
    }
}
