// Stands in for the Leap.Utilities library, which no registry serves: only the member that Properties calls.
namespace Leap.Utilities
{
    using System;

    public static class TextualRepresentation
    {
        /// <summary>
        /// The text under which an enum value is stored: its member's name.
        /// </summary>
        public static string ToString(Enum value)
        {
            return value.ToString();
        }
    }
}
