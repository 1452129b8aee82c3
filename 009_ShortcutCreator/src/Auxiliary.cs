/*
 * Supplies the placeholder that stands in for spaces so a value can pass as one command-line
 * argument, plus this assembly's file path.
 */
using System;

namespace ShortcutCreator
{
    public class Auxiliary
    {
        public const string MaskingString = "@~@~@";
        public static string MaskWhiteSpaces(string parameter)
        {
            // Example: "My App" becomes "My@~@~@App".
            return parameter.Replace(" ", MaskingString);
        }
        public static string ShortcutCreatorPath
        {
            get
            {
                return System.Reflection.Assembly.GetExecutingAssembly().Location;
            }
        }
    }
    
}
