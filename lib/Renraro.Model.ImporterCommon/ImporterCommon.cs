using System;

namespace Renraro.Model.ImporterCommon
{
    /// <summary>
    /// Marks an option that imports data without validating it: offered only to users who may import without validation
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class WithoutValidationAttribute : Attribute
    {
    }

    public enum ValidationViolationHandling
    {
        StopImport,
        SkipValue,
        [WithoutValidation]
        ImportAnyway,
    }

    public enum UnknownSelectableValueHandling
    {
        StopImport,
        SkipValue,
    }

    public enum MultiValueHandling
    {
        Replace,
        Append,
    }

    public enum EmptyCellHandling
    {
        Ignore,
        ClearValue,
    }

    public enum NewItemHandling
    {
        Create,
        Skip,
    }

    public enum Invoker
    {
        Synch,
    }

    /// <summary>
    /// The name of an Excel column that holds a key feature
    /// </summary>
    public class KeyColumnName
    {
        public string Name { get; set; }
    }
}
