/*
 * Builds a multi-line error text from the generic type's name, the calling member, the exception
 * message and an optional note.
 */
using System;
using System.Runtime.CompilerServices;

namespace Velledex.DeltaVMobile.Extensions
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// memberName is filled in by the compiler with the caller's name unless passed explicitly;
        /// a null or empty customMessage is written as "NA".
        /// </summary>
        public static void Report<TClass>(this Exception exception,[CallerMemberName] string memberName = "",
           string customMessage=null)
        {
            string className = typeof(TClass).Name;
            string errorReport = 
                "Runtime exception occurred in " +
                className + @"/" +
                memberName + " " + Environment.NewLine +
                "The error message is: " + exception.Message + " " + Environment.NewLine +
                "The custom message is: " + (string.IsNullOrEmpty(customMessage) ? "NA" : customMessage);
        }
    }
}
