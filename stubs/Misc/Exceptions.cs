// Stand-in for the InShop engine: the exceptions of its Misc.Exceptions namespace.
using System;

namespace Quaretix.InShop.Misc.Exceptions
{
    public class EInShopException : Exception
    {
        public EInShopException() { }
        public EInShopException(string message) : base(message) { }
        public EInShopException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>The object store has no row for the key.</summary>
    public class EdbItmNotExists : EInShopException
    {
        public EdbItmNotExists() { }
        public EdbItmNotExists(string message) : base(message) { }
    }

    public class EActiveLanguageNotSet : EInShopException { public EActiveLanguageNotSet() { } public EActiveLanguageNotSet(string message) : base(message) { } }
    public class EApplicationException : EInShopException { public EApplicationException(string message) : base(message) { } }
    public class EAttributesMissing : EInShopException { public EAttributesMissing(string message) : base(message) { } }
    public class EDeleteBuiltInObject : EInShopException { public EDeleteBuiltInObject() { } public EDeleteBuiltInObject(string message) : base(message) { } }
    public class EExchangeItemMissing : EInShopException
    {
        public EExchangeItemMissing(string message) : base(message) { }
        public EExchangeItemMissing(string message, Exception inner) : base(message, inner) { }
    }
    public class EIncorrectInputFormat : EInShopException { public EIncorrectInputFormat() { } public EIncorrectInputFormat(string message) : base(message) { } }
    public class EInvalidItemInCollection : EInShopException { public EInvalidItemInCollection() { } public EInvalidItemInCollection(string message) : base(message) { } }
    public class ELevelHasNotDepartment : EInShopException { public ELevelHasNotDepartment() { } public ELevelHasNotDepartment(string message) : base(message) { } }
    public class EObjectNotInserted : EInShopException { public EObjectNotInserted() { } public EObjectNotInserted(string message) : base(message) { } }
    public class EPrimaryKeyIsNull : EInShopException { public EPrimaryKeyIsNull() { } public EPrimaryKeyIsNull(string message) : base(message) { } }
    public class ETaskAbortedException : EInShopException { public ETaskAbortedException() { } public ETaskAbortedException(string message) : base(message) { } }

    /// <summary>A protected property of an object was changed.</summary>
    public class EPropertyProtectionViolation : EInShopException
    {
        public EPropertyProtectionViolation(object businessObject, string property)
            : base(string.Format("The property {0} of {1} is protected", property, businessObject == null ? "" : businessObject.GetType().Name))
        {
            BusinessObject = businessObject;
            Property = property;
        }
        public object BusinessObject { get; private set; }
        public string Property { get; private set; }
    }

    public class ExceptionWithCode : EInShopException
    {
        public ExceptionWithCode(string code, string message) : base(message) { Code = code; }
        public string Code { get; set; }
    }

    public class ExceptionWithFormatConsts : EInShopException
    {
        public ExceptionWithFormatConsts(string message, params object[] formatConsts) : base(message) { FormatConsts = formatConsts; }
        public object[] FormatConsts { get; set; }
    }
}
