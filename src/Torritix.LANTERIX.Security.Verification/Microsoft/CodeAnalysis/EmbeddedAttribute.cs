/*
 * Declares a sealed, parameterless marker attribute in the Microsoft.CodeAnalysis namespace.
 */
namespace Microsoft.CodeAnalysis {
    using System;
    
    sealed class EmbeddedAttribute : System.Attribute {
        public EmbeddedAttribute() { }
    }
}
