/*
 * Declares an exception type with only the default and message constructors and no state of its
 * own.
 */
using System;

namespace IS.DaldeNia.UI.SpecialDocument.Helpers
{
    public class DocumentsWrittenOffException : Exception
    {
        public DocumentsWrittenOffException() : base()
        {
        }

        public DocumentsWrittenOffException(string message) : base(message)
        {
        }
    }
}
