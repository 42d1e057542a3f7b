using System;

#pragma warning disable 1591

namespace ActOutlookAddIn.Annotations
{
  /// <summary>
  /// Flags enum; WithMembers is 3, the union of Itself (1) and Members (2).
  /// </summary>
  [Flags]
  public enum ImplicitUseTargetFlags
  {
    Default = Itself,
    Itself = 1,
    Members = 2,
    WithMembers = Itself | Members
  }

  [Flags]
  public enum ImplicitUseKindFlags
  {
    /// <summary>
    /// Default combines bits 1, 2 and 4, giving 7.
    /// </summary>
    Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
    Access = 1,
    Assign = 2,
    InstantiatedWithFixedConstructorSignature = 4,
    InstantiatedNoFixedConstructorSignature = 8
  }

  [Flags]
  public enum CollectionAccessType
  {
    /// <summary>Nothing is considered accessed</summary>
    None = 0,

    /// <summary>Reading from the collection element at a known index is considered as an access</summary>
    Read = 1,

    /// <summary>
    /// Modifying the contents of the collection element at a known index is considered as an access
    /// </summary>
    ModifyExistingContent = 2,
    /// <summary>
    /// Includes the ModifyExistingContent bit, so UpdatedContent is 6 and a test for
    /// ModifyExistingContent also matches it.
    /// </summary>
    UpdatedContent = 4 | ModifyExistingContent
  }

  public enum AssertionConditionType
  {
    /// <summary>Indicates that a return value is always true.</summary>
    IS_TRUE,
    /// <summary>Indicates that a return value is always false.</summary>
    IS_FALSE,
    /// <summary>Indicates that a return value is always <c>null</c>.</summary>
    IS_NULL,
    /// <summary>Indicates that a return value is always not null.</summary>
    IS_NOT_NULL,

  }
}
#pragma warning restore 1591
